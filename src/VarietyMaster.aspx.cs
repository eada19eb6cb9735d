/*
 * Manages varieties for products: the form lists active products, and the grid shows active
 * varieties with their product name. Save inserts a new variety, or updates one when the hidden id
 * holds a value. Grid commands either copy a row into the form for editing or mark it inactive,
 * after which the grid no longer shows it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class VarietyMaster : Page
    {
        /// <summary>
        /// Connection string from the "DBCS" entry; each method opens its own connection with it.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadProduct();
                LoadVariety();
            }
        }

        /// <summary>
        /// Only products with IsActive=1 are offered, and the placeholder is added by text alone,
        /// so its value is also "--Select--" and Save checks SelectedIndex instead of a value.
        /// </summary>
        void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    "SELECT ProductId, ProductName FROM ProductMaster WHERE IsActive=1", con);

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlProduct.DataSource = dt;
                ddlProduct.DataTextField = "ProductName";
                ddlProduct.DataValueField = "ProductId";
                ddlProduct.DataBind();

                ddlProduct.Items.Insert(0, "--Select--");
            }
        }

        /// <summary>
        /// Only active varieties are shown, and the inner join also drops any variety whose product
        /// row does not exist.
        /// </summary>
        void LoadVariety()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                @"
SELECT v.VarietyId, v.VarietyName, p.ProductName
FROM VarietyMaster v
INNER JOIN ProductMaster p ON v.ProductId = p.ProductId
WHERE v.IsActive=1", con);

                DataTable dt = new DataTable();
                da.Fill(dt);

                gvVariety.DataSource = dt;
                gvVariety.DataBind();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (ddlProduct.SelectedIndex == 0)
            {
                ShowMsg("Select Product");
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();

                SqlCommand cmd;

                // The hidden id is filled by the EditRow command; when it is empty the variety is
                // added as a new row.
                if (!string.IsNullOrEmpty(hfVarietyId.Value))
                {
                    cmd = new SqlCommand(
                        "UPDATE VarietyMaster SET ProductId=@pid, VarietyName=@name WHERE VarietyId=@id", con);
                    cmd.Parameters.AddWithValue("@id", hfVarietyId.Value);
                }
                else
                {
                    cmd = new SqlCommand(
                        "INSERT INTO VarietyMaster(ProductId, VarietyName) VALUES(@pid,@name)", con);
                }

                cmd.Parameters.AddWithValue("@pid", ddlProduct.SelectedValue);
                cmd.Parameters.AddWithValue("@name", txtVariety.Text);

                cmd.ExecuteNonQuery();
            }

            // Resetting the id makes the next save an insert; the name box and product choice keep
            // their values.
            hfVarietyId.Value = "";
            LoadVariety();
        }


        protected void gvVariety_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Parsed before the command name is checked, so every grid command must carry a
            // numeric argument.
            int id = Convert.ToInt32(e.CommandArgument);

            if (e.CommandName == "EditRow")
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand(
                        "SELECT * FROM VarietyMaster WHERE VarietyId=@id", con);
                    cmd.Parameters.AddWithValue("@id", id);

                    con.Open();

                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hfVarietyId.Value = id.ToString();
                        ddlProduct.SelectedValue = dr["ProductId"].ToString();
                        txtVariety.Text = dr["VarietyName"].ToString();
                    }
                }
            }

            // A soft delete: the row stays in the table with IsActive=0 and LoadVariety no longer
            // lists it.
            if (e.CommandName == "DeleteRow")
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand(
                        "UPDATE VarietyMaster SET IsActive=0 WHERE VarietyId=@id", con);

                    cmd.Parameters.AddWithValue("@id", id);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                LoadVariety();
            }
        }

        protected void btnClear_Click(object sender, EventArgs e)
        {
            txtVariety.Text = "";
            hfVarietyId.Value = "";
            ddlProduct.SelectedIndex = 0;
        }

        /// <summary>
        /// Registers a startup script that shows the message in a browser alert when the response
        /// loads.
        /// </summary>
        void ShowMsg(string msg)
        {
            ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "msg",
                "alert('" + msg + "');",
                true);
        }
    }
}
