/*
 * Maintains the broker list with a grid of active brokers, a name text box and a hidden field that
 * holds the id being edited. Handlers share state through the hidden field. EditRow fills it, Save
 * updates that id when it is set and inserts a new broker when it is empty, and Clear empties it.
 * Deleting only sets IsActive to 0; because the grid query filters on IsActive=1, deactivated
 * brokers drop out of the list while their rows stay in the table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace RiceMillManagement
{
    public partial class BrokerMaster : System.Web.UI.Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The grid loads here on the first request only; later postbacks reload it explicitly
            // after save and delete.
            if (!IsPostBack)
            {
                LoadBroker();
            }
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }
        }

        void LoadBroker()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    "SELECT BrokerId, BrokerName FROM BrokerMaster WHERE IsActive=1",
                    con
                );

                DataTable dt = new DataTable();
                da.Fill(dt);

                gvBroker.DataSource = dt;
                gvBroker.DataBind();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();

                SqlCommand cmd;

                // A non-empty hidden id means an edit is in progress, so the same name parameter
                // drives either an UPDATE of that row or an INSERT.
                if (!string.IsNullOrEmpty(hfBrokerId.Value))
                {
                    cmd = new SqlCommand(
                        "UPDATE BrokerMaster SET BrokerName=@name WHERE BrokerId=@id",
                        con
                    );
                    cmd.Parameters.AddWithValue("@id", hfBrokerId.Value);
                }
                else
                {
                    cmd = new SqlCommand(
                        "INSERT INTO BrokerMaster(BrokerName) VALUES(@name)",
                        con
                    );
                }

                cmd.Parameters.AddWithValue("@name", txtBroker.Text);
                cmd.ExecuteNonQuery();
            }

            // Clearing after the write puts the form back into insert mode, so the next Save adds
            // a broker instead of overwriting the one just edited.
            Clear();
            LoadBroker();
        }

        protected void gvBroker_RowCommand(object sender,
            System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            // Both commands expect CommandArgument to hold the numeric BrokerId; a non-numeric
            // value throws here.
            int id = Convert.ToInt32(e.CommandArgument);

            if (e.CommandName == "EditRow")
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand(
                        "SELECT * FROM BrokerMaster WHERE BrokerId=@id",
                        con
                    );

                    cmd.Parameters.AddWithValue("@id", id);
                    con.Open();

                    SqlDataReader dr = cmd.ExecuteReader();

                    // If no row matches the id, nothing is filled and the form keeps its previous
                    // values.
                    if (dr.Read())
                    {
                        hfBrokerId.Value = id.ToString();
                        txtBroker.Text = dr["BrokerName"].ToString();
                    }
                }
            }

            if (e.CommandName == "DeleteRow")
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand(
                        "UPDATE BrokerMaster SET IsActive=0 WHERE BrokerId=@id",
                        con
                    );

                    cmd.Parameters.AddWithValue("@id", id);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                // Reloading removes the deactivated broker from the grid at once.
                LoadBroker();
            }
        }

        protected void btnClear_Click(object sender, EventArgs e)
        {
            txtBroker.Text = "";
            hfBrokerId.Value = "";
        }

        void Clear()
        {
            txtBroker.Text = "";
            hfBrokerId.Value = "";
        }
    }
}
