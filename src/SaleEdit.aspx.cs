/*
 * Loads one saved sale, picked by the `id` in the query string, into an edit form. The user can
 * change the header fields and the list of product rows, the server recomputes the charges and
 * amounts, and everything is written back in one transaction. The product rows live in a DataTable
 * kept in ViewState under "ProductItems". Page_Load creates it on first load, LoadSale fills it,
 * the add and delete handlers change it, and CalculateValues and btnUpdate_Click read it. Saving
 * first returns the old rows' bags and weight to StockMaster, then replaces the SaleDetails rows
 * and the SaleEntry header, then deducts the new rows from stock.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;

namespace RiceMillManagement
{
    public class SaleEdit : Page
    {
        /// <summary>
        /// Connection string read from the "DBCS" entry each time a page instance is created; every
        /// database method opens its own connection with it.
        /// </summary>
        private string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        // Page controls
        protected TextBox txtDate, txtRTS, txtVehicle, txtTotalBags, txtTruckGrossWeight, txtGridBags, txtGridWeight, txtGridRate;
        protected TextBox txtJootBags, txtPlasticBags, txtBuyJootQty, txtBuyJootRate, txtBuyPlasticQty, txtBuyPlasticRate;
        protected TextBox txtBardanaDed, txtDharmkata, txtBuyBagsTotalAmt, txtFinalWeight;
        protected TextBox txtGrossAmount, txtMoisture, txtMoistureAmt, txtDharmkataAmt, txtHamaliRate, txtHamali;
        protected TextBox txtBrokerage, txtBrokerageAmt, txtDiscountPer, txtDiscountAmt, txtNetAmount, txtAdvance, txtFinalAmount, txtNote;
        protected TextBox txtGridSummaryBags, txtGrossWeightKg;
        protected Label lblTotalDeductionKg;
        protected HiddenField hfEntryId;
        protected DropDownList ddlParty, ddlPartyType, ddlBroker, ddlBardanaStatus, ddlProduct, ddlVariety, ddlGodown;
        protected Button btnAddProduct, btnUpdate;
        protected GridView gvProducts;

        /// <summary>
        /// On first load it fills the drop-downs and creates an empty product table before calling
        /// LoadSale, because LoadSale selects saved ids in those lists and appends rows to that
        /// table. On postbacks it only rebinds the grid from the ViewState table, so the grid shows
        /// rows before any handler runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadParty();
                LoadProduct();
                LoadBroker();
                LoadGodown();
                InitializeProductTable();

                if (Request.QueryString["id"] != null)
                {
                    // A non-numeric id makes Convert.ToInt32 throw a FormatException here, and
                    // nothing catches it in this method.
                    int id = Convert.ToInt32(Request.QueryString["id"]);
                    LoadSale(id);
                }
            }
            else
            {
                if (ViewState["ProductItems"] != null)
                {
                    gvProducts.DataSource = (DataTable)ViewState["ProductItems"];
                    gvProducts.DataBind();
                }
            }
        }

        /// <summary>
        /// Defines the column order that every `Rows.Add` call in this class relies on, since they
        /// pass values by position. Weight is a string column because grid rows hold the weight
        /// text as typed or as formatted by ConvertDecimalToDesiFormat; it is parsed back to a
        /// decimal only when totals or saves need it.
        /// </summary>
        private void InitializeProductTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("RowId", typeof(int));
            dt.Columns.Add("ProductId", typeof(int));
            dt.Columns.Add("Product", typeof(string));
            dt.Columns.Add("VarietyId", typeof(int));
            dt.Columns.Add("Variety", typeof(string));
            dt.Columns.Add("NoOfBags", typeof(int));
            dt.Columns.Add("Weight", typeof(string));
            dt.Columns.Add("Rate", typeof(decimal));
            dt.Columns.Add("TotalAmount", typeof(decimal));
            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();
        }

        /// <summary>
        /// Turns weight text into a decimal. A "-" is treated like "=", and the part after the
        /// separator is read as hundredths. For example, "12=50" and "12-50" both give 12 + 50/100
        /// = 12.50, while "12=5" gives 12.05. Text without a separator is parsed as a plain
        /// decimal. Empty text, or any part that fails to parse, counts as 0.
        /// </summary>
        private decimal ParseDesiWeightToDecimal(string inputText)
        {
            if (string.IsNullOrEmpty(inputText)) return 0;
            string cleanText = inputText.Replace("-", "=").Trim();
            if (cleanText.Contains("="))
            {
                string[] parts = cleanText.Split('=');
                decimal quintal = 0, kg = 0;
                decimal.TryParse(parts[0], out quintal);
                if (parts.Length > 1) decimal.TryParse(parts[1], out kg);
                return quintal + (kg / 100m);
            }
            decimal val = 0;
            decimal.TryParse(cleanText, out val);
            return val;
        }

        /// <summary>
        /// Reverse of ParseDesiWeightToDecimal. It takes the whole part and the fraction times 100,
        /// padded to two digits. For example, 12.5 gives q = 12 and k = round(0.5 * 100) = 50, so
        /// the result is "12=50", and 3.07 gives "3=07". Null or DBNull gives "0=00".
        /// </summary>
        private string ConvertDecimalToDesiFormat(object weightObj)
        {
            if (weightObj == DBNull.Value || weightObj == null) return "0=00";
            decimal w = Convert.ToDecimal(weightObj);
            int q = (int)Math.Truncate(w);
            int k = (int)Math.Round((w - q) * 100);
            return q + "=" + k.ToString("00");
        }

        /// <summary>
        /// Fills every form field from the SaleEntry row and appends that sale's SaleDetails rows
        /// to the ViewState table. It then calls CalculateValues, which overwrites several loaded
        /// fields, such as final weight, gross, net, hamali, brokerage, dharmkata and final amount,
        /// with freshly computed values.
        /// </summary>
        private void LoadSale(int id)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM SaleEntry WHERE EntryId=@Id", con);
                cmd.Parameters.AddWithValue("@Id", id);
                con.Open();

                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // Keeps the entry id in a hidden field so btnUpdate_Click knows which sale to
                    // update after the postback.
                    hfEntryId.Value = dr["EntryId"].ToString();
                    txtDate.Text = Convert.ToDateTime(dr["EntryDate"]).ToString("yyyy-MM-dd");

                    // Each SelectedValue is set only when the column is not null, and the matching
                    // list must already be filled by Page_Load for the id to be found.
                    if (dr["PartyId"] != DBNull.Value) ddlParty.SelectedValue = dr["PartyId"].ToString();
                    if (dr["BrokerId"] != DBNull.Value) ddlBroker.SelectedValue = dr["BrokerId"].ToString();
                    if (dr["GodownId"] != DBNull.Value) ddlGodown.SelectedValue = dr["GodownId"].ToString();

                    txtRTS.Text = dr["RTSNo"].ToString();
                    txtVehicle.Text = dr["VehicleNo"].ToString();
                    txtTotalBags.Text = dr["TotalBags"].ToString();
                    // Weights are stored as decimals and shown in the "=" text form; saving parses
                    // them back.
                    txtTruckGrossWeight.Text = ConvertDecimalToDesiFormat(dr["GrossWeight"]);
                    txtFinalWeight.Text = ConvertDecimalToDesiFormat(dr["NetWeight"]);

                    txtJootBags.Text = dr["JootBags"].ToString();
                    txtPlasticBags.Text = dr["PlasticBags"].ToString();
                    txtBardanaDed.Text = dr["BardanaKg"].ToString();
                    txtDharmkata.Text = dr["DharmkataDeduction"].ToString();

                    txtGrossAmount.Text = dr["GrossAmount"].ToString();
                    txtNetAmount.Text = dr["NetAmount"].ToString();

                    txtMoisture.Text = dr["MoisturePercent"] == DBNull.Value ? "0" : dr["MoisturePercent"].ToString();
                    txtMoistureAmt.Text = dr["MoistureAmount"].ToString();

                    txtHamaliRate.Text = dr["HamaliRate"].ToString();
                    txtHamali.Text = dr["HamaliAmount"].ToString();

                    txtBrokerage.Text = dr["Brokerage"].ToString();
                    txtBrokerageAmt.Text = dr["BrokerageAmount"].ToString();

                    txtDharmkataAmt.Text = dr["DharmkataAmount"].ToString();
                    txtDiscountPer.Text = dr["DiscountPercent"].ToString();
                    txtDiscountAmt.Text = dr["DiscountAmount"].ToString();

                    txtAdvance.Text = dr["AdvancePayment"].ToString();
                    txtFinalAmount.Text = dr["FinalAmount"].ToString();
                    txtNote.Text = dr["Note"].ToString();

                    if (dr["PartyType"] != DBNull.Value) ddlPartyType.SelectedValue = dr["PartyType"].ToString();
                    if (dr["BardanaStatus"] != DBNull.Value) ddlBardanaStatus.SelectedValue = dr["BardanaStatus"].ToString();
                    txtBuyJootQty.Text = dr["BuyJootQty"].ToString();
                    txtBuyJootRate.Text = dr["BuyJootRate"].ToString();
                    txtBuyPlasticQty.Text = dr["BuyPlasticQty"].ToString();
                    txtBuyPlasticRate.Text = dr["BuyPlasticRate"].ToString();
                    txtBuyBagsTotalAmt.Text = dr["BuyBagsTotalAmt"].ToString();
                }
                // The reader must be closed before the same connection runs the second query.
                dr.Close();

                // The INNER JOIN to ProductMaster drops any detail row whose product no longer
                // exists. The LEFT JOIN keeps rows without a variety, and those get VarietyName
                // null.
                SqlCommand cmd2 = new SqlCommand(@"
                    SELECT sd.*, pm.ProductName, vm.VarietyName 
                    FROM SaleDetails sd
                    INNER JOIN ProductMaster pm ON sd.ProductId = pm.ProductId
                    LEFT JOIN VarietyMaster vm ON sd.VarietyId = vm.VarietyId
                    WHERE sd.EntryId=@Id", con);
                cmd2.Parameters.AddWithValue("@Id", id);
                SqlDataAdapter da = new SqlDataAdapter(cmd2);
                DataTable dt = new DataTable();
                da.Fill(dt);

                // Appends to the table Page_Load just created, renumbering RowId from 1 in query
                // order. A null VarietyId becomes 0 and a null name becomes "", matching how added
                // rows mark "no variety".
                DataTable tempTable = (DataTable)ViewState["ProductItems"];
                int rowId = 1;
                foreach (DataRow r in dt.Rows)
                {
                    tempTable.Rows.Add(
                        rowId++,
                        Convert.ToInt32(r["ProductId"]),
                        r["ProductName"].ToString(),
                        r["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(r["VarietyId"]),
                        r["VarietyName"] == DBNull.Value ? "" : r["VarietyName"].ToString(),
                        Convert.ToInt32(r["NoOfBags"]),
                        ConvertDecimalToDesiFormat(r["Weight"]),
                        Convert.ToDecimal(r["Rate"]),
                        Convert.ToDecimal(r["TotalAmount"])
                    );
                }
                ViewState["ProductItems"] = tempTable;
                gvProducts.DataSource = tempTable;
                gvProducts.DataBind();

                CalculateValues();
            }
        }

        /// <summary>
        /// Adds one product row from the entry controls. It returns silently unless a product is
        /// chosen, bags parse as an integer and weight text is not blank. The row total is the
        /// parsed weight times the rate. For example, "12=50" at rate 2000 gives 12.5 * 2000 =
        /// 25000. An unparseable rate counts as 0.
        /// </summary>
        protected void lnkAddProduct_Click(object sender, EventArgs e)
        {
            if (ddlProduct.SelectedValue == "0" || !int.TryParse(txtGridBags.Text, out _) || string.IsNullOrEmpty(txtGridWeight.Text.Trim())) return;

            DataTable dt = (DataTable)ViewState["ProductItems"];
            // RowId is count + 1, which stays unique because the delete handler renumbers rows
            // 1..n.
            int newRowId = dt.Rows.Count + 1;

            decimal rowWeight = ParseDesiWeightToDecimal(txtGridWeight.Text);
            decimal rowRate = decimal.TryParse(txtGridRate.Text, out decimal rr) ? rr : 0;
            decimal computedTotalAmount = rowWeight * rowRate;

            dt.Rows.Add(
                newRowId,
                Convert.ToInt32(ddlProduct.SelectedValue),
                ddlProduct.SelectedItem.Text,
                Convert.ToInt32(ddlVariety.SelectedValue),
                ddlVariety.SelectedValue == "0" ? "" : ddlVariety.SelectedItem.Text,
                Convert.ToInt32(txtGridBags.Text),
                txtGridWeight.Text.Trim(),
                rowRate,
                computedTotalAmount
            );

            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            // Resets the entry controls for the next row; the variety list is emptied until a
            // product is picked again.
            ddlProduct.SelectedIndex = 0;
            ddlVariety.Items.Clear();
            txtGridBags.Text = "";
            txtGridWeight.Text = "";
            txtGridRate.Text = "";

            CalculateValues();
        }

        /// <summary>
        /// Removes the clicked row by its grid index, which matches the table index because the
        /// grid is always bound to this table in order.
        /// </summary>
        protected void gvProducts_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            DataTable dt = (DataTable)ViewState["ProductItems"];
            if (dt != null && dt.Rows.Count > e.RowIndex)
            {
                // AcceptChanges after Delete removes the row from the collection, so Rows.Count
                // and the indexes below no longer include it.
                dt.Rows[e.RowIndex].Delete();
                dt.AcceptChanges();

                // Renumbers RowId 1..n. For example, deleting the second of three rows turns the
                // old third row's RowId from 3 into 2.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["RowId"] = i + 1;
                }

                ViewState["ProductItems"] = dt;
                gvProducts.DataSource = dt;
                gvProducts.DataBind();
            }
            CalculateValues(); // Recalculate on delete
        }

        /// <summary>
        /// Recomputes every derived field from the form and the product table, and writes them back
        /// into the text boxes. btnUpdate_Click then reads those boxes to save. Bardana and
        /// dharmkata weight deductions are forced to 0, and final weight is set equal to the truck
        /// gross weight. Unparseable counts and rates count as 0, except hamali rate and brokerage
        /// rate, which default to 4 and 3.
        /// </summary>
        private void CalculateValues()
        {
            txtBardanaDed.Text = "0.00";
            txtDharmkata.Text = "0.00";

            decimal currentGrossWeight = ParseDesiWeightToDecimal(txtTruckGrossWeight.Text);
            int totalBags = int.TryParse(txtTotalBags.Text, out int tb) ? tb : 0;
            int buyJootQty = int.TryParse(txtBuyJootQty.Text, out int bjQ) ? bjQ : 0;
            decimal buyJootRate = decimal.TryParse(txtBuyJootRate.Text, out decimal bjR) ? bjR : 0;
            int buyPlasticQty = int.TryParse(txtBuyPlasticQty.Text, out int bpQ) ? bpQ : 0;
            decimal buyPlasticRate = decimal.TryParse(txtBuyPlasticRate.Text, out decimal bpR) ? bpR : 0;

            // Fixed Dharmkata amounts by gross weight: 50 (up to 40), 70 (up to 80), 100 (above 80)
            decimal dharmkataAmountCalc = 100;
            // For example, a gross weight of 55 takes the middle branch and gives 70. A gross
            // weight of 0 or less, including empty or unparseable text, matches no branch and
            // keeps the starting 100.
            if (currentGrossWeight > 0 && currentGrossWeight <= 40) dharmkataAmountCalc = 50;
            else if (currentGrossWeight > 40 && currentGrossWeight <= 80) dharmkataAmountCalc = 70;
            else if (currentGrossWeight > 80) dharmkataAmountCalc = 100;

            txtDharmkataAmt.Text = dharmkataAmountCalc.ToString("0.00");
            lblTotalDeductionKg.Text = "Total Weight Deduction: 0.00 Kg (Gross Weight Is Main)";
            // Written as a plain decimal such as "55.00"; ParseDesiWeightToDecimal reads text
            // without "=" as a plain number, so the brokerage step below gets 55 back.
            txtFinalWeight.Text = currentGrossWeight.ToString("0.00");

            // Product Subtotal
            DataTable dt = (DataTable)ViewState["ProductItems"];
            // Sums the unrounded row totals; gross and net amount both show this sum rounded to
            // whole units.
            decimal rawProductsSubTotal = 0;
            if (dt != null)
            {
                foreach (DataRow itemRow in dt.Rows)
                {
                    rawProductsSubTotal += Convert.ToDecimal(itemRow["TotalAmount"]);
                }
            }
            txtGrossAmount.Text = Math.Round(rawProductsSubTotal, 0).ToString("0.00");
            txtNetAmount.Text = Math.Round(rawProductsSubTotal, 0).ToString("0.00");

            // Hamali
            decimal hRate = decimal.TryParse(txtHamaliRate.Text, out decimal hr) ? hr : 4;
            // Hamali is total bags times the rate. For example, 100 bags at the default 4 gives
            // 400.
            decimal hamaliCalcTotal = totalBags * hRate;
            txtHamali.Text = Math.Round(hamaliCalcTotal, 0).ToString("0.00");

            // Brokerage
            decimal brkRate = decimal.TryParse(txtBrokerage.Text, out decimal br) ? br : 3;
            // Brokerage is final weight times the rate. For example, 50 at the default 3 gives
            // 150.
            decimal brkCalcTotal = ParseDesiWeightToDecimal(txtFinalWeight.Text) * brkRate;
            txtBrokerageAmt.Text = Math.Round(brkCalcTotal, 0).ToString("0.00");

            // Buy Bags
            decimal buyTotal = (buyJootQty * buyJootRate) + (buyPlasticQty * buyPlasticRate);
            txtBuyBagsTotalAmt.Text = Math.Round(buyTotal, 0).ToString("0.00");

            // Final Net
            decimal advCalc = decimal.TryParse(txtAdvance.Text, out decimal adv) ? adv : 0;
            decimal discCalc = decimal.TryParse(txtDiscountAmt.Text, out decimal disc) ? disc : 0;
            // Uses the unrounded subtotal, hamali and brokerage. For example, subtotal 10000,
            // hamali 400, dharmkata 70, brokerage 150, advance 1000 and no discount or bag
            // purchase give 10000 - (400 + 70 - 150) - 1000 = 8680. Results of zero or below show
            // "0.00".
            decimal calculatedFinalAmt = rawProductsSubTotal - (hamaliCalcTotal + dharmkataAmountCalc - brkCalcTotal) - advCalc - discCalc + buyTotal;
            txtFinalAmount.Text = calculatedFinalAmt > 0 ? Math.Round(calculatedFinalAmt, 0).ToString("0.00") : "0.00";
        }

        /// <summary>
        /// Changing the party only triggers a recalculation; no party-specific values are read.
        /// </summary>
        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e) { CalculateValues(); }

        /// <summary>
        /// Recalculates first so the text boxes it reads hold current derived values, then does
        /// nothing if the product table is empty. All reads and writes share one transaction, so
        /// any exception rolls back the stock reversal, the deletes, the header update and the
        /// inserts together.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            CalculateValues();
            DataTable dtItems = (DataTable)ViewState["ProductItems"];
            if (dtItems == null || dtItems.Rows.Count == 0) return;

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                SqlTransaction trans = con.BeginTransaction();
                try
                {
                    // An empty hidden field, meaning no sale was loaded, throws here; the catch
                    // below rolls back and shows the message.
                    int entryId = Convert.ToInt32(hfEntryId.Value);

                    // 1. OLD STOCK REVERSE
                    int oldGodownId = 0;
                    SqlCommand godownQuery = new SqlCommand("SELECT GodownId FROM SaleEntry WHERE EntryId=@EntryId", con, trans);
                    godownQuery.Parameters.AddWithValue("@EntryId", entryId);
                    object oldGodownVal = godownQuery.ExecuteScalar();
                    if (oldGodownVal != null && oldGodownVal != DBNull.Value)
                    {
                        oldGodownId = Convert.ToInt32(oldGodownVal);
                    }

                    SqlCommand getOldCmd = new SqlCommand("SELECT ProductId, VarietyId, NoOfBags, Weight FROM SaleDetails WHERE EntryId=@EId", con, trans);
                    getOldCmd.Parameters.AddWithValue("@EId", entryId);
                    SqlDataAdapter oldAd = new SqlDataAdapter(getOldCmd);
                    DataTable oldDt = new DataTable();
                    oldAd.Fill(oldDt);

                    foreach (DataRow oldRow in oldDt.Rows)
                    {
                        // Adds each old row's bags and weight back. ISNULL(VarietyId,0) lets rows
                        // without a variety match the 0 stored for them.
                        SqlCommand revStock = new SqlCommand(@"
                            UPDATE StockMaster 
                            SET TotalBags = ISNULL(TotalBags,0) + @B, 
                                TotalWeight = ISNULL(TotalWeight,0) + @W 
                            WHERE ProductId=@P AND ISNULL(VarietyId,0)=@V AND GodownId=@G", con, trans);
                        revStock.Parameters.AddWithValue("@B", Convert.ToInt32(oldRow["NoOfBags"]));
                        revStock.Parameters.AddWithValue("@W", Convert.ToDecimal(oldRow["Weight"]));
                        revStock.Parameters.AddWithValue("@P", Convert.ToInt32(oldRow["ProductId"]));
                        revStock.Parameters.AddWithValue("@V", oldRow["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(oldRow["VarietyId"]));
                        revStock.Parameters.AddWithValue("@G", oldGodownId);
                        revStock.ExecuteNonQuery();
                    }

                    // 2. CLEAN OLD SALE DETAILS
                    SqlCommand delDet = new SqlCommand("DELETE FROM SaleDetails WHERE EntryId=@EId", con, trans);
                    delDet.Parameters.AddWithValue("@EId", entryId);
                    delDet.ExecuteNonQuery();

                    // 3. UPDATE MASTER ENTRY
                    SqlCommand cmd = new SqlCommand(@"
                        UPDATE SaleEntry SET 
                            EntryDate=@EntryDate, PartyId=@PartyId, BrokerId=@BrokerId, RTSNo=@RTSNo, VehicleNo=@VehicleNo, GodownId=@GodownId,
                            TotalBags=@TotalBags, JootBags=@JootBags, PlasticBags=@PlasticBags, BardanaKg=@BardanaKg, DharmkataDeduction=@DharmkataDeduction,
                            GrossAmount=@GrossAmount, NetAmount=@NetAmount, MoistureAmount=@MoistureAmount, HamaliRate=@HamaliRate, HamaliAmount=@HamaliAmount,
                            Brokerage=@Brokerage, BrokerageAmount=@BrokerageAmount, DharmkataAmount=@DharmkataAmount, AdvancePayment=@AdvancePayment, 
                            DiscountPercent=@DiscountPercent, DiscountAmount=@DiscountAmount, FinalAmount=@FinalAmount, Note=@Note, 
                            GrossWeight=@GrossWeight, NetWeight=@NetWeight, PartyType=@PartyType, BardanaStatus=@BardanaStatus, 
                            BuyJootQty=@BuyJootQty, BuyJootRate=@BuyJootRate, BuyPlasticQty=@BuyPlasticQty, BuyPlasticRate=@BuyPlasticRate, BuyBagsTotalAmt=@BuyBagsTotalAmt
                        WHERE EntryId=@EntryId", con, trans);

                    cmd.Parameters.AddWithValue("@EntryId", entryId);
                    // The date text is in yyyy-MM-dd form when it came from LoadSale; unparseable
                    // text throws and rolls back.
                    cmd.Parameters.AddWithValue("@EntryDate", Convert.ToDateTime(txtDate.Text));
                    cmd.Parameters.AddWithValue("@PartyId", Convert.ToInt32(ddlParty.SelectedValue));
                    // A placeholder "0" broker or godown is saved as NULL rather than 0.
                    cmd.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlBroker.SelectedValue));
                    cmd.Parameters.AddWithValue("@RTSNo", txtRTS.Text.Trim());
                    cmd.Parameters.AddWithValue("@VehicleNo", txtVehicle.Text.Trim());
                    cmd.Parameters.AddWithValue("@GodownId", ddlGodown.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlGodown.SelectedValue));
                    // Blank counts save as 0, but non-numeric text throws inside the try and rolls
                    // back.
                    cmd.Parameters.AddWithValue("@TotalBags", string.IsNullOrEmpty(txtTotalBags.Text) ? 0 : Convert.ToInt32(txtTotalBags.Text));

                    cmd.Parameters.AddWithValue("@JootBags", string.IsNullOrEmpty(txtJootBags.Text) ? 0 : Convert.ToInt32(txtJootBags.Text));
                    cmd.Parameters.AddWithValue("@PlasticBags", string.IsNullOrEmpty(txtPlasticBags.Text) ? 0 : Convert.ToInt32(txtPlasticBags.Text));
                    // Saved as 0 to match CalculateValues, which sets both deduction boxes to
                    // "0.00".
                    cmd.Parameters.AddWithValue("@BardanaKg", 0.00m);
                    cmd.Parameters.AddWithValue("@DharmkataDeduction", 0.00m);
                    
                    // Ledger Details fields
                    decimal calcGross = 0, calcNet = 0;
                    // These boxes hold values rounded by CalculateValues, so the stored amounts
                    // are the displayed ones.
                    decimal.TryParse(txtGrossAmount.Text, out calcGross);
                    decimal.TryParse(txtNetAmount.Text, out calcNet);

                    // Read values from form again
                    decimal hRateUp = 0, hAmtUp = 0, bRateUp = 0, bAmtUp = 0, dharAmtUp = 0, advUp = 0, finalVal = 0, buyTotalUp = 0, discPerUp = 0, discAmtUp = 0, moistAmtUp = 0;
                    decimal.TryParse(txtHamaliRate.Text, out hRateUp);
                    decimal.TryParse(txtHamali.Text, out hAmtUp);
                    decimal.TryParse(txtBrokerage.Text, out bRateUp);
                    decimal.TryParse(txtBrokerageAmt.Text, out bAmtUp);
                    decimal.TryParse(txtDharmkataAmt.Text, out dharAmtUp);
                    decimal.TryParse(txtAdvance.Text, out advUp);
                    decimal.TryParse(txtFinalAmount.Text, out finalVal);
                    decimal.TryParse(txtBuyBagsTotalAmt.Text, out buyTotalUp);
                    decimal.TryParse(txtDiscountPer.Text, out discPerUp);
                    decimal.TryParse(txtDiscountAmt.Text, out discAmtUp);
                    decimal.TryParse(txtMoistureAmt.Text, out moistAmtUp);

                    cmd.Parameters.AddWithValue("@GrossAmount", calcGross);
                    cmd.Parameters.AddWithValue("@NetAmount", calcNet);
                    cmd.Parameters.AddWithValue("@MoistureAmount", moistAmtUp);
                    cmd.Parameters.AddWithValue("@HamaliRate", hRateUp);
                    cmd.Parameters.AddWithValue("@HamaliAmount", hAmtUp);
                    cmd.Parameters.AddWithValue("@Brokerage", bRateUp);
                    cmd.Parameters.AddWithValue("@BrokerageAmount", bAmtUp);
                    cmd.Parameters.AddWithValue("@DharmkataAmount", dharAmtUp);
                    cmd.Parameters.AddWithValue("@AdvancePayment", advUp);
                    cmd.Parameters.AddWithValue("@DiscountPercent", discPerUp);
                    cmd.Parameters.AddWithValue("@DiscountAmount", discAmtUp);
                    // Recomputes the final amount from the rounded box values, clamped at 0 and
                    // rounded to 2 places. With the CalculateValues example, 10000 - 400 - 70 -
                    // 1000 - 0 + 150 + 0 = 8680, the same as the displayed figure.
                    decimal updatedFinalAmt = calcGross - hAmtUp - dharAmtUp - advUp - discAmtUp + bAmtUp + buyTotalUp;
                    if (updatedFinalAmt < 0) updatedFinalAmt = 0;
                    cmd.Parameters.AddWithValue("@FinalAmount", Math.Round(updatedFinalAmt, 2));
                    cmd.Parameters.AddWithValue("@Note", txtNote.Text.Trim());
                    cmd.Parameters.AddWithValue("@GrossWeight", ParseDesiWeightToDecimal(txtTruckGrossWeight.Text));
                    // Net weight comes from the final weight box, which CalculateValues filled
                    // with the gross weight.
                    cmd.Parameters.AddWithValue("@NetWeight", ParseDesiWeightToDecimal(txtFinalWeight.Text));
                    cmd.Parameters.AddWithValue("@PartyType", ddlPartyType.SelectedValue.Trim());
                    cmd.Parameters.AddWithValue("@BardanaStatus", ddlBardanaStatus.SelectedValue.Trim());
                    cmd.Parameters.AddWithValue("@BuyJootQty", string.IsNullOrEmpty(txtBuyJootQty.Text) ? 0 : Convert.ToInt32(txtBuyJootQty.Text));
                    cmd.Parameters.AddWithValue("@BuyJootRate", string.IsNullOrEmpty(txtBuyJootRate.Text) ? 0 : Convert.ToDecimal(txtBuyJootRate.Text));
                    cmd.Parameters.AddWithValue("@BuyPlasticQty", string.IsNullOrEmpty(txtBuyPlasticQty.Text) ? 0 : Convert.ToInt32(txtBuyPlasticQty.Text));
                    cmd.Parameters.AddWithValue("@BuyPlasticRate", string.IsNullOrEmpty(txtBuyPlasticRate.Text) ? 0 : Convert.ToDecimal(txtBuyPlasticRate.Text));
                    cmd.Parameters.AddWithValue("@BuyBagsTotalAmt", buyTotalUp);
                    cmd.ExecuteNonQuery();

                    // The placeholder "0" parses to 0, which skips the stock deduction below; the
                    // header saves NULL for it.
                    int godId = Convert.ToInt32(ddlGodown.SelectedValue);

                    // 4. INSERT NEW ROWS & DEDUCT STOCK
                    foreach (DataRow dr in dtItems.Rows)
                    {
                        SqlCommand insDet = new SqlCommand(@"
                            INSERT INTO SaleDetails (EntryId, ProductId, VarietyId, NoOfBags, Weight, Rate, TotalAmount)
                            VALUES (@EntryId, @ProductId, @VarietyId, @NoOfBags, @Weight, @Rate, @TotalAmount)", con, trans);

                        // Grid weights are text, in "=" form or plain, so they are parsed before
                        // being stored as decimals.
                        decimal currentWeight = ParseDesiWeightToDecimal(dr["Weight"].ToString());
                        int currentBags = Convert.ToInt32(dr["NoOfBags"]);
                        int productId = Convert.ToInt32(dr["ProductId"]);
                        int varietyId = Convert.ToInt32(dr["VarietyId"]);

                        insDet.Parameters.AddWithValue("@EntryId", entryId);
                        insDet.Parameters.AddWithValue("@ProductId", productId);
                        // Variety 0 is stored as NULL in SaleDetails, while the stock update below
                        // passes 0, which ISNULL(VarietyId,0) matches.
                        insDet.Parameters.AddWithValue("@VarietyId", varietyId == 0 ? (object)DBNull.Value : varietyId);
                        insDet.Parameters.AddWithValue("@NoOfBags", currentBags);
                        insDet.Parameters.AddWithValue("@Weight", currentWeight);
                        insDet.Parameters.AddWithValue("@Rate", Convert.ToDecimal(dr["Rate"]));
                        insDet.Parameters.AddWithValue("@TotalAmount", Convert.ToDecimal(dr["TotalAmount"]));
                        insDet.ExecuteNonQuery();

                        if (godId > 0)
                        {
                            // Subtracts the new row from the selected godown's stock; if no
                            // StockMaster row matches, nothing is changed and no error is raised.
                            SqlCommand deductStock = new SqlCommand(@"
                                UPDATE StockMaster 
                                SET TotalBags = ISNULL(TotalBags,0) - @TotalBags, 
                                    TotalWeight = ISNULL(TotalWeight,0) - @NetWeight
                                WHERE ProductId=@ProductId AND ISNULL(VarietyId,0)=@VarietyId AND GodownId=@GodownId", con, trans);
                            deductStock.Parameters.AddWithValue("@TotalBags", currentBags);
                            deductStock.Parameters.AddWithValue("@NetWeight", currentWeight);
                            deductStock.Parameters.AddWithValue("@ProductId", productId);
                            deductStock.Parameters.AddWithValue("@VarietyId", varietyId);
                            deductStock.Parameters.AddWithValue("@GodownId", godId);
                            deductStock.ExecuteNonQuery();
                        }
                    }

                    // The browser script below is registered only after a successful commit: it
                    // alerts, opens the print page for this entry in a new tab, then navigates to
                    // the sale list.
                    trans.Commit();

                    // Open print in new tab and return to list
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "printOpen",
                        "alert('Sale Invoice Updated Successfully!'); " +
                        "window.open('PrintSaleSlip.aspx?id=" + entryId + "','_blank'); " +
                        "window.location='SaleEntryList.aspx';",
                        true);
                }
                catch (Exception ex)
                {
                    // Undoes every step of the save. The exception text is escaped for a
                    // JavaScript string before it is written into the alert.
                    trans.Rollback();
                    string safeMsg = HttpUtility.JavaScriptStringEncode(ex.Message);
                    Response.Write("<script>alert('CRITICAL EDIT ERROR: " + safeMsg + "');</script>");
                    Response.Flush();
                }
            }
        }

        /// <summary>
        /// Refills the variety list for the chosen product, keeping a "0" placeholder first. It
        /// then has the browser run calculateSale() once the response loads.
        /// </summary>
        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            ddlVariety.Items.Clear();
            ddlVariety.Items.Insert(0, new ListItem("--Select--", "0"));
            if (int.TryParse(ddlProduct.SelectedValue, out int pId))
            {
                LoadVariety(pId);
            }

            ScriptManager.RegisterStartupScript(this, this.GetType(), "reCalcCall", "calculateSale();", true);
        }

        /// <summary>
        /// Each Load method below fills a drop-down from its master table and inserts "--Select--"
        /// with value "0" at index 0. Other methods treat that value as "nothing chosen".
        /// SqlDataAdapter.Fill opens and closes the connection itself.
        /// </summary>
        private void LoadGodown()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT GodownId, GodownName FROM GodownMaster ORDER BY GodownName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlGodown.DataSource = dt;
                ddlGodown.DataTextField = "GodownName";
                ddlGodown.DataValueField = "GodownId";
                ddlGodown.DataBind();
                ddlGodown.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        private void LoadParty()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT PartyId, PartyName FROM PartyMaster ORDER BY PartyName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlParty.DataSource = dt;
                ddlParty.DataTextField = "PartyName";
                ddlParty.DataValueField = "PartyId";
                ddlParty.DataBind();
                ddlParty.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        private void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT ProductId, ProductName FROM ProductMaster ORDER BY ProductName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlProduct.DataSource = dt;
                ddlProduct.DataTextField = "ProductName";
                ddlProduct.DataValueField = "ProductId";
                ddlProduct.DataBind();
                ddlProduct.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        private void LoadVariety(int productId)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Only varieties linked to the given product are listed.
                SqlDataAdapter da = new SqlDataAdapter("SELECT VarietyId, VarietyName FROM VarietyMaster WHERE ProductId=@id", con);
                da.SelectCommand.Parameters.AddWithValue("@id", productId);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField = "VarietyName";
                ddlVariety.DataValueField = "VarietyId";
                ddlVariety.DataBind();
                ddlVariety.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        private void LoadBroker()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // There is no ORDER BY, so brokers appear in whatever order the database returns
                // them.
                SqlDataAdapter da = new SqlDataAdapter("SELECT BrokerId, BrokerName FROM BrokerMaster", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlBroker.DataSource = dt;
                ddlBroker.DataTextField = "BrokerName";
                ddlBroker.DataValueField = "BrokerId";
                ddlBroker.DataBind();
                ddlBroker.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }
    }
}
