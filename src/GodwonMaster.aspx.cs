/*
 * Godown master page for a signed-in user that lists godowns in a GridView and lets the user add,
 * edit in place and delete them. Every change runs one parameterized SQL command on a fresh
 * connection, then rebinds the grid through LoadGodown so it shows the stored state. The grid's
 * EditIndex is the only state carried between the edit, cancel and update events.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.UI;

namespace RiceMillManagement
{
    public partial class GodwonMaster : System.Web.UI.Page
    {
        /// <summary>
        /// Connection string from the "DBCS" entry; each handler opens its own connection from it.
        /// </summary>
        string cs =
            ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                LoadGodown();
            }
        }

        /// <summary>
        /// Binds every GodownMaster row, active or not, sorted by name; the edit, update and delete
        /// handlers call it again because the grid shows changes only after a rebind.
        /// </summary>
        private void LoadGodown()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da =
                    new SqlDataAdapter(
                        "SELECT * FROM GodownMaster ORDER BY GodownName",
                        con
                    );

                DataTable dt = new DataTable();

                da.Fill(dt);

                gvGodown.DataSource = dt;
                gvGodown.DataBind();
            }
        }

        protected void gvGodown_RowEditing(
            object sender,
            System.Web.UI.WebControls.GridViewEditEventArgs e)
        {
            // Setting EditIndex alone does not switch the row into edit mode; the rebind below
            // renders its edit text boxes.
            gvGodown.EditIndex = e.NewEditIndex;

            LoadGodown();
        }

        protected void gvGodown_RowCancelingEdit(
            object sender,
            System.Web.UI.WebControls.GridViewCancelEditEventArgs e)
        {
            // -1 means no row is in edit mode.
            gvGodown.EditIndex = -1;

            LoadGodown();
        }

        protected void gvGodown_RowUpdating(
            object sender,
            System.Web.UI.WebControls.GridViewUpdateEventArgs e)
        {
            // The row's key from DataKeys is used as the GodownId in the UPDATE, so the grid has
            // to carry that key.
            int id =
                Convert.ToInt32(
                    gvGodown.DataKeys[e.RowIndex].Value
                );

            System.Web.UI.WebControls.GridViewRow row =
                gvGodown.Rows[e.RowIndex];

            // Reads the edit text boxes by position: cells 0, 1 and 2 must be name, type and
            // address in that order, each with a TextBox as its first control, or the cast fails
            // or values land in the wrong columns.
            string name =
                ((System.Web.UI.WebControls.TextBox)(
                    row.Cells[0].Controls[0]
                )).Text;

            string type =
                ((System.Web.UI.WebControls.TextBox)(
                    row.Cells[1].Controls[0]
                )).Text;

            string address =
                ((System.Web.UI.WebControls.TextBox)(
                    row.Cells[2].Controls[0]
                )).Text;

            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand(@"
UPDATE GodownMaster
SET
    GodownName=@GodownName,
    GodownType=@GodownType,
    Address=@Address
WHERE GodownId=@GodownId
", con);

                cmd.Parameters.AddWithValue(
                    "@GodownId",
                    id
                );

                cmd.Parameters.AddWithValue(
                    "@GodownName",
                    name
                );

                cmd.Parameters.AddWithValue(
                    "@GodownType",
                    type
                );

                cmd.Parameters.AddWithValue(
                    "@Address",
                    address
                );

                con.Open();

                cmd.ExecuteNonQuery();
            }

            // Edit mode is cleared before the rebind so the grid returns to read-only rows.
            gvGodown.EditIndex = -1;

            LoadGodown();

            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "msg",
                "alert('Record Updated Successfully');",
                true
            );
        }

        protected void gvGodown_RowDeleting(
            object sender,
            System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            // The key is taken from DataKeys by the clicked row's index before the row is removed.
            int id =
                Convert.ToInt32(
                    gvGodown.DataKeys[e.RowIndex].Value
                );

            using (SqlConnection con =
                new SqlConnection(cs))
            {
                // Deletes the row from the table instead of changing its IsActive flag.
                SqlCommand cmd = new SqlCommand(@"
DELETE FROM GodownMaster
WHERE GodownId=@GodownId
", con);

                cmd.Parameters.AddWithValue(
                    "@GodownId",
                    id
                );

                con.Open();

                cmd.ExecuteNonQuery();
            }

            LoadGodown();

            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "msg",
                "alert('Record Deleted Successfully');",
                true
            );
        }

        /// <summary>
        /// Inserts a new godown as active and reports either success or the exception message as a
        /// browser alert.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                using (SqlConnection con =
                    new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand(@"

INSERT INTO GodownMaster
(
    GodownName,
    GodownType,
    Address,
    IsActive
)
VALUES
(
    @GodownName,
    @GodownType,
    @Address,
    1
)

", con);

                    // Name and address are trimmed before saving; the type comes from the
                    // dropdown's selected value.
                    cmd.Parameters.AddWithValue(
                        "@GodownName",
                        txtGodownName.Text.Trim()
                    );

                    cmd.Parameters.AddWithValue(
                        "@GodownType",
                        ddlType.SelectedValue
                    );

                    cmd.Parameters.AddWithValue(
                        "@Address",
                        txtAddress.Text.Trim()
                    );

                    con.Open();

                    cmd.ExecuteNonQuery();

                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "msg",
                        "alert('Godown Saved Successfully');",
                        true
                    );

                    // Only the two text boxes are cleared; the type dropdown keeps its selection
                    // for the next entry.
                    txtGodownName.Text = "";
                    txtAddress.Text = "";

                    LoadGodown();
                }
            }
            catch (Exception ex)
            {
                // The message is encoded for JavaScript so quotes or line breaks in it cannot
                // break the alert script.
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "msg",
                    "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');",
                    true
                );
            }
        }
    }
}
