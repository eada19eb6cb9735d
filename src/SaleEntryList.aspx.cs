/*
 * Lists sale entries in a grid with an optional text filter, one row per entry with party, broker,
 * weights, charges and comma-joined product and variety names. The search and reset handlers and
 * the delete path all rebuild the grid through LoadData, which also adds formatted weight columns
 * and a record count. A row command either deletes an entry or opens its print slip in a new
 * window. Deleting runs in one transaction that adds the entry's detail quantities back to godown
 * stock before removing the detail and entry rows. Party type badges are styled as each row binds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class SaleEntryList : Page
    {
        /// <summary>
        /// Every data method opens and disposes its own connection with this string.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request binds the full list; postbacks reload through the button and
            // row handlers.
            if (!IsPostBack)
            {
                LoadData("");
            }
        }

        // ==========================================
        // 🧮 REVERSIBLE DESIMAL FORMATTING HELPER
        // ==========================================
        private static string FormatDecimalToDesi(object weightObj)
        {
            // Splits a weight into its whole part and a two-digit fraction written as
            // whole=fraction; null or DBNull gives 0=00. Example: 12.35 gives qtls 12 and desi
            // Math.Round(0.35 × 100) = 35, so 12=35, and 7.05 gives 7=05 because of the 00 format.
            if (weightObj == DBNull.Value || weightObj == null) return "0=00";
            decimal totalWeight = Convert.ToDecimal(weightObj);
            int qtls = (int)Math.Truncate(totalWeight);
            int desi = (int)Math.Round((totalWeight - qtls) * 100);
            return qtls.ToString() + "=" + desi.ToString("00");
        }

        // ==========================================
        // LOAD LIST RECORDS
        // ==========================================
        void LoadData(string search)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Missing numbers become 0, a missing broker '-' and a missing party type
                // 'Trader'; WHERE 1=1 lets the search clause be appended with a plain AND.
                string baseQuery = @"
                    SELECT
                        e.EntryId, e.EntryDate, p.PartyName, ISNULL(e.PartyType, 'Trader') AS PartyType, 
                        ISNULL(b.BrokerName,'-') AS BrokerName, e.RTSNo, e.VehicleNo, e.GrossWeight, e.NetWeight,
                        ISNULL(e.TotalBags,0) AS TotalBags, ISNULL(e.HamaliAmount,0) AS HamaliAmount, 
                        ISNULL(e.BrokerageAmount,0) AS BrokerageAmount, ISNULL(e.BuyBagsTotalAmt,0) AS BuyBagsTotalAmt,
                        ISNULL(e.AdvancePayment,0) AS AdvancePayment, ISNULL(e.FinalAmount,0) AS FinalAmount,
                        ISNULL(e.DharmkataDeduction,0) AS DharmkataDeduction, ISNULL(e.BardanaKg,0) AS BardanaKg
                    FROM SaleEntry e
                    LEFT JOIN PartyMaster p ON e.PartyId = p.PartyId
                    LEFT JOIN BrokerMaster b ON e.BrokerId = b.BrokerId
                    WHERE 1=1";

                // The LIKE clause and the @search parameter are both added only for a non-empty
                // search, so command text and parameters always agree.
                if (!string.IsNullOrEmpty(search))
                    baseQuery += " AND (p.PartyName LIKE @search OR e.VehicleNo LIKE @search OR e.RTSNo LIKE @search)";

                // Wrapping the filtered query as main lets each entry gather its detail names: FOR
                // XML PATH('') joins ', '-prefixed names, GROUP BY drops repeats, and STUFF cuts
                // the first two characters, so ', Rice, Paddy' becomes 'Rice, Paddy'. An entry
                // with no details gets '-'.
                string finalQuery = @"
                    SELECT main.*, 
                           ISNULL(STUFF((SELECT ', ' + pm.ProductName FROM SaleDetails sd INNER JOIN ProductMaster pm ON sd.ProductId = pm.ProductId WHERE sd.EntryId = main.EntryId GROUP BY pm.ProductName FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, ''), '-') AS ProductName,
                           ISNULL(STUFF((SELECT ', ' + vm.VarietyName FROM SaleDetails sd INNER JOIN VarietyMaster vm ON sd.VarietyId = vm.VarietyId WHERE sd.EntryId = main.EntryId GROUP BY vm.VarietyName FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, ''), '-') AS VarietyName
                    FROM (" + baseQuery + ") main ORDER BY main.EntryId DESC";

                SqlDataAdapter da = new SqlDataAdapter(finalQuery, con);
                if (!string.IsNullOrEmpty(search))
                    da.SelectCommand.Parameters.Add("@search", SqlDbType.VarChar).Value = "%" + search + "%";

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Clean Desimal loop binding
                dt.Columns.Add("DesiGrossWeight", typeof(string));
                // The text columns are added after Fill and set row by row, so the grid can bind
                // formatted weights beside the raw decimals.
                dt.Columns.Add("DesiNetWeight", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                    dr["DesiGrossWeight"] = FormatDecimalToDesi(dr["GrossWeight"]);
                    dr["DesiNetWeight"] = FormatDecimalToDesi(dr["NetWeight"]);
                }

                gvList.DataSource = dt;
                gvList.DataBind();
                lblCount.Text = "Total Sale Records : " + dt.Rows.Count;
            }
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            LoadData(txtSearch.Text.Trim());
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            // The box is cleared first because a later delete reloads with the box's text.
            txtSearch.Text = "";
            LoadData("");
        }

        protected void gvList_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Commands whose argument is missing or not an integer entry id are ignored.
            if (e.CommandArgument == null || string.IsNullOrEmpty(e.CommandArgument.ToString())) return;
            int id;
            if (int.TryParse(e.CommandArgument.ToString(), out id))
            {
                // PrintRow writes the id into a startup script; as an int it appears only as
                // digits.
                if (e.CommandName == "DeleteRow")
                    DeleteEntry(id);
                else if (e.CommandName == "PrintRow")
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "print", "window.open('PrintSaleSlip.aspx?id=" + id + "','_blank');", true);
            }
        }

        // ==========================================
        // DYNAMIC COLOR FORMATTING EVENT BOUND
        // ==========================================
        protected void gvList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lblPartyType = (Label)e.Row.FindControl("lblPartyType");
                if (lblPartyType != null)
                {
                    // Upper-casing makes the match ignore case, so 'farmer' gets badge-f; a null
                    // type arrives as 'Trader' and gets badge-t, and any other value gets the grey
                    // badge.
                    string pType = DataBinder.Eval(e.Row.DataItem, "PartyType").ToString().ToUpper();
                    if (pType == "FARMER") lblPartyType.CssClass = "badge-f";
                    else if (pType == "TRADER") lblPartyType.CssClass = "badge-t";
                    else if (pType == "SOCIETY") lblPartyType.CssClass = "badge-s";
                    else lblPartyType.CssClass = "badge bg-secondary";
                }
            }
        }

        void DeleteEntry(int id)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // The godown read, stock updates and both deletes share this transaction, so stock
                // is returned only if the deletes also succeed.
                SqlTransaction tran = con.BeginTransaction();
                try
                {
                    int godownId = 0;
                    SqlCommand cmdG = new SqlCommand("SELECT GodownId FROM SaleEntry WHERE EntryId=@Id", con, tran);
                    cmdG.Parameters.AddWithValue("@Id", id);
                    object godObj = cmdG.ExecuteScalar();
                    // A missing or null godown leaves godownId at 0 for the stock match.
                    if (godObj != null && godObj != DBNull.Value) godownId = Convert.ToInt32(godObj);

                    // STOCK ROLLBACK (dispatched stock is added back to the godown)
                    SqlCommand cmdDetails = new SqlCommand("SELECT ProductId, VarietyId, NoOfBags, Weight FROM SaleDetails WHERE EntryId=@Id", con, tran);
                    cmdDetails.Parameters.AddWithValue("@Id", id);
                    SqlDataAdapter da = new SqlDataAdapter(cmdDetails);
                    DataTable dt = new DataTable();
                    da.Fill(dt);

                    // Each detail adds its bags and weight back to the stock row with the same
                    // product, variety and godown, a null variety compared as 0 on both sides; 20
                    // bags and 1000 weight raise that row by 20 and 1000. With no matching stock
                    // row the update changes nothing and the delete goes on.
                    foreach (DataRow dr in dt.Rows)
                    {
                        SqlCommand cmdStock = new SqlCommand(@"
                    UPDATE StockMaster
                    SET TotalBags = ISNULL(TotalBags,0) + @Bags,
                        TotalWeight = ISNULL(TotalWeight,0) + @Weight
                    WHERE ProductId=@ProductId AND ISNULL(VarietyId,0)=@VarietyId AND GodownId=@GodownId", con, tran);

                        cmdStock.Parameters.AddWithValue("@Bags", Convert.ToInt32(dr["NoOfBags"]));
                        cmdStock.Parameters.AddWithValue("@Weight", Convert.ToDecimal(dr["Weight"]));
                        cmdStock.Parameters.AddWithValue("@ProductId", Convert.ToInt32(dr["ProductId"]));
                        cmdStock.Parameters.AddWithValue("@VarietyId", (dr["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["VarietyId"])));
                        cmdStock.Parameters.AddWithValue("@GodownId", godownId);

                        cmdStock.ExecuteNonQuery();
                    }

                    SqlCommand d1 = new SqlCommand("DELETE FROM SaleDetails WHERE EntryId=@id", con, tran);
                    d1.Parameters.AddWithValue("@id", id);
                    d1.ExecuteNonQuery();

                    SqlCommand d2 = new SqlCommand("DELETE FROM SaleEntry WHERE EntryId=@id", con, tran);
                    d2.Parameters.AddWithValue("@id", id);
                    d2.ExecuteNonQuery();

                    // The reload keeps the current search text so the filter survives the delete.
                    tran.Commit();
                    ShowMsg("Sale Dispatch Record & Inventory Master Rolled-Back Successfully without any bag deduction boss!");
                    LoadData(txtSearch.Text.Trim());
                }
                catch (Exception ex)
                {
                    if (tran.Connection != null) tran.Rollback(); // not after a commit
                    ShowMsg("Transaction Failed: " + ex.Message);
                }
            }
        }

        private void ShowMsg(string msg)
        {
            // JavaScriptStringEncode keeps the message, exception text included, inside the alert
            // string literal.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');", true);
        }
    }
}
