/*
 * Maintains the product list. It shows active products in gvProduct, adds or renames a product
 * from the text box, and soft-deletes rows by clearing IsActive. The hidden field hfProductId
 * carries the edit state: Edit on a grid row fills it and the text box, Save updates when it is
 * set and inserts when it is empty, and Clear resets both. Messages reach the browser as an alert
 * startup script.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI;

namespace RiceMillManagement
{
    public partial class ProductMaster : System.Web.UI.Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadProduct();
            }
        }

        void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Fill opens and closes the connection itself. Inactive products are hidden, and
                // the rest are sorted by name.
                SqlDataAdapter da = new SqlDataAdapter("SELECT ProductId, ProductName FROM ProductMaster WHERE IsActive=1 ORDER BY ProductName", con);

                DataTable dt = new DataTable();
                da.Fill(dt);

                gvProduct.DataSource = dt;
                gvProduct.DataBind();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            string productName = txtProduct.Text.Trim();

            if (string.IsNullOrEmpty(productName))
            {
                ShowMsg("Enter Product Name");
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();

                // Counts active rows with the same name, leaving out the one being edited. With no
                // edit in progress the id is 0, so any active row of that name blocks the save
                // unless its own id is 0.
                SqlCommand chk = new SqlCommand("SELECT COUNT(*) FROM ProductMaster WHERE ProductName=@name AND IsActive=1 AND ProductId<>@id", con);
                chk.Parameters.AddWithValue("@name", productName);
                chk.Parameters.AddWithValue("@id", string.IsNullOrEmpty(hfProductId.Value) ? "0" : hfProductId.Value);

                int count = Convert.ToInt32(chk.ExecuteScalar());

                if (count > 0)
                {
                    ShowMsg("Product already exists");
                    return;
                }

                SqlCommand cmd;

                // A set hidden id means edit mode and the name is updated in place; otherwise only
                // the name is inserted.
                if (!string.IsNullOrEmpty(hfProductId.Value))
                {
                    cmd = new SqlCommand("UPDATE ProductMaster SET ProductName=@name WHERE ProductId=@id", con);
                    cmd.Parameters.AddWithValue("@id", hfProductId.Value);
                }
                else
                {
                    cmd = new SqlCommand("INSERT INTO ProductMaster(ProductName) VALUES(@name)", con);
                }

                cmd.Parameters.AddWithValue("@name", productName);
                cmd.ExecuteNonQuery();
            }

            // Clearing before reloading drops edit mode, so the next save inserts a new product.
            Clear();
            LoadProduct();
            ShowMsg("Saved Successfully");
        }

        protected void gvProduct_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            int index;

            // CommandArgument is read as the grid row index, and any other value is ignored.
            if (!int.TryParse(e.CommandArgument.ToString(), out index)) return;

            int productId = GetProductId(index);

            if (e.CommandName == "EditRow")
            {
                var row = gvProduct.Rows[index];
                txtProduct.Text = row.Cells[0].Text;
                hfProductId.Value = productId.ToString();
            }

            // Delete only sets IsActive to 0. The row leaves the grid and the duplicate check but
            // stays in the table, and the grid is rebound afterwards.
            if (e.CommandName == "DeleteRow")
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    SqlCommand cmd = new SqlCommand("UPDATE ProductMaster SET IsActive=0 WHERE ProductId=@id", con);
                    cmd.Parameters.AddWithValue("@id", productId);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                LoadProduct();
                ShowMsg("Deleted Successfully");
            }
        }

        /// <summary>
        /// On a postback the grid's DataSource is null unless LoadProduct ran in the same request,
        /// so the id is usually looked up by the name in the row's first cell. If two active rows
        /// share that name, ExecuteScalar returns just one of them. If none matches,
        /// Convert.ToInt32 of the null result gives 0.
        /// </summary>
        int GetProductId(int index)
        {
            DataTable dt = (DataTable)gvProduct.DataSource;

            if (dt != null && dt.Rows.Count > index)
                return Convert.ToInt32(dt.Rows[index]["ProductId"]);

            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand("SELECT ProductId FROM ProductMaster WHERE ProductName=@name AND IsActive=1", con);
                cmd.Parameters.AddWithValue("@name", gvProduct.Rows[index].Cells[0].Text);
                con.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        protected void btnClear_Click(object sender, EventArgs e)
        {
            Clear();
        }

        void Clear()
        {
            txtProduct.Text = "";
            hfProductId.Value = "";
        }

        /// <summary>
        /// Single quotes are removed so the message can't end the JavaScript string early. The
        /// fixed key means only one alert is registered per request.
        /// </summary>
        void ShowMsg(string msg)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "msg", "alert('" + msg.Replace("'", "") + "');", true);
        }
    }
}
