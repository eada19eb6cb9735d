/*
 * Edits an existing purchase entry. On first load it fills the lookup lists, then reads the header
 * row and its detail rows for the query-string id into the form and into a DataTable kept in
 * ViewState, which backs the product grid. Adding or deleting grid rows and changing product or
 * party all re-run CalculateValues, which reads and rewrites the form's text boxes. Weights are
 * typed and shown as a whole part and a two-digit fraction joined by "=", but the database holds
 * them as decimals, and two helper methods convert between the forms. Saving runs in one SQL
 * transaction: it takes the old detail rows back out of StockMaster, rewrites the header and
 * details, puts the new rows into stock and syncs BagStock.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace RiceMillManagement
{
    public partial class PurchaseEntryEdit : System.Web.UI.Page
    {
        // 🔥 BOSS–DB CONNECTION STRING
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;



        /// <summary>
        /// Setup runs only on the first request. On postbacks the grid table and field values come
        /// back through ViewState, and running it again would rebind the lists and refill every
        /// field from the database.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The lists are bound before LoadPurchase so that setting SelectedValue there
                // finds the stored ids among the list items.
                LoadParty();
                LoadProduct();
                LoadBroker();
                LoadGodown();
                // The empty table must be in ViewState before LoadPurchase, because that method
                // appends the saved detail rows to it.
                InitializeProductTable();

                if (Request.QueryString["id"] != null)
                {
                    int id = Convert.ToInt32(Request.QueryString["id"]);
                    LoadPurchase(id);
                }
            }
        }

        /// <summary>
        /// Builds the empty grid schema. Weight is a string column because grid rows hold the
        /// weight as text in "q=kk" form or as typed, and it is converted to a decimal only when
        /// amounts are computed or rows are saved. The column order must match the positional
        /// values passed to Rows.Add in LoadPurchase and lnkAddProduct_Click.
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

        // 🔥 UPGRADED PARSER: Desi Weight (83=19) to Decimal (83.19)
        private decimal ParseDesiWeightToDecimal(string inputText)
        {
            // Turns weight text into a decimal where the digits after "=" count as hundredths:
            // "83=19" gives 83 + 19/100 = 83.19, and "83=5" gives 83.05, not 83.5. Null or empty
            // text gives 0.
            if (string.IsNullOrEmpty(inputText)) return 0;
            // Any other hyphen is read as the separator, so "83-19" is handled the same as
            // "83=19".
            string clean = inputText.StartsWith("-") ? inputText : inputText.Replace("-", "="); // a leading minus is a sign
            if (clean.Contains("="))
            {
                // Only the first two pieces are read. Convert.ToDecimal throws a FormatException
                // when either piece is not a number; for example "83=" leaves an empty second
                // piece.
                string[] parts = clean.Split('=');
                decimal quintals = Convert.ToDecimal(parts[0]);
                decimal kg = Convert.ToDecimal(parts[1]);
                return quintals + (kg / 100.0m);
            }
            // Text without a separator, such as the "81.79" that CalculateValues writes, is parsed
            // as a plain decimal. Text that doesn't parse gives 0 instead of an error.
            decimal val = 0;
            decimal.TryParse(clean, out val);
            return val;
        }

        // 🔥 UPGRADED DISPLAY FORMATTER: Decimal (83.19) to DesiWeight (83=19)
        private string ConvertDecimalToDesiFormat(object weightObj)
        {
            // Reverses the parser for display: the whole part goes before "=" and the fraction
            // times 100, rounded, becomes two digits after it. So 83.19 gives "83=19" and 45.1
            // gives "45=10". Null or DBNull shows "0=00".
            if (weightObj == DBNull.Value || weightObj == null) return "0=00";
            decimal weight = Convert.ToDecimal(weightObj);
            int q = (int)Math.Truncate(weight);
            int kg_part = (int)Math.Round((weight - q) * 100);
            return q.ToString() + "=" + kg_part.ToString("00");
        }

        /// <summary>
        /// Fills the form from one PurchaseEntry row and appends that entry's PurchaseDetails rows
        /// to the grid table, numbering RowId from 1. Both reads share one connection.
        /// </summary>
        private void LoadPurchase(int id)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM PurchaseEntry WHERE EntryId=@Id", con);
                cmd.Parameters.AddWithValue("@Id", id);
                con.Open();
                SqlDataReader dr = cmd.ExecuteReader();
                // When no row has this id, the header fields and hfEntryId are left unset, but the
                // detail query below still runs.
                if (dr.Read())
                {
                    hfEntryId.Value = dr["EntryId"].ToString();
                    txtDate.Text = Convert.ToDateTime(dr["EntryDate"]).ToString("yyyy-MM-dd");
                    // Nullable ids are applied only when present, so a NULL keeps the placeholder
                    // item selected. The other columns go through ToString, which turns a NULL
                    // into an empty text box; only Moisture shows "0" instead.
                    if (dr["PartyId"] != DBNull.Value) ddlParty.SelectedValue = dr["PartyId"].ToString();
                    if (dr["BrokerId"] != DBNull.Value) ddlBroker.SelectedValue = dr["BrokerId"].ToString();
                    if (dr["GodownId"] != DBNull.Value) ddlGodown.SelectedValue = dr["GodownId"].ToString();
                    txtRTS.Text = dr["RTSNo"].ToString();
                    txtVehicle.Text = dr["VehicleNo"].ToString();
                    txtTotalBags.Text = dr["TotalBags"].ToString();

                    // 🔥 Convert DB Decimal values straight back to Desi layout on screen
                    txtTruckGrossWeight.Text = ConvertDecimalToDesiFormat(dr["GrossWeight"]);
                    txtFinalWeight.Text = ConvertDecimalToDesiFormat(dr["NetWeight"]);

                    txtJootBags.Text = dr["JootBags"].ToString();
                    txtPlasticBags.Text = dr["PlasticBags"].ToString();
                    txtBardanaDed.Text = dr["BardanaKg"].ToString();
                    txtDharmkata.Text = dr["DharmkataDeduction"].ToString();
                    txtGrossAmount.Text = dr["GrossAmount"].ToString();
                    txtNetAmount.Text = dr["NetAmount"].ToString();
                    txtMoisture.Text = dr["Moisture"] == DBNull.Value ? "0" : dr["Moisture"].ToString();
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
                // The reader is closed before the second command runs, because by default a
                // connection can't run another command while a data reader is open on it.
                dr.Close();

                SqlCommand cmd2 = new SqlCommand("SELECT * FROM PurchaseDetails WHERE EntryId=@Id", con);
                cmd2.Parameters.AddWithValue("@Id", id);
                SqlDataAdapter da = new SqlDataAdapter(cmd2);
                DataTable dt = new DataTable();
                da.Fill(dt);

                DataTable grid = (DataTable)ViewState["ProductItems"];
                int row = 1;
                foreach (DataRow r in dt.Rows)
                {
                    // Values are positional and follow the column order from
                    // InitializeProductTable. A NULL VarietyId becomes 0 to match the "--Select
                    // Variety--" placeholder value, and the stored decimal weight is turned back
                    // into "q=kk" text.
                    grid.Rows.Add(
                        row++,
                        Convert.ToInt32(r["ProductId"]),
                        r["Product"].ToString(),
                        r["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(r["VarietyId"]),
                        r["Variety"].ToString(),
                        Convert.ToInt32(r["NoOfBags"]),
                        ConvertDecimalToDesiFormat(r["Weight"]), // 🔥 See item weight in desi layout (e.g. 45=10)
                        Convert.ToDecimal(r["Rate"]),
                        Convert.ToDecimal(r["TotalAmount"])
                    );
                }

                ViewState["ProductItems"] = grid;
                gvProducts.DataSource = grid;
                gvProducts.DataBind();

                // Recomputes every derived field from the loaded inputs. This replaces the net
                // weight just loaded, because CalculateValues writes its own figure into
                // txtFinalWeight.
                CalculateValues();
            }
        }
        // =======================
        // ADD PRODUCT OPERATIONS
        // =======================
        protected void lnkAddProduct_Click(object sender, EventArgs e)
        {
            // Only the bag count and rate are checked here; the weight text goes straight to the
            // parser below.
            if (!int.TryParse(txtGridBags.Text, out _) || !decimal.TryParse(txtGridRate.Text, out _))
            {
                ShowMsg("Please allocate bags validation details correctly first boss!");
                return;
            }

            DataTable dt = (DataTable)ViewState["ProductItems"];
            // Count + 1 gives an unused RowId because deleting rows renumbers the rest to run
            // 1..n.
            int rowid = dt.Rows.Count + 1;

            // TotalAmount is the parsed weight times the rate: weight "45=10" at rate 2000 gives
            // 45.10 × 2000 = 90200. The Weight cell keeps the trimmed text, not the decimal. A
            // variety of "0" is stored with an empty name.
            dt.Rows.Add(
                rowid,
                Convert.ToInt32(ddlProduct.SelectedValue),
                ddlProduct.SelectedItem.Text,
                Convert.ToInt32(ddlVariety.SelectedValue),
                ddlVariety.SelectedValue == "0" ? "" : ddlVariety.SelectedItem.Text,
                Convert.ToInt32(txtGridBags.Text),
                txtGridWeight.Text.Trim(),
                Convert.ToDecimal(txtGridRate.Text),
                ParseDesiWeightToDecimal(txtGridWeight.Text) * Convert.ToDecimal(txtGridRate.Text)
            );

            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            // The inputs are reset after the row is added. The variety list stays empty until
            // another product is picked, which refills it through ddlProduct_SelectedIndexChanged.
            ddlProduct.SelectedIndex = 0;
            ddlVariety.Items.Clear();
            txtGridBags.Text = "";
            txtGridWeight.Text = "";
            txtGridRate.Text = "";

            CalculateValues();
        }

        // =================
        // GRID DELETE
        // =================
        protected void gvProducts_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            // e.RowIndex is used directly as the table index, which matches because the grid is
            // bound straight to this table in its row order.
            DataTable dt = (DataTable)ViewState["ProductItems"];
            dt.Rows[e.RowIndex].Delete();
            // AcceptChanges removes the deleted row from Rows. Without it the row would stay in
            // Deleted state at its index, and writing its RowId in the loop below would throw.
            dt.AcceptChanges();

            // Renumbers RowId from 1 to close the gap left by the deletion, so the next added row
            // gets a free number.
            for (int i = 0; i < dt.Rows.Count; i++)
                dt.Rows[i]["RowId"] = i + 1;

            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            CalculateValues();
        }

        // ============================
        // 🔥 MASTER DEDUCTION LOGIC
        // ============================
        private void CalculateValues()
        {
            // 🔥 Gross weight input directly fetch karke arithmetic accurately parse karein
            decimal gross = ParseDesiWeightToDecimal(txtTruckGrossWeight.Text);

            // Each count and rate falls back to 0 when its box is empty or doesn't parse, so a
            // blank box counts as nothing.
            int totalBags = int.TryParse(txtTotalBags.Text, out int b) ? b : 0;
            int jootB = int.TryParse(txtJootBags.Text, out int j) ? j : 0;
            int plasticB = int.TryParse(txtPlasticBags.Text, out int p) ? p : 0;

            int buyQty = int.TryParse(txtBuyJootQty.Text, out int bQ) ? bQ : 0;
            decimal buyRate = decimal.TryParse(txtBuyJootRate.Text, out decimal bR) ? bR : 0;
            int buyPQty = int.TryParse(txtBuyPlasticQty.Text, out int bPQ) ? bPQ : 0;
            decimal buyPRate = decimal.TryParse(txtBuyPlasticRate.Text, out decimal bPR) ? bPR : 0;

            // Bought bags with a rate of 0 are added to the received bags for the bardana
            // deduction; bags with a rate go into buyBill below instead. For example, 100 joot
            // bags plus 20 bought at rate 0 gives billJ = 120.
            int billJ = jootB; if (buyRate == 0) billJ += buyQty;
            int billP = plasticB; if (buyPRate == 0) billP += buyPQty;

            // The per-bag kg factor depends on the party type, compared in upper case: FARMER
            // 0.700, TRADER 0.600, any other value 0.580. Plastic bags always use 0.200.
            decimal bardanaPrice = 0.580m;
            string pType = ddlPartyType.SelectedValue.ToUpper();
            if (pType == "FARMER") bardanaPrice = 0.700m;
            else if (pType == "TRADER") bardanaPrice = 0.600m;

            // Math.Round without a mode rounds halves to even, so 5 joot bags at 0.700 (3.5 kg)
            // give 4 and 15 give 10.5 → 10. For 100 joot bags for a farmer plus 50 plastic bags:
            // 70 + 10 = 80 kg.
            decimal bardanaKg = Math.Round((billJ * bardanaPrice) + (billP * 0.200m), 0);
            txtBardanaDed.Text = bardanaKg.ToString("0");

            // The defaults of 60 kg and 100 apply when the gross weight is 0 or below, such as an
            // empty gross box. Each band includes its upper limit, so 40 falls in the first band
            // and 40.01 in the second.
            decimal dKg = 60; decimal dAmt = 100;
            if (gross > 0 && gross <= 40) { dKg = 20; dAmt = 50; }
            else if (gross > 40 && gross <= 80) { dKg = 40; dAmt = 70; }
            else if (gross > 80) { dKg = 60; dAmt = 100; }
            txtDharmkata.Text = dKg.ToString("0");
            txtDharmkataAmt.Text = dAmt.ToString("0.00");

            // The deduction is in kg while gross is in the decimal weight unit, so it is divided
            // by 100 before subtracting. Gross "83=19" with 80 kg bardana and 60 kg dharmkata
            // gives 83.19 − 140/100 = 81.79, written as "81.79" rather than in "=" form.
            decimal totalDeductionKg = bardanaKg + dKg;
            lblTotalDeductionKg.Text = "Total Weight Deduction: " + totalDeductionKg.ToString("0") + " Kg";

            // 🔥 Truck weight subtraction math check out (Gross Decimal minus Total Deductions Weight Unit)
            txtFinalWeight.Text = (gross - (totalDeductionKg / 100m)).ToString("0.00");

            // The gross amount is the sum of the grid rows' TotalAmount, and a missing table
            // counts as 0. The net amount box is set to the same figure.
            DataTable grid = (DataTable)ViewState["ProductItems"];
            decimal gross_amt = 0;
            if (grid != null) foreach (DataRow r in grid.Rows) gross_amt += Convert.ToDecimal(r["TotalAmount"]);
            txtGrossAmount.Text = gross_amt.ToString("0.00");
            txtNetAmount.Text = gross_amt.ToString("0.00");

            // An unparsable hamali rate falls back to 4.00, so 250 bags give 1000. The box shows
            // the amount rounded to whole units, but the unrounded product feeds the final amount.
            decimal hamRate = decimal.TryParse(txtHamaliRate.Text, out decimal hR) ? hR : 4.00m;
            decimal hamAmt = totalBags * hamRate; txtHamali.Text = Math.Round(hamAmt, 0).ToString("0.00");

            // Reads the net weight just written to txtFinalWeight, so this must stay after that
            // assignment. When the rate box doesn't parse it uses 3.00: 81.79 × 3.00 = 245.37,
            // shown as "245.00".
            decimal brokAmt = ParseDesiWeightToDecimal(txtFinalWeight.Text) * (decimal.TryParse(txtBrokerage.Text, out decimal bk) ? bk : 3.00m);
            txtBrokerageAmt.Text = Math.Round(brokAmt, 0).ToString("0.00");

            // Bags bought at a nonzero rate are billed here: 20 at 25 plus 10 at 15 gives 650.
            decimal buyBill = (buyQty * buyRate) + (buyPQty * buyPRate);
            txtBuyBagsTotalAmt.Text = buyBill.ToString("0.00");

            decimal advP = decimal.TryParse(txtAdvance.Text, out decimal adv) ? adv : 0;
            // Worked case: gross amount 90200, hamali 1000, dharmkata 100, brokerage 245.37,
            // advance 5000 and bought bags 650 give 90200 − (1000 + 100 − 245.37) − 5000 + 650 =
            // 84995.37, shown as "84995.00". A result of 0 or less shows "0.00".
            decimal finalAmt = gross_amt - (hamAmt + dAmt - brokAmt) - advP + buyBill;
            txtFinalAmount.Text = (finalAmt > 0) ? Math.Round(finalAmt, 0).ToString("0.00") : "0.00";
        }

        // ============================
        // 🔥 UPDATE TRANSACTION
        // ============================
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            // Recalculates first so the derived boxes saved below match the current inputs and
            // grid, not what was last displayed.
            CalculateValues();
            DataTable dt = (DataTable)ViewState["ProductItems"];
            if (dt == null || dt.Rows.Count == 0) { ShowMsg("Product items grid cannot be empty for updating truck load boss!"); return; }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // Every command below is created on this transaction, and any exception rolls all
                // of them back. Stock, details and header therefore change together or not at all.
                SqlTransaction tran = con.BeginTransaction();
                try
                {
                    // hfEntryId holds the id set by LoadPurchase. If it is empty, Convert.ToInt32
                    // throws and the catch shows an "Update Failed" message.
                    int entryId = Convert.ToInt32(hfEntryId.Value);
                    int godownId = 0;

                    // The godown is read from the stored row, not the dropdown, because the old
                    // quantities must leave the godown they were booked into. A NULL godown leaves
                    // 0, and then only StockMaster rows with GodownId 0 match the reversal.
                    SqlCommand cmdGet = new SqlCommand("SELECT GodownId FROM PurchaseEntry WHERE EntryId=@EntryId", con, tran);
                    cmdGet.Parameters.AddWithValue("@EntryId", entryId);
                    object oldG = cmdGet.ExecuteScalar();
                    if (oldG != null && oldG != DBNull.Value) godownId = Convert.ToInt32(oldG);

                    // The old detail weights are already decimals in the table, so they are
                    // subtracted as read. StockMaster rows are matched with a NULL variety treated
                    // as 0.
                    SqlCommand cmdPull = new SqlCommand("SELECT ProductId, VarietyId, NoOfBags, Weight FROM PurchaseDetails WHERE EntryId=@EId", con, tran);
                    cmdPull.Parameters.AddWithValue("@EId", entryId);
                    SqlDataAdapter da = new SqlDataAdapter(cmdPull);
                    DataTable oldProducts = new DataTable();
                    da.Fill(oldProducts);

                    foreach (DataRow r in oldProducts.Rows)
                    {
                        int pId = Convert.ToInt32(r["ProductId"]);
                        int vId = r["VarietyId"] == DBNull.Value ? 0 : Convert.ToInt32(r["VarietyId"]);
                        int b = Convert.ToInt32(r["NoOfBags"]);
                        decimal w = Convert.ToDecimal(r["Weight"]); // SQL returns actual Decimal math values

                        SqlCommand cmdPullStk = new SqlCommand(@"
                    UPDATE StockMaster 
                    SET TotalBags = ISNULL(TotalBags,0) - @B, 
                        TotalWeight = ISNULL(TotalWeight,0) - @W 
                    WHERE ProductId=@P AND ISNULL(VarietyId,0)=@V AND GodownId=@G", con, tran);

                        cmdPullStk.Parameters.AddWithValue("@B", b);
                        cmdPullStk.Parameters.AddWithValue("@W", w); // 🔥 Matching ActualDecimal against SQL Decimals
                        cmdPullStk.Parameters.AddWithValue("@P", pId);
                        cmdPullStk.Parameters.AddWithValue("@V", vId);
                        cmdPullStk.Parameters.AddWithValue("@G", godownId);
                        cmdPullStk.ExecuteNonQuery();
                    }

                    // The old details are deleted only after their quantities have been taken out
                    // of stock, because that step reads them.
                    SqlCommand cmdClearD = new SqlCommand("DELETE FROM PurchaseDetails WHERE EntryId=@EId", con, tran);
                    cmdClearD.Parameters.AddWithValue("@EId", entryId);
                    cmdClearD.ExecuteNonQuery();

                    SqlCommand cmd = new SqlCommand(@"
                UPDATE PurchaseEntry SET 
                    EntryDate=@EntryDate, PartyId=@PartyId, BrokerId=@BrokerId, RTSNo=@RTSNo, VehicleNo=@VehicleNo, GodownId=@GodownId,
                    TotalBags=@TotalBags, JootBags=@JootBags, PlasticBags=@PlasticBags, BardanaKg=@BardanaKg, DharmkataDeduction=@DharmkataDeduction,
                    GrossAmount=@GrossAmount, NetAmount=@NetAmount, Moisture=@Moisture, MoistureAmount=@MoistureAmount, DiscountPercent=@DiscountPercent, DiscountAmount=@DiscountAmount, HamaliRate=@HamaliRate, HamaliAmount=@HamaliAmount,
                    Brokerage=@Brokerage, BrokerageAmount=@BrokerageAmount, DharmkataAmount=@DharmkataAmount, AdvancePayment=@AdvancePayment, 
                    FinalAmount=@FinalAmount, Note=@Note, GrossWeight=@GrossWeight, NetWeight=@NetWeight, PartyType=@PartyType, 
                    BardanaStatus=@BardanaStatus, BuyJootQty=@BuyJootQty, BuyJootRate=@BuyJootRate, BuyPlasticQty=@BuyPlasticQty, 
                    BuyPlasticRate=@BuyPlasticRate, BuyBagsTotalAmt=@BuyBagsTotalAmt
                WHERE EntryId=@EntryId", con, tran);

                    cmd.Parameters.AddWithValue("@EntryId", entryId);
                    // Convert.ToDateTime and the Convert calls below throw on text that doesn't
                    // parse, which rolls back the stock changes already made. Empty boxes are
                    // stored as 0 instead.
                    cmd.Parameters.AddWithValue("@EntryDate", Convert.ToDateTime(txtDate.Text));
                    cmd.Parameters.AddWithValue("@PartyId", Convert.ToInt32(ddlParty.SelectedValue));
                    // The "0" placeholder broker is stored as NULL. Party and godown are stored as
                    // their selected values, placeholder 0 included.
                    cmd.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? DBNull.Value : (object)Convert.ToInt32(ddlBroker.SelectedValue));
                    cmd.Parameters.AddWithValue("@RTSNo", txtRTS.Text.Trim());
                    cmd.Parameters.AddWithValue("@VehicleNo", txtVehicle.Text.Trim());
                    cmd.Parameters.AddWithValue("@GodownId", Convert.ToInt32(ddlGodown.SelectedValue));
                    cmd.Parameters.AddWithValue("@TotalBags", string.IsNullOrEmpty(txtTotalBags.Text) ? 0 : Convert.ToInt32(txtTotalBags.Text));
                    cmd.Parameters.AddWithValue("@JootBags", string.IsNullOrEmpty(txtJootBags.Text) ? 0 : Convert.ToInt32(txtJootBags.Text));
                    cmd.Parameters.AddWithValue("@PlasticBags", string.IsNullOrEmpty(txtPlasticBags.Text) ? 0 : Convert.ToInt32(txtPlasticBags.Text));
                    cmd.Parameters.AddWithValue("@BardanaKg", string.IsNullOrEmpty(txtBardanaDed.Text) ? 0 : Convert.ToDecimal(txtBardanaDed.Text));
                    cmd.Parameters.AddWithValue("@DharmkataDeduction", string.IsNullOrEmpty(txtDharmkata.Text) ? 0 : Convert.ToDecimal(txtDharmkata.Text));
                    cmd.Parameters.AddWithValue("@GrossAmount", string.IsNullOrEmpty(txtGrossAmount.Text) ? 0 : Convert.ToDecimal(txtGrossAmount.Text));
                    cmd.Parameters.AddWithValue("@NetAmount", string.IsNullOrEmpty(txtNetAmount.Text) ? 0 : Convert.ToDecimal(txtNetAmount.Text));
                    cmd.Parameters.AddWithValue("@Moisture", string.IsNullOrEmpty(txtMoisture.Text) ? 0 : Convert.ToDecimal(txtMoisture.Text));
                    cmd.Parameters.AddWithValue("@MoistureAmount", string.IsNullOrEmpty(txtMoistureAmt.Text) ? 0 : Convert.ToDecimal(txtMoistureAmt.Text));
                    cmd.Parameters.AddWithValue("@HamaliRate", string.IsNullOrEmpty(txtHamaliRate.Text) ? 0 : Convert.ToDecimal(txtHamaliRate.Text));
                    cmd.Parameters.AddWithValue("@HamaliAmount", string.IsNullOrEmpty(txtHamali.Text) ? 0 : Convert.ToDecimal(txtHamali.Text));
                    cmd.Parameters.AddWithValue("@Brokerage", string.IsNullOrEmpty(txtBrokerage.Text) ? 0 : Convert.ToDecimal(txtBrokerage.Text));
                    cmd.Parameters.AddWithValue("@BrokerageAmount", string.IsNullOrEmpty(txtBrokerageAmt.Text) ? 0 : Convert.ToDecimal(txtBrokerageAmt.Text));
                    cmd.Parameters.AddWithValue("@DharmkataAmount", string.IsNullOrEmpty(txtDharmkataAmt.Text) ? 0 : Convert.ToDecimal(txtDharmkataAmt.Text));
                    cmd.Parameters.AddWithValue("@AdvancePayment", string.IsNullOrEmpty(txtAdvance.Text) ? 0 : Convert.ToDecimal(txtAdvance.Text));
                    cmd.Parameters.AddWithValue("@FinalAmount", string.IsNullOrEmpty(txtFinalAmount.Text) ? 0 : Convert.ToDecimal(txtFinalAmount.Text));
                    cmd.Parameters.AddWithValue("@DiscountPercent", string.IsNullOrEmpty(txtDiscountPer.Text) ? 0 : Convert.ToDecimal(txtDiscountPer.Text));
                    cmd.Parameters.AddWithValue("@DiscountAmount", string.IsNullOrEmpty(txtDiscountAmt.Text) ? 0 : Convert.ToDecimal(txtDiscountAmt.Text));
                    cmd.Parameters.AddWithValue("@Note", txtNote.Text.Trim());

                    // 🔥 Save actual distinct arithmetic desimal format rules cleanly
                    cmd.Parameters.AddWithValue("@GrossWeight", ParseDesiWeightToDecimal(txtTruckGrossWeight.Text));
                    // txtFinalWeight holds the plain decimal written by CalculateValues, which the
                    // parser reads as a number without a separator.
                    cmd.Parameters.AddWithValue("@NetWeight", ParseDesiWeightToDecimal(txtFinalWeight.Text));

                    cmd.Parameters.AddWithValue("@PartyType", ddlPartyType.SelectedValue.Trim());
                    cmd.Parameters.AddWithValue("@BardanaStatus", ddlBardanaStatus.SelectedValue.Trim());
                    cmd.Parameters.AddWithValue("@BuyJootQty", string.IsNullOrEmpty(txtBuyJootQty.Text) ? 0 : Convert.ToInt32(txtBuyJootQty.Text));
                    cmd.Parameters.AddWithValue("@BuyJootRate", string.IsNullOrEmpty(txtBuyJootRate.Text) ? 0 : Convert.ToDecimal(txtBuyJootRate.Text));
                    cmd.Parameters.AddWithValue("@BuyPlasticQty", string.IsNullOrEmpty(txtBuyPlasticQty.Text) ? 0 : Convert.ToInt32(txtBuyPlasticQty.Text));
                    cmd.Parameters.AddWithValue("@BuyPlasticRate", string.IsNullOrEmpty(txtBuyPlasticRate.Text) ? 0 : Convert.ToDecimal(txtBuyPlasticRate.Text));
                    cmd.Parameters.AddWithValue("@BuyBagsTotalAmt", string.IsNullOrEmpty(txtBuyBagsTotalAmt.Text) ? 0 : Convert.ToDecimal(txtBuyBagsTotalAmt.Text));
                    cmd.ExecuteNonQuery();

                    // Stock additions go to the godown now selected, so changing the godown moves
                    // the quantities: they left the old godown above and enter this one below.
                    // When the placeholder 0 is selected, the details are saved but no stock is
                    // added.
                    int newGodownId = Convert.ToInt32(ddlGodown.SelectedValue);
                    foreach (DataRow r in dt.Rows)
                    {
                        SqlCommand cmdDet = new SqlCommand(@"
                    INSERT INTO PurchaseDetails (EntryId, ProductId, VarietyId, Product, Variety, NoOfBags, Weight, Rate, TotalAmount, BrokerId)
                    VALUES (@EntryId, @ProductId, @VarietyId, @Product, @Variety, @NoOfBags, @Weight, @Rate, @TotalAmount, @BrokerId)", con, tran);

                        // 🔥 CRITICAL MATH KEEP NORMALIZED FOR DB STORAGE (83=19 -> 83.19)
                        decimal gridWeightDecimal = ParseDesiWeightToDecimal(r["Weight"].ToString());

                        cmdDet.Parameters.AddWithValue("@EntryId", entryId);
                        cmdDet.Parameters.AddWithValue("@ProductId", Convert.ToInt32(r["ProductId"]));
                        // A variety of 0 is saved in PurchaseDetails as NULL, which LoadPurchase
                        // turns back into 0.
                        cmdDet.Parameters.AddWithValue("@VarietyId", Convert.ToInt32(r["VarietyId"]) == 0 ? DBNull.Value : (object)Convert.ToInt32(r["VarietyId"]));
                        cmdDet.Parameters.AddWithValue("@Product", r["Product"].ToString());
                        cmdDet.Parameters.AddWithValue("@Variety", r["Variety"].ToString());
                        cmdDet.Parameters.AddWithValue("@NoOfBags", Convert.ToInt32(r["NoOfBags"]));
                        cmdDet.Parameters.AddWithValue("@Weight", gridWeightDecimal);
                        cmdDet.Parameters.AddWithValue("@Rate", Convert.ToDecimal(r["Rate"]));
                        cmdDet.Parameters.AddWithValue("@TotalAmount", Convert.ToDecimal(r["TotalAmount"]));
                        cmdDet.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? DBNull.Value : (object)Convert.ToInt32(ddlBroker.SelectedValue));
                        cmdDet.ExecuteNonQuery();

                        if (newGodownId > 0)
                        {
                            // Checks for a StockMaster row with this product, variety and godown,
                            // then updates it if found or inserts one otherwise. NULL varieties
                            // compare as 0.
                            SqlCommand cmdCheckStk = new SqlCommand("SELECT COUNT(*) FROM StockMaster WHERE ProductId=@P AND ISNULL(VarietyId,0)=@V AND GodownId=@G", con, tran);
                            cmdCheckStk.Parameters.AddWithValue("@P", Convert.ToInt32(r["ProductId"]));
                            cmdCheckStk.Parameters.AddWithValue("@V", Convert.ToInt32(r["VarietyId"]));
                            cmdCheckStk.Parameters.AddWithValue("@G", newGodownId);
                            int exist = Convert.ToInt32(cmdCheckStk.ExecuteScalar());

                            if (exist > 0)
                            {
                                SqlCommand cmdAddStk = new SqlCommand(@"
                            UPDATE StockMaster 
                            SET TotalBags = ISNULL(TotalBags,0) + @B, 
                                TotalWeight = ISNULL(TotalWeight,0) + @W 
                            WHERE ProductId=@P AND ISNULL(VarietyId,0)=@V AND GodownId=@G", con, tran);
                                cmdAddStk.Parameters.AddWithValue("@B", Convert.ToInt32(r["NoOfBags"]));
                                cmdAddStk.Parameters.AddWithValue("@W", gridWeightDecimal); // 🔥 Clean match
                                cmdAddStk.Parameters.AddWithValue("@P", Convert.ToInt32(r["ProductId"]));
                                cmdAddStk.Parameters.AddWithValue("@V", Convert.ToInt32(r["VarietyId"]));
                                cmdAddStk.Parameters.AddWithValue("@G", newGodownId);
                                cmdAddStk.ExecuteNonQuery();
                            }
                            else
                            {
                                // The insert stores the variety id as given, so a 0 from the grid
                                // is saved as 0 rather than NULL. The ISNULL comparisons in the
                                // other queries treat both the same.
                                SqlCommand cmdInsStk = new SqlCommand(@"
                            INSERT INTO StockMaster (ProductId, VarietyId, GodownId, TotalBags, TotalWeight) 
                            VALUES (@P, @V, @G, @B, @W)", con, tran);
                                cmdInsStk.Parameters.AddWithValue("@P", Convert.ToInt32(r["ProductId"]));
                                cmdInsStk.Parameters.AddWithValue("@V", Convert.ToInt32(r["VarietyId"]));
                                cmdInsStk.Parameters.AddWithValue("@G", newGodownId);
                                cmdInsStk.Parameters.AddWithValue("@B", Convert.ToInt32(r["NoOfBags"]));
                                cmdInsStk.Parameters.AddWithValue("@W", gridWeightDecimal); // 🔥 Clean match
                                cmdInsStk.ExecuteNonQuery();
                            }
                        }
                    }

                    // Updates only BagStock rows tied to this purchase by RefType and RefId, using
                    // the received bag counts. If no such row exists, nothing is inserted.
                    SqlCommand cmdBag = new SqlCommand(@"
                UPDATE BagStock 
                SET GodownId=@GodownId, JootIn=@JootIn, PlasticIn=@PlasticIn, Remarks='Purchase Edit Sync' 
                WHERE RefType='Purchase' AND RefId=@RefId", con, tran);
                    cmdBag.Parameters.AddWithValue("@RefId", entryId);
                    cmdBag.Parameters.AddWithValue("@GodownId", newGodownId);
                    cmdBag.Parameters.AddWithValue("@JootIn", string.IsNullOrEmpty(txtJootBags.Text) ? 0 : Convert.ToInt32(txtJootBags.Text));
                    cmdBag.Parameters.AddWithValue("@PlasticIn", string.IsNullOrEmpty(txtPlasticBags.Text) ? 0 : Convert.ToInt32(txtPlasticBags.Text));
                    cmdBag.ExecuteNonQuery();

                    // Removes StockMaster rows whose bags and weight are both 0 or less, including
                    // rows emptied by the reversal above.
                    SqlCommand cmdStkCln = new SqlCommand("DELETE FROM StockMaster WHERE ISNULL(TotalBags,0)<=0 AND ISNULL(TotalWeight,0)<=0", con, tran);
                    cmdStkCln.ExecuteNonQuery();

                    tran.Commit();
                    // Passing false stops Redirect from ending the response with a thread abort,
                    // so no exception is raised inside this try block after the commit.
                    Response.Redirect("PurchEntryList.aspx", false);
                }
                catch (Exception ex)
                {
                    // Rolls back every command since BeginTransaction. The message carries the
                    // exception text, which ShowMsg encodes.
                    tran.Rollback();
                    ShowMsg("Update Failed: " + ex.Message);
                }
            }
        }
        // ==========================
        // PRODUCT GRID DROPDOWN
        // ==========================
        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clears the list and adds its placeholder first, so a product of 0 or a non-numeric
            // value leaves only "--Select Variety--". LoadVariety rebinds the list and adds the
            // placeholder itself.
            ddlVariety.Items.Clear();
            ddlVariety.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Variety--", "0"));
            if (int.TryParse(ddlProduct.SelectedValue, out int productId) && productId > 0)
            {
                LoadVariety(productId);
            }
            CalculateValues();
            // Moves focus to the variety list on the client after 100 ms. It uses ClientID because
            // the rendered element id can differ from the server id.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusVariety", "setTimeout(function(){document.getElementById('" + ddlVariety.ClientID + "').focus();},100);", true);
        }
        /// <summary>
        /// Only recalculates; CalculateValues reads the party type list, not the party choice
        /// itself.
        /// </summary>
        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e) { CalculateValues(); }

        /// <summary>
        /// Each lookup loader binds id and name columns, then inserts a placeholder with value "0"
        /// at index 0, which the rest of the page treats as no choice.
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
                ddlGodown.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Godown--", "0"));
            }
        }

        private void LoadParty()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // The display text appends the narration in square brackets when it is neither
                // blank nor NULL, as in "Name [note]". The list stays sorted by the bare name.
                SqlDataAdapter da = new SqlDataAdapter("SELECT PartyId, PartyName + CASE WHEN ISNULL(Narration,'') = '' THEN '' ELSE ' [' + Narration + ']' END AS PartyDisplay FROM PartyMaster ORDER BY PartyName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlParty.DataSource = dt;
                ddlParty.DataTextField = "PartyDisplay";
                ddlParty.DataValueField = "PartyId";
                ddlParty.DataBind();
                ddlParty.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Party--", "0"));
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
                ddlProduct.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Product--", "0"));
            }
        }

        /// <summary>
        /// Loads only the varieties of the given product, passing the id as a parameter rather than
        /// in the SQL text.
        /// </summary>
        private void LoadVariety(int productId)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT VarietyId, VarietyName FROM VarietyMaster WHERE ProductId = @ProductId ORDER BY VarietyName", con);
                da.SelectCommand.Parameters.AddWithValue("@ProductId", productId);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField = "VarietyName";
                ddlVariety.DataValueField = "VarietyId";
                ddlVariety.DataBind();
                ddlVariety.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Variety--", "0"));
            }
        }

        private void LoadBroker()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT BrokerId, BrokerName FROM BrokerMaster ORDER BY BrokerName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlBroker.DataSource = dt;
                ddlBroker.DataTextField = "BrokerName";
                ddlBroker.DataValueField = "BrokerId";
                ddlBroker.DataBind();
                ddlBroker.Items.Insert(0, new System.Web.UI.WebControls.ListItem("--Select Broker--", "0"));
            }
        }
        private void LoadEntryList() { }

        private void ShowMsg(string msg)
        {
            // JavaScriptStringEncode escapes quotes and line breaks, so messages such as exception
            // text can't end the alert's string literal early.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');", true);
        }
    }
}
