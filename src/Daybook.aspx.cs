/*
 * Daybook page that merges purchase lines, sale lines, cash receipts and cash payments into one
 * date-filtered list and summary cards for a signed-in user. Page_Load fills the party, product
 * and variety dropdowns and then runs LoadDayBook, which reads those dropdowns and the two date
 * boxes as filters. The Search button reruns the same query, and changing the product reloads the
 * variety list for that product. Every filter dropdown starts with a "0" item, and the SQL treats
 * 0 as "no filter" for that column.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class Daybook : System.Web.UI.Page
    {
        /// <summary>
        /// Connection string read once per page instance from the "DBCS" entry; each method opens
        /// its own connection from it inside a using block.
        /// </summary>
        string cs =
            ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a session user name the page sends the browser to the login page, and the
            // return keeps the data loading below from running.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                // Both dates default to today on first load, so the first list shows only today's
                // entries.
                txtFromDate.Text =
                    DateTime.Now.ToString("yyyy-MM-dd");

                txtToDate.Text =
                    DateTime.Now.ToString("yyyy-MM-dd");

                // The dropdowns must be filled before LoadDayBook, because it converts each
                // SelectedValue with Convert.ToInt32, and an empty list would give an empty value
                // that cannot be converted.
                LoadParty();
                LoadProduct();
                LoadVariety();
                LoadDayBook();
            }
        }
        private void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    "SELECT ProductId, ProductName FROM ProductMaster WHERE IsActive=1 ORDER BY ProductName",
                    con
                );

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlProduct.DataSource = dt;
                ddlProduct.DataTextField = "ProductName";
                ddlProduct.DataValueField = "ProductId";
                ddlProduct.DataBind();

                ddlProduct.Items.Insert(
                    0,
                    new ListItem("-- All Product --", "0")
                );
            }
        }
        /// <summary>
        /// Needs AutoPostBack on the product dropdown to fire on selection; it replaces the whole
        /// variety list, so any earlier variety choice is lost.
        /// </summary>
        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadVarietyByProduct();
        }
        private void LoadVarietyByProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(@"
                    SELECT VarietyId, VarietyName FROM VarietyMaster 
                    WHERE IsActive = 1 AND ProductId=@ProductId ORDER BY VarietyName", con);

                // The value comes straight from the product dropdown, so choosing the "0"
                // all-products item matches only varieties stored with ProductId 0.
                da.SelectCommand.Parameters.AddWithValue("@ProductId", ddlProduct.SelectedValue);

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField = "VarietyName";
                ddlVariety.DataValueField = "VarietyId";
                ddlVariety.DataBind();

                // The "0" item is put back at the top after binding, because DataBind replaces all
                // items.
                ddlVariety.Items.Insert(0, new ListItem("-- All Variety --", "0"));
            }
        }

        /// <summary>
        /// Unfiltered variety list used on first load, when the product filter is still "All".
        /// </summary>
        private void LoadVariety()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    "SELECT VarietyId, VarietyName FROM VarietyMaster WHERE IsActive=1 ORDER BY VarietyName",
                    con
                );

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField = "VarietyName";
                ddlVariety.DataValueField = "VarietyId";
                ddlVariety.DataBind();

                ddlVariety.Items.Insert(0, new ListItem("-- All Variety --", "0"));
            }
        }

        private void LoadParty()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    "SELECT PartyId, PartyName FROM PartyMaster ORDER BY PartyName", con);

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlParty.DataSource = dt;
                ddlParty.DataTextField = "PartyName";
                ddlParty.DataValueField = "PartyId";
                ddlParty.DataBind();

                ddlParty.Items.Insert(0, new ListItem("-- All Party --", "0"));
            }
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            LoadDayBook();
        }

        /// <summary>
        /// Builds the daybook grid and the summary cards from one UNION ALL query over four
        /// sources, each mapped to the same twelve columns so the rows can be stacked and sorted
        /// together by EntryDate.
        /// </summary>
        private void LoadDayBook()
        {
            // Both dates are checked with TryParse first, so the later Convert.ToDateTime calls
            // cannot throw; on bad input an alert is shown and the grid and cards keep their
            // previous contents.
            if (!DateTime.TryParse(txtFromDate.Text, out _) || !DateTime.TryParse(txtToDate.Text, out _))
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Please enter valid From and To dates');", true);
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                // In each product row only the first detail line of an entry, by DetailId, carries
                // the entry's FinalAmount; for example a purchase with two lines and FinalAmount
                // 5000 gives AmountOut 5000 and 0, so the total counts it once. The
                // AvgPurchaseRate and AvgSaleRate columns average every detail line of that
                // product, with no date or party filter. Receive and Payment rows appear only
                // while product and variety are both 0, since cash rows carry no product. Dates
                // are cast to DATE, so BETWEEN includes the whole From and To days.
                string query = @"
                    -- ================= 1. PURCHASE BREAKDOWN JOIN =================
                    SELECT
                        p.EntryDate,
                        'Purchase' AS EntryType,
                        ISNULL(pm.PartyName,'') AS PartyName,
                        ISNULL(prd.ProductName,'') AS ProductName,
                        ISNULL(v.VarietyName,'') AS VarietyName,
                        ISNULL(pd.NoOfBags,0) AS TotalBags,
                        ISNULL(pd.Weight,0) AS NetWeight,
                        ISNULL(pd.Rate,0) AS Rate,
                        (SELECT AVG(ISNULL(sub_pd.Rate,0)) FROM PurchaseDetails sub_pd WHERE sub_pd.ProductId = pd.ProductId) AS AvgPurchaseRate,
                        0 AS AvgSaleRate,
                        0 AS AmountIn,
                        CASE WHEN ROW_NUMBER() OVER (PARTITION BY p.EntryId ORDER BY pd.DetailId) = 1 THEN ISNULL(p.FinalAmount,0) ELSE 0 END AS AmountOut
                    FROM PurchaseDetails pd
                    INNER JOIN PurchaseEntry p ON pd.EntryId = p.EntryId
                    LEFT JOIN PartyMaster pm ON pm.PartyId = p.PartyId
                    LEFT JOIN ProductMaster prd ON prd.ProductId = pd.ProductId
                    LEFT JOIN VarietyMaster v ON v.VarietyId = pd.VarietyId
                    WHERE CAST(p.EntryDate AS DATE) BETWEEN @FromDate AND @ToDate
                      AND (@PartyId = 0 OR p.PartyId = @PartyId)
                      AND (@ProductId = 0 OR pd.ProductId = @ProductId)
                      AND (@VarietyId = 0 OR pd.VarietyId = @VarietyId)

                    UNION ALL

                    -- ================= 2. SALE BREAKDOWN JOIN =================
                    SELECT
                        s.EntryDate,
                        'Sale' AS EntryType,
                        ISNULL(pm.PartyName,'') AS PartyName,
                        ISNULL(prd.ProductName,'') AS ProductName,
                        ISNULL(v.VarietyName,'') AS VarietyName,
                        ISNULL(sd.NoOfBags,0) AS TotalBags,
                        ISNULL(sd.Weight,0) AS NetWeight,
                        ISNULL(sd.Rate,0) AS Rate,
                        0 AS AvgPurchaseRate,
                        (SELECT AVG(ISNULL(sub_sd.Rate,0)) FROM SaleDetails sub_sd WHERE sub_sd.ProductId = sd.ProductId) AS AvgSaleRate,
                        CASE WHEN ROW_NUMBER() OVER (PARTITION BY s.EntryId ORDER BY sd.DetailId) = 1 THEN ISNULL(s.FinalAmount,0) ELSE 0 END AS AmountIn,
                        0 AS AmountOut
                    FROM SaleDetails sd
                    INNER JOIN SaleEntry s ON sd.EntryId = s.EntryId
                    LEFT JOIN PartyMaster pm ON pm.PartyId = s.PartyId
                    LEFT JOIN ProductMaster prd ON prd.ProductId = sd.ProductId
                    LEFT JOIN VarietyMaster v ON v.VarietyId = sd.VarietyId
                    WHERE CAST(s.EntryDate AS DATE) BETWEEN @FromDate AND @ToDate
                      AND (@PartyId = 0 OR s.PartyId = @PartyId)
                      AND (@ProductId = 0 OR sd.ProductId = @ProductId)
                      AND (@VarietyId = 0 OR sd.VarietyId = @VarietyId)

                    UNION ALL

                    -- ================= 3. CASH RECEIVE ENTRY =================
                    SELECT
                        pt.TransactionDate AS EntryDate,
                        'Receive' AS EntryType,
                        ISNULL(pm.PartyName,'') AS PartyName,
                        '' AS ProductName, '' AS VarietyName,
                        0 AS TotalBags, 0 AS NetWeight, 0 AS Rate,
                        0 AS AvgPurchaseRate, 0 AS AvgSaleRate,
                        ISNULL(pt.Amount,0) AS AmountIn, 0 AS AmountOut
                    FROM PartyTransaction pt
                    INNER JOIN PartyMaster pm ON pm.PartyId = pt.PartyId
                    WHERE pt.TransactionType='RECEIVE'
                      AND CAST(pt.TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate
                      AND (@PartyId = 0 OR pt.PartyId = @PartyId)
                      AND @ProductId = 0 AND @VarietyId = 0

                    UNION ALL

                    -- ================= 4. CASH PAYMENT ENTRY =================
                    SELECT
                        pt.TransactionDate AS EntryDate,
                        'Payment' AS EntryType,
                        ISNULL(pm.PartyName,'') AS PartyName,
                        '' AS ProductName, '' AS VarietyName,
                        0 AS TotalBags, 0 AS NetWeight, 0 AS Rate,
                        0 AS AvgPurchaseRate, 0 AS AvgSaleRate,
                        0 AS AmountIn, ISNULL(pt.Amount,0) AS AmountOut
                    FROM PartyTransaction pt
                    INNER JOIN PartyMaster pm ON pm.PartyId = pt.PartyId
                    WHERE pt.TransactionType='PAY'
                      AND CAST(pt.TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate
                      AND (@PartyId = 0 OR pt.PartyId = @PartyId)
                      AND @ProductId = 0 AND @VarietyId = 0

                    ORDER BY EntryDate DESC";

                // All five filters are sent as parameters; a 0 for party, product or variety
                // switches that condition off through the "@X = 0 OR" test.
                SqlDataAdapter da = new SqlDataAdapter(query, con);

                da.SelectCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(txtFromDate.Text));
                da.SelectCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(txtToDate.Text));
                da.SelectCommand.Parameters.AddWithValue("@PartyId", Convert.ToInt32(ddlParty.SelectedValue));
                da.SelectCommand.Parameters.AddWithValue("@ProductId", Convert.ToInt32(ddlProduct.SelectedValue));
                da.SelectCommand.Parameters.AddWithValue("@VarietyId", Convert.ToInt32(ddlVariety.SelectedValue));

                DataTable dt = new DataTable();
                da.Fill(dt);

                // BIND GRID
                gvDayBook.DataSource = dt;
                // The grid shows the raw table in the query's newest-first order.
                gvDayBook.DataBind();

                // ================= QUICK SUMMARY CARD DYNAMIC CALCULATION =================
                decimal totalIn = dt.AsEnumerable().Sum(r => Convert.ToDecimal(r["AmountIn"]));
                // Sum over an empty table gives 0, so the cards show 0.00 when nothing matches.
                // Example: receipts of 12000 and payments of 5000 give a balance of 7000.00.
                decimal totalOut = dt.AsEnumerable().Sum(r => Convert.ToDecimal(r["AmountOut"]));

                // Purchase Average Rate filter
                DataRow[] purchaseRows = dt.Select("EntryType='Purchase'");
                // Plain average of Rate over the purchase rows, not weighted by bags or weight;
                // rates 20 and 30 give 25 whatever the quantities. The length check is needed
                // because Average throws on an empty sequence.
                decimal avgPurchaseRate = purchaseRows.Length > 0 ? purchaseRows.Average(r => Convert.ToDecimal(r["Rate"])) : 0;

                // Sale Average Rate filter
                DataRow[] saleRows = dt.Select("EntryType='Sale'");
                // Same unweighted average for sale rows, with the same guard against an empty set.
                decimal avgSaleRate = saleRows.Length > 0 ? saleRows.Average(r => Convert.ToDecimal(r["Rate"])) : 0;

                // SET CARD LABEL TEXTS
                lblReceipt.Text = totalIn.ToString("N2");
                lblPayment.Text = totalOut.ToString("N2");
                // N2 formats with two decimals and group separators of the server's current
                // culture.
                lblBalance.Text = (totalIn - totalOut).ToString("N2");

                lblPurchaseAvg.Text = avgPurchaseRate.ToString("N2");
                lblSaleAvg.Text = avgSaleRate.ToString("N2");
                // Margin is the difference of the two averages; for example a sale average of 30
                // and a purchase average of 25 show 5.00, and the result is negative when
                // purchases average higher.
                lblMargin.Text = (avgSaleRate - avgPurchaseRate).ToString("N2");
            }
        }
    }
}
