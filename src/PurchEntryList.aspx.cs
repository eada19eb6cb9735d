/*
 * Lists purchase truck entries for a date range, search text, product and variety, and deletes an
 * entry while reversing its stock. On the first request, Page_Load fills the product list, resets
 * varieties, sets a 30-day range and calls LoadData. Changing the product rebuilds the variety
 * list; Search and Reset both end in LoadData. LoadData builds SQL whose optional filters and
 * their parameters are keyed to the same "0" checks, then adds desi weight columns before binding.
 * A grid delete command runs DeleteEntry, which undoes stock and removes bag stock, details and
 * the entry in one transaction, then reloads the grid.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public class PurchEntryList : Page
    {
        protected Label lblCount;
        protected TextBox txtFromDate;
        protected TextBox txtToDate;
        protected DropDownList ddlProduct;
        protected DropDownList ddlVariety;
        protected TextBox txtSearch;
        protected Button btnSearch;
        protected Button btnReset;
        protected GridView gvList;

        /// <summary>
        /// Read once per page instance from the "DBCS" entry; every data method opens its own
        /// short-lived connection from it.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults are set only on the first request, so a postback does not overwrite the
            // user's dates, search text or selections.
            if (!IsPostBack)
            {
                // LoadProduct must run before LoadData, which reads ddlProduct.SelectedValue; the
                // inserted "All Product" item makes "0" the initial selection.
                LoadProduct();

                if (ddlVariety != null)
                {
                    ddlVariety.Items.Clear();
                    ddlVariety.Items.Add(new ListItem("All Variety", "0")); // Only ONE "All Variety"
                }

                // Default 30 days range
                txtFromDate.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
                // The yyyy-MM-dd text is what LoadData later parses with DateTime.TryParse and
                // Convert.ToDateTime.
                txtToDate.Text = DateTime.Today.ToString("yyyy-MM-dd");

                LoadData();
            }
        }

        // ==========================
        // Weight Desi Formatting (e.g. 253.30 -> 253=30)
        // ==========================
        private static string FormatDecimalToDesi(object weightObj)
        {
            // Null or database NULL weights show as "0=00" instead of throwing in
            // Convert.ToDecimal.
            if (weightObj == null || weightObj == DBNull.Value) return "0=00";
            decimal val = Convert.ToDecimal(weightObj);
            // The whole part comes from truncation, e.g. 253.30 gives 253.
            int mann = (int)Math.Truncate(val);
            // The fraction is read as a two-digit count: (253.30 - 253) * 100 = 30, giving
            // "253=30"; a third decimal is rounded away, with decimal midpoints going to the even
            // value.
            int sher = (int)Math.Round((val - mann) * 100);
            return mann.ToString() + "=" + sher.ToString("00");
        }

        // ==========================
        // LOAD PRODUCT
        // ==========================
        void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Products come back in name order; the "0" sentinel is added after binding so it
                // stays at the top.
                SqlDataAdapter da = new SqlDataAdapter("SELECT ProductId, ProductName FROM ProductMaster ORDER BY ProductName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);

                if (ddlProduct != null)
                {
                    ddlProduct.DataSource = dt;
                    ddlProduct.DataTextField = "ProductName";
                    ddlProduct.DataValueField = "ProductId";
                    ddlProduct.DataBind();
                    // "0" is the no-filter value that LoadData and ddlProduct_SelectedIndexChanged
                    // test for.
                    ddlProduct.Items.Insert(0, new ListItem("All Product", "0"));
                }
            }
        }

        // ==========================
        // LOAD VARIETY
        // ==========================
        void LoadVariety(int productId)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT VarietyId, VarietyName FROM VarietyMaster WHERE ProductId=@ProductId ORDER BY VarietyName", con);
                // Only varieties belonging to the chosen product are listed.
                da.SelectCommand.Parameters.AddWithValue("@ProductId", productId);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField = "VarietyName";
                ddlVariety.DataValueField = "VarietyId";
                ddlVariety.DataBind();
                // The same "0" sentinel lets LoadData skip the variety filter when nothing
                // specific is chosen.
                ddlVariety.Items.Insert(0, new ListItem("All Variety", "0"));
            }
        }

        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlVariety != null && ddlProduct != null)
            {
                // Clearing first ensures the "0" branch leaves exactly one "All Variety" item. The
                // grid is not reloaded here; the new choice applies on the next Search.
                ddlVariety.Items.Clear();
                if (ddlProduct.SelectedValue != "0")
                {
                    LoadVariety(Convert.ToInt32(ddlProduct.SelectedValue));
                }
                else
                {
                    ddlVariety.Items.Add(new ListItem("All Variety", "0"));
                }
            }
        }

        // ==========================
        // LOAD GRID DATA
        // ==========================
        void LoadData()
        {
            // Both dates must parse; otherwise a message is shown and the grid keeps whatever it
            // last showed.
            if (!DateTime.TryParse(txtFromDate.Text, out _) || !DateTime.TryParse(txtToDate.Text, out _))
            {
                ShowMsg("Please enter valid From and To dates");
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                // Entries flagged IsHidden=1 are excluded. The LEFT JOINs keep entries without a
                // party or broker, and a missing broker shows as "-". An empty search makes
                // @Search='' true, so the LIKE tests are skipped. Casting EntryDate to DATE makes
                // the To day count in full, since BETWEEN is inclusive at both ends.
                string query = @"
            SELECT
                e.EntryId, e.EntryDate, p.PartyName, e.PartyType, ISNULL(b.BrokerName,'-') AS BrokerName,
                e.RTSNo, e.VehicleNo, e.GrossWeight, e.NetWeight, ISNULL(e.TotalBags,0) AS TotalBags,
                ISNULL(e.DharmkataDeduction,0) AS DharmkataDeduction, ISNULL(e.BardanaKg,0) AS BardanaKg,
                ISNULL(e.HamaliAmount,0) AS HamaliAmount, ISNULL(e.BrokerageAmount,0) AS BrokerageAmount,
                ISNULL(e.BuyBagsTotalAmt,0) AS BuyBagsTotalAmt, ISNULL(e.AdvancePayment,0) AS AdvancePayment,
                ISNULL(e.FinalAmount,0) AS FinalAmount
            FROM PurchaseEntry e 
            LEFT JOIN PartyMaster p ON e.PartyId = p.PartyId
            LEFT JOIN BrokerMaster b ON e.BrokerId = b.BrokerId
            WHERE (e.IsHidden=0 OR e.IsHidden IS NULL)
            AND (@Search='' OR p.PartyName LIKE @LikeSearch OR e.VehicleNo LIKE @LikeSearch OR e.RTSNo LIKE @LikeSearch)
            AND CAST(e.EntryDate AS DATE) BETWEEN @FromDate AND @ToDate";

                // For each entry, the product and variety names from its details are grouped to
                // remove duplicates and joined as ", "-separated text. STUFF strips the leading
                // two-character separator, and ISNULL shows "-" for an entry with no details.
                string finalQuery = @"
            SELECT main.*, 
                   ISNULL(STUFF((SELECT ', ' + pm.ProductName FROM PurchaseDetails pd INNER JOIN ProductMaster pm ON pd.ProductId = pm.ProductId WHERE pd.EntryId = main.EntryId GROUP BY pm.ProductName FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, ''), '-') AS ProductName,
                   ISNULL(STUFF((SELECT ', ' + vm.VarietyName FROM PurchaseDetails pd INNER JOIN VarietyMaster vm ON pd.VarietyId = vm.VarietyId WHERE pd.EntryId = main.EntryId GROUP BY vm.VarietyName FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, ''), '-') AS VarietyName
            FROM (" + query + @") main 
            WHERE 1=1";

                // An IN subquery keeps one row per entry, and that row still shows all of the
                // entry's products, not only the one that matched.
                if (ddlProduct.SelectedValue != "0")
                {
                    finalQuery += " AND main.EntryId IN (SELECT EntryId FROM PurchaseDetails WHERE ProductId=@FilterProductId)";
                }
                if (ddlVariety.SelectedValue != "0")
                {
                    finalQuery += " AND main.EntryId IN (SELECT EntryId FROM PurchaseDetails WHERE VarietyId=@FilterVarietyId)";
                }

                // Highest EntryId first, so the newest entries head the list.
                finalQuery += " ORDER BY main.EntryId DESC";

                SqlDataAdapter da = new SqlDataAdapter(finalQuery, con);
                // Each @Filter parameter is added only under the same check that appended its
                // clause, so the two blocks must stay in step or the query fails.
                da.SelectCommand.Parameters.AddWithValue("@Search", txtSearch.Text.Trim());
                da.SelectCommand.Parameters.AddWithValue("@LikeSearch", "%" + txtSearch.Text.Trim() + "%");
                // These conversions cannot fail here because the same text already passed TryParse
                // above.
                da.SelectCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(txtFromDate.Text));
                da.SelectCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(txtToDate.Text));
                if (ddlProduct.SelectedValue != "0")
                {
                    da.SelectCommand.Parameters.AddWithValue("@FilterProductId", ddlProduct.SelectedValue);
                }
                if (ddlVariety.SelectedValue != "0")
                {
                    da.SelectCommand.Parameters.AddWithValue("@FilterVarietyId", ddlVariety.SelectedValue);
                }

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Add formatted "Desi" string columns for the weight display
                dt.Columns.Add("DesiGrossWeight", typeof(string));
                // The desi columns are computed in C# after Fill and filled row by row from
                // GrossWeight and NetWeight.
                dt.Columns.Add("DesiNetWeight", typeof(string));
                foreach (DataRow row in dt.Rows)
                {
                    row["DesiGrossWeight"] = FormatDecimalToDesi(row["GrossWeight"]);
                    row["DesiNetWeight"] = FormatDecimalToDesi(row["NetWeight"]);
                }

                gvList.DataSource = dt;
                gvList.DataBind();
                // The count reflects rows left after every filter.
                lblCount.Text = "Total Truck Entries: " + dt.Rows.Count;
            }
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            txtSearch.Text = "";
            // Index 0 is the "All Product" sentinel inserted by LoadProduct.
            ddlProduct.SelectedIndex = 0;
            // This mirrors Page_Load so Reset returns the page to its first-load state before
            // reloading.
            ddlVariety.Items.Clear();
            ddlVariety.Items.Add(new ListItem("All Variety", "0"));
            txtFromDate.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            txtToDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
        }

        // ==========================
        // GRID BUTTONS
        // ==========================
        protected void gvList_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Command names outside these three are ignored.
            if (e.CommandName == "EditRow" || e.CommandName == "DeleteRow" || e.CommandName == "PrintRow")
            {
                int id;
                // A non-numeric argument is ignored without any message.
                if (int.TryParse(e.CommandArgument.ToString(), out id))
                {
                    if (e.CommandName == "DeleteRow")
                    {
                        // DeleteEntry reloads the grid itself after a successful delete.
                        DeleteEntry(id);
                    }
                    else if (e.CommandName == "PrintRow")
                    {
                        // Open the print slip in a new window
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "print", "window.open('PrintSlip.aspx?id=" + id + "','_blank');", true);
                    }
                }
            }
        }

        // Row Databound Badge format handling
        protected void gvList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lblType = (Label)e.Row.FindControl("lblPartyType");
                if (lblType != null)
                {
                    // Upper-casing makes the match case-insensitive; a NULL PartyType becomes an
                    // empty string and gets the grey fallback badge.
                    string pType = DataBinder.Eval(e.Row.DataItem, "PartyType").ToString().ToUpper();
                    if (pType == "FARMER")
                        lblType.CssClass = "badge-f";
                    else if (pType == "TRADER")
                        lblType.CssClass = "badge-t";
                    else if (pType == "SOCIETY")
                        lblType.CssClass = "badge-s";
                    else
                        lblType.CssClass = "badge bg-secondary";
                }
            }
        }

        // ==========================
        // DELETE LOGIC (STOCK, BAG STOCK, DETAILS AND ENTRY)
        // ==========================
        void DeleteEntry(int id)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // All four steps share this transaction, so stock, bag stock, details and the
                // entry change together or not at all.
                SqlTransaction tx = con.BeginTransaction();
                try
                {
                    // 1. Decrease stock entries in StockMaster before clearing the details
                    SqlCommand cmdGet = new SqlCommand("SELECT d.ProductId, d.VarietyId, e.GodownId, d.NoOfBags, d.Weight FROM PurchaseDetails d INNER JOIN PurchaseEntry e ON e.EntryId = d.EntryId WHERE d.EntryId=@EntryId", con, tx);
                    cmdGet.Parameters.AddWithValue("@EntryId", id);
                    SqlDataAdapter da = new SqlDataAdapter(cmdGet);
                    DataTable dt = new DataTable();
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {
                        // One update per detail row subtracts its bags and weight from the
                        // matching product, variety and godown stock row. A NULL variety is
                        // compared as 0. If no stock row matches, nothing changes and no error is
                        // raised.
                        SqlCommand cmdR = new SqlCommand(@"
                            UPDATE StockMaster SET TotalBags = ISNULL(TotalBags,0) - @B, TotalWeight = ISNULL(TotalWeight,0) - @W
                            WHERE ProductId=@P AND ISNULL(VarietyId,0)=@V AND GodownId=@G", con, tx);
                        cmdR.Parameters.AddWithValue("@B", Convert.ToInt32(dr["NoOfBags"]));
                        cmdR.Parameters.AddWithValue("@W", Convert.ToDecimal(dr["Weight"]));
                        cmdR.Parameters.AddWithValue("@P", Convert.ToInt32(dr["ProductId"]));
                        cmdR.Parameters.AddWithValue("@V", dr["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["VarietyId"]));
                        // A NULL GodownId is sent as 0, so it matches only a stock row stored with
                        // GodownId 0.
                        cmdR.Parameters.AddWithValue("@G", dr["GodownId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["GodownId"]));
                        cmdR.ExecuteNonQuery();
                    }

                    // 2. Clear BagStock records
                    SqlCommand cmdBag = new SqlCommand("DELETE FROM BagStock WHERE RefType='Purchase' AND RefId=@Id", con, tx);
                    cmdBag.Parameters.AddWithValue("@Id", id);
                    cmdBag.ExecuteNonQuery();

                    // 3. Remove details list
                    SqlCommand cmdDet = new SqlCommand("DELETE FROM PurchaseDetails WHERE EntryId=@Id", con, tx);
                    cmdDet.Parameters.AddWithValue("@Id", id);
                    cmdDet.ExecuteNonQuery();

                    // 4. Clear main Purchase log
                    SqlCommand cmd = new SqlCommand("DELETE FROM PurchaseEntry WHERE EntryId=@Id", con, tx);
                    cmd.Parameters.AddWithValue("@Id", id);
                    cmd.ExecuteNonQuery();

                    // The message and grid reload run only after the commit succeeds.
                    tx.Commit();
                    ShowMsg("Truck Entry Log Deleted Successfully!");
                    LoadData();
                }
                catch (Exception ex)
                {
                    // Rollback is skipped when the transaction has already finished, for example
                    // when the exception is raised by LoadData after Commit.
                    if (tx.Connection != null) tx.Rollback(); // not after a commit
                    // The exception text is shown to the user as part of the alert.
                    ShowMsg("Delete Transaction Blocked: " + ex.Message);
                }
            }
        }

        void ShowMsg(string msg)
        {
            // JavaScriptStringEncode escapes quotes and line breaks, so the message stays inside
            // the single-quoted alert string.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');", true);
        }
    }
}
