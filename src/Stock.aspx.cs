/*
 * Shows stock per product and godown with an optional filter on either name, sums the listed bags
 * and weight into two labels, and colours each row by its weight. Search runs when the text box
 * raises TextChanged, reusing the same loader.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class Stock : Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                LoadStock();
            }
        }

        private void LoadStock(string search = "")
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // When @search is empty the first condition is true and every row is returned; the
                // inner joins drop stock rows whose product or godown is missing.
                string query = @"
                    SELECT p.ProductName,
                           g.GodownName,
                           s.TotalBags,
                           s.TotalWeight
                    FROM StockMaster s
                    INNER JOIN ProductMaster p ON s.ProductId = p.ProductId
                    INNER JOIN GodownMaster g ON s.GodownId = g.GodownId
                    WHERE (
                        @search = ''
                        OR p.ProductName LIKE '%' + @search + '%'
                        OR g.GodownName LIKE '%' + @search + '%'
                    )
                    ORDER BY p.ProductName, g.GodownName";

                SqlDataAdapter da = new SqlDataAdapter(query, con);
                da.SelectCommand.Parameters.AddWithValue("@search", search.Trim());

                DataTable dt = new DataTable();
                da.Fill(dt);

                gvStock.DataSource = dt;
                gvStock.DataBind();

                // 🔥 Inventory Mathematical Totals
                decimal totalWt = 0;
                int totalBags = 0;
                // Totals cover only the rows the filter returned, with nulls counted as 0; rows of
                // 40 and 60 bags give 100, shown as N0.
                foreach (DataRow row in dt.Rows)
                {
                    totalWt += row["TotalWeight"] == DBNull.Value ? 0 : Convert.ToDecimal(row["TotalWeight"]);
                    totalBags += row["TotalBags"] == DBNull.Value ? 0 : Convert.ToInt32(row["TotalBags"]);
                }

                lblTotalQty.Text = totalWt.ToString("N2");
                lblTotalItems.Text = totalBags.ToString("N0");
            }
        }

        /// <summary>
        /// Focus is set back on the box, which the postback would otherwise leave.
        /// </summary>
        protected void txtSearch_TextChanged(object sender, EventArgs e)
        {
            LoadStock(txtSearch.Text.Trim());
            txtSearch.Focus();
        }

        // 🔥 ROW COLOR HIGHLIGHTING (Low Stock / Near To Finish visualization)
        protected void gvStock_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Raw weight of the bound row
                object weightObj = DataBinder.Eval(e.Row.DataItem, "TotalWeight");
                decimal weightVal = (weightObj == null || weightObj == DBNull.Value) ? 0 : Convert.ToDecimal(weightObj);

                // Below 50 is red, 50 up to but not including 100 is amber, and 100 or more is
                // green; a null weight counts as 0 and is red. Example: 75 is amber, 100 is green.
                if (weightVal < 50)
                {
                    e.Row.BackColor = Color.FromArgb(248, 215, 218); // Soft Red for Low Stock
                    e.Row.ForeColor = Color.FromArgb(114, 28, 36);
                }
                else if (weightVal < 100)
                {
                    e.Row.BackColor = Color.FromArgb(255, 243, 205); // Soft Amber for Moderate Stock
                    e.Row.ForeColor = Color.FromArgb(102, 77, 3);
                }
                else
                {
                    e.Row.BackColor = Color.FromArgb(209, 231, 221); // Soft Green for Healthy Stock
                    e.Row.ForeColor = Color.FromArgb(15, 81, 42);
                }
            }
        }
    }
}
