/*
 * Records a purchase from a party. On first load the page fills the dropdowns from master tables
 * and creates an empty staging DataTable in ViewState. Each add or delete postback changes that
 * table and rebinds the grid. On save, one PurchaseEntry header row, one PurchaseDetails row per
 * staged line and a StockMaster increment per line are written inside a single SQL transaction.
 * Staged weights are kept in kilograms and divided by 100 wherever amounts are computed or weights
 * are stored. After postbacks, client script functions are queued with RegisterStartupScript to
 * recalculate totals or move focus.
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
    public partial class PurchaseEntry : Page
    {
        /// <summary>
        /// Read from the "DBCS" connection string each time a page object is built; every loader
        /// and the save handler open their own connection with it.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Dropdowns and the staging table are built only on the first request; on postbacks
            // both come back from view state, so rebuilding them here would wipe the user's
            // selections and staged rows.
            if (!IsPostBack)
            {
                LoadParty();
                LoadProduct();
                LoadBroker();
                LoadGodown();

                // 🔥 Setup DataTable structure for multi-product rows
                InitializeProductTable();
            }

            // Runs on every request, so the date is filled again whenever the box arrives empty;
            // the yyyy-MM-dd text is later parsed by Convert.ToDateTime on save.
            if (string.IsNullOrEmpty(txtDate.Text))
            {
                txtDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Creates the empty staging table whose column order must match the positional values
        /// passed to dt.Rows.Add in lnkAddProduct_Click, then stores it in ViewState and binds the
        /// grid. It is also called after a successful save to clear the staged lines.
        /// </summary>
        private void InitializeProductTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("RowId", typeof(int));
            dt.Columns.Add("ProductId", typeof(int));
            dt.Columns.Add("Product", typeof(string));
            dt.Columns.Add("NoOfBags", typeof(int));
            dt.Columns.Add("Weight", typeof(decimal));
            dt.Columns.Add("Rate", typeof(decimal));
            dt.Columns.Add("TotalAmount", typeof(decimal));
            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();
        }

        // 🔥 Allocate Correct Weight from Top Inputs
        protected void lnkAddProduct_Click(object sender, EventArgs e)
        {
            // Rejects the line when no product is chosen (value "0"), when the bag count is not an
            // integer, or when the weight box is empty or exactly "0.00"; the rate is not checked
            // and falls back to 0 if it does not parse.
            if (ddlProduct.SelectedValue == "0" || !int.TryParse(txtGridBags.Text, out _) || string.IsNullOrEmpty(txtGridWeight.Text) || txtGridWeight.Text == "0.00")
            {
                ShowMsg("Please allocate bags validation details correctly first boss!");
                return;
            }

            // Assumes the table was put in ViewState by InitializeProductTable; the add, delete
            // and save handlers all share this one copy.
            DataTable dt = (DataTable)ViewState["ProductItems"];

            // RowIds stay a 1..n sequence because gvProducts_RowDeleting renumbers the rows after
            // each removal.
            int newRowId = dt.Rows.Count + 1;
            int productId = Convert.ToInt32(ddlProduct.SelectedValue);
            string productName = ddlProduct.SelectedItem.Text;
            int bags = Convert.ToInt32(txtGridBags.Text);

            decimal weightKg = decimal.TryParse(txtGridWeight.Text, out decimal w) ? w : 0;
            decimal rate = decimal.TryParse(txtGridRate.Text, out decimal r) ? r : 0;

            // Calculate amount (Quintals x Rate)
            decimal quintals = weightKg / 100;
            // Weight is entered in kilograms and the rate is per quintal; for example 2500 kg at
            // rate 2000 gives 25 quintals and an amount of 50000.
            decimal amount = quintals * rate;

            dt.Rows.Add(newRowId, productId, productName, bags, weightKg, rate, amount);
            // Writing the table back keeps the new row in view state for the next postback.
            ViewState["ProductItems"] = dt;

            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            // Reset staging entry fields
            ddlProduct.SelectedIndex = 0;
            txtGridBags.Text = "";
            txtGridWeight.Text = "";
            txtGridRate.Text = "";

            // Runs the page's client-side recalculation functions after the postback so the totals
            // reflect the new line.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "recalcCall", "calculateKantaDeduction(); calculateGlobalCharges();", true);
        }

        protected void gvProducts_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            DataTable dt = (DataTable)ViewState["ProductItems"];
            // The grid is bound straight to this table, so the grid row index picks the same
            // DataRow.
            dt.Rows[e.RowIndex].Delete();
            // AcceptChanges physically removes the deleted row; without it the row would stay in
            // Rows in the Deleted state and writing RowId to it in the loop below would throw.
            dt.AcceptChanges();

            // Re-sequence RowIds
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Renumbers the remaining rows; for example, deleting row 2 of 3 turns the old row
                // 3 into row 2.
                dt.Rows[i]["RowId"] = i + 1;
            }

            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            ScriptManager.RegisterStartupScript(this, this.GetType(), "recalcCallDel", "calculateKantaDeduction(); calculateGlobalCharges();", true);
        }

        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The ClientID is used because the rendered element id differs from the server id; the
            // 100 ms delay lets the focus call run after the page has finished rendering, and
            // triggerAutoWeightAllocation is then called.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusGridBags", "setTimeout(function(){document.getElementById('" + txtGridBags.ClientID + "').focus();},100); triggerAutoWeightAllocation();", true);
        }

        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Moves the cursor to the party type dropdown and reruns calculateKantaDeduction after
            // the party changes.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusPartyType", "setTimeout(function(){document.getElementById('" + ddlPartyType.ClientID + "').focus();},100); calculateKantaDeduction();", true);
        }

        protected void btnSaveEntry_Click(object sender, EventArgs e)
        {
            DataTable dt = (DataTable)ViewState["ProductItems"];

            // Saving with no staged lines, or with the table missing from view state, ends
            // silently without a message.
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            // The bag count typed into the weighbridge section must equal the sum of the grid's
            // bags; for example lines of 40 and 60 bags pass only when the total is 100. A total
            // that does not parse counts as 0.
            int totalBagsEntered = int.TryParse(txtTotalBags.Text, out int tot) ? tot : 0;
            int gridBagsSum = 0;
            foreach (DataRow r in dt.Rows)
            {
                gridBagsSum += Convert.ToInt32(r["NoOfBags"]);
            }

            if (totalBagsEntered != gridBagsSum)
            {
                ShowMsg("Error: Total loaded bags (" + gridBagsSum + ") does not match Kanta entry bags (" + totalBagsEntered + ") boss!");
                return;
            }

            // Party is checked after the bag match, so a bag mismatch is the message the user sees
            // first.
            if (ddlParty.SelectedValue == "0")
            {
                ShowMsg("Please select Party boss!");
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // The header insert, every details insert and every stock update share this
                // connection and transaction, so a failure at any step leaves none of them in the
                // database.
                SqlTransaction transaction = con.BeginTransaction();

                try
                {
                    // 1. Insert Header Block into PurchaseEntry
                    SqlCommand cmdHeader = new SqlCommand(@"
                        INSERT INTO PurchaseEntry 
                        (
                            EntryDate, PartyId, BrokerId, RTSNo, VehicleNo, GodownId, TotalBags, JootBags, PlasticBags, BardanaKg, DharmkataDeduction, 
                            GrossAmount, NetAmount, HamaliRate, HamaliAmount, Brokerage, BrokerageAmount, DharmkataAmount, AdvancePayment,
                            FinalAmount, Note, GrossWeight, NetWeight, PartyType, BardanaStatus, BuyJootQty, BuyJootRate, BuyPlasticQty, BuyPlasticRate, BuyBagsTotalAmt, 
                            DiscountPercent, DiscountAmount, Moisture, MoistureAmount, IsHidden
                        )
                        OUTPUT INSERTED.EntryId
                        VALUES 
                        (
                            @EntryDate, @PartyId, @BrokerId, @RTSNo, @VehicleNo, @GodownId, @TotalBags, @JootBags, @PlasticBags, @BardanaKg, @DharmkataDeduction, 
                            @GrossAmount, @NetAmount, @HamaliRate, @HamaliAmount, @Brokerage, @BrokerageAmount, @DharmkataAmount, @AdvancePayment,
                            @FinalAmount, @Note, @GrossWeight, @NetWeight, @PartyType, @BardanaStatus, @BuyJootQty, @BuyJootRate, @BuyPlasticQty, @BuyPlasticRate, @BuyBagsTotalAmt, 
                            @DiscountPercent, @DiscountAmount, @Moisture, @MoistureAmount, @IsHidden
                        )", con, transaction);

                    // Truck gross and final weights are entered in kilograms and stored in
                    // quintals (divided by 100); text that does not parse becomes 0.
                    decimal totalKgs = decimal.TryParse(txtTruckGrossWeight.Text, out decimal w) ? w : 0;
                    decimal finalNetKgs = decimal.TryParse(txtFinalWeight.Text, out decimal n) ? n : 0;

                    // Convert.ToDateTime and Convert.ToInt32 throw on text that does not parse,
                    // and the catch below then rolls back and shows the exception message.
                    cmdHeader.Parameters.AddWithValue("@EntryDate", Convert.ToDateTime(txtDate.Text));
                    cmdHeader.Parameters.AddWithValue("@PartyId", Convert.ToInt32(ddlParty.SelectedValue));
                    // The "0" placeholder item is stored as NULL instead of a broker id.
                    cmdHeader.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlBroker.SelectedValue));
                    cmdHeader.Parameters.AddWithValue("@RTSNo", txtRTS.Text.Trim());
                    cmdHeader.Parameters.AddWithValue("@VehicleNo", txtVehicle.Text.Trim());
                    // With no godown chosen the header stores GodownId 0, and the stock loop below
                    // is skipped.
                    cmdHeader.Parameters.AddWithValue("@GodownId", Convert.ToInt32(ddlGodown.SelectedValue));
                    cmdHeader.Parameters.AddWithValue("@TotalBags", totalBagsEntered);
                    cmdHeader.Parameters.AddWithValue("@JootBags", Convert.ToInt32(txtJootBags.Text));
                    cmdHeader.Parameters.AddWithValue("@PlasticBags", Convert.ToInt32(txtPlasticBags.Text));
                    cmdHeader.Parameters.AddWithValue("@BardanaKg", decimal.TryParse(txtBardanaDed.Text, out decimal b) ? b : 0);
                    cmdHeader.Parameters.AddWithValue("@DharmkataDeduction", decimal.TryParse(txtDharmkata.Text, out decimal d) ? d : 0);
                    cmdHeader.Parameters.AddWithValue("@GrossAmount", decimal.TryParse(txtGrossAmount.Text, out decimal g) ? g : 0);
                    cmdHeader.Parameters.AddWithValue("@NetAmount", decimal.TryParse(txtNetAmount.Text, out decimal net) ? net : 0);
                    cmdHeader.Parameters.AddWithValue("@HamaliRate", decimal.TryParse(txtHamaliRate.Text, out decimal hm) ? hm : 0);
                    cmdHeader.Parameters.AddWithValue("@HamaliAmount", decimal.TryParse(txtHamali.Text, out decimal ha) ? ha : 0);
                    cmdHeader.Parameters.AddWithValue("@Brokerage", decimal.TryParse(txtBrokerage.Text, out decimal br) ? br : 0);
                    cmdHeader.Parameters.AddWithValue("@BrokerageAmount", decimal.TryParse(txtBrokerageAmt.Text, out decimal bra) ? bra : 0);
                    cmdHeader.Parameters.AddWithValue("@DharmkataAmount", decimal.TryParse(txtDharmkataAmt.Text, out decimal da) ? da : 0);
                    cmdHeader.Parameters.AddWithValue("@AdvancePayment", decimal.TryParse(txtAdvance.Text, out decimal ad) ? ad : 0);
                    cmdHeader.Parameters.AddWithValue("@FinalAmount", decimal.TryParse(txtFinalAmount.Text, out decimal f) ? f : 0);
                    cmdHeader.Parameters.AddWithValue("@Note", txtNote.Text.Trim());
                    // Only these two header weights are converted to quintals; BardanaKg and
                    // DharmkataDeduction are stored as entered.
                    cmdHeader.Parameters.AddWithValue("@GrossWeight", totalKgs / 100);
                    cmdHeader.Parameters.AddWithValue("@NetWeight", finalNetKgs / 100);

                    // Extra UI inputs binding
                    cmdHeader.Parameters.AddWithValue("@PartyType", ddlPartyType.SelectedValue.Trim());
                    cmdHeader.Parameters.AddWithValue("@BardanaStatus", ddlBardanaStatus.SelectedValue.Trim());
                    cmdHeader.Parameters.AddWithValue("@BuyJootQty", decimal.TryParse(txtBuyJootQty.Text, out decimal bjq) ? bjq : 0);
                    cmdHeader.Parameters.AddWithValue("@BuyJootRate", decimal.TryParse(txtBuyJootRate.Text, out decimal bjr) ? bjr : 0);
                    cmdHeader.Parameters.AddWithValue("@BuyPlasticQty", decimal.TryParse(txtBuyPlasticQty.Text, out decimal bpq) ? bpq : 0);
                    cmdHeader.Parameters.AddWithValue("@BuyPlasticRate", decimal.TryParse(txtBuyPlasticRate.Text, out decimal bpr) ? bpr : 0);
                    cmdHeader.Parameters.AddWithValue("@BuyBagsTotalAmt", decimal.TryParse(txtBuyBagsTotalAmt.Text, out decimal bba) ? bba : 0);
                    cmdHeader.Parameters.AddWithValue("@DiscountPercent", decimal.TryParse(txtDiscountPer.Text, out decimal dp) ? dp : 0);
                    cmdHeader.Parameters.AddWithValue("@DiscountAmount", decimal.TryParse(txtDiscountAmt.Text, out decimal dam) ? dam : 0);
                    cmdHeader.Parameters.AddWithValue("@Moisture", decimal.TryParse(txtMoisture.Text, out decimal mm) ? mm : 0);
                    cmdHeader.Parameters.AddWithValue("@MoistureAmount", decimal.TryParse(txtMoistureAmt.Text, out decimal mma) ? mma : 0);
                    cmdHeader.Parameters.AddWithValue("@IsHidden", false);

                    // ExecuteScalar returns the EntryId produced by OUTPUT INSERTED, and that id
                    // links each details row to the header.
                    int newEntryId = Convert.ToInt32(cmdHeader.ExecuteScalar());
                    int selectedGodownId = Convert.ToInt32(ddlGodown.SelectedValue);

                    // 2. Insert Line Item rows and update item-wise StockMaster ledger with custom weight
                    foreach (DataRow r in dt.Rows)
                    {
                        // Details snapshot table
                        SqlCommand cmdDetails = new SqlCommand(@"
                            INSERT INTO PurchaseDetails (EntryId, ProductId, VarietyId, Product, Variety, NoOfBags, Weight, Rate, TotalAmount, BrokerId)
                            VALUES (@EntryId, @ProductId, @VarietyId, @Product, @Variety, @NoOfBags, @Weight, @Rate, @TotalAmount, @BrokerId)", con, transaction);

                        // Staged weight in kilograms; both the details row and the stock increment
                        // store it divided by 100.
                        decimal weightKg = Convert.ToDecimal(r["Weight"]);

                        cmdDetails.Parameters.AddWithValue("@EntryId", newEntryId);
                        cmdDetails.Parameters.AddWithValue("@ProductId", Convert.ToInt32(r["ProductId"]));
                        // No variety is chosen on this page, so VarietyId is NULL and Variety is
                        // an empty string.
                        cmdDetails.Parameters.AddWithValue("@VarietyId", DBNull.Value);
                        cmdDetails.Parameters.AddWithValue("@Product", r["Product"].ToString());
                        cmdDetails.Parameters.AddWithValue("@Variety", "");
                        cmdDetails.Parameters.AddWithValue("@NoOfBags", Convert.ToInt32(r["NoOfBags"]));
                        cmdDetails.Parameters.AddWithValue("@Weight", weightKg / 100);
                        cmdDetails.Parameters.AddWithValue("@Rate", Convert.ToDecimal(r["Rate"]));
                        cmdDetails.Parameters.AddWithValue("@TotalAmount", Convert.ToDecimal(r["TotalAmount"]));
                        // Each details row repeats the header's broker, with NULL when none is
                        // selected.
                        cmdDetails.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlBroker.SelectedValue));
                        cmdDetails.ExecuteNonQuery();

                        // Inventory sync update using the entered grid weight
                        if (selectedGodownId > 0)
                        {
                            // Adds the line to the running stock for its product in the chosen
                            // godown, or creates that stock row when none exists; ISNULL treats
                            // empty totals as zero. For example, an existing 100 bags plus a
                            // 40-bag line gives 140.
                            SqlCommand cmdStock = new SqlCommand(@"
                                IF EXISTS (SELECT 1 FROM StockMaster WHERE ProductId=@ProductId AND GodownId=@GodownId)
                                BEGIN
                                    UPDATE StockMaster 
                                    SET TotalBags = ISNULL(TotalBags,0) + @TotalBags, 
                                        TotalWeight = ISNULL(TotalWeight,0) + @NetWeight
                                    WHERE ProductId=@ProductId AND GodownId=@GodownId
                                END
                                ELSE
                                BEGIN
                                    INSERT INTO StockMaster (ProductId, VarietyId, GodownId, TotalBags, TotalWeight, MinStockLimit)
                                    VALUES (@ProductId, NULL, @GodownId, @TotalBags, @NetWeight, 0)
                                END", con, transaction);

                            // Bags and quintals are added as increments, so saving the same staged
                            // lines twice would count them twice in stock.
                            cmdStock.Parameters.AddWithValue("@TotalBags", Convert.ToInt32(r["NoOfBags"]));
                            cmdStock.Parameters.AddWithValue("@NetWeight", weightKg / 100);
                            cmdStock.Parameters.AddWithValue("@ProductId", Convert.ToInt32(r["ProductId"]));
                            cmdStock.Parameters.AddWithValue("@GodownId", selectedGodownId);
                            cmdStock.ExecuteNonQuery();
                        }
                    }

                    // After the commit the staging table is reset and a new browser tab is opened
                    // on the print slip for the new EntryId.
                    transaction.Commit();

                    // Reset grid staging tracking array
                    InitializeProductTable();

                    // Opens slip in browser tab window automatically on success!
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "print", "window.open('PrintSlip.aspx?id=" + newEntryId + "','_blank');", true);
                }
                catch (Exception ex)
                {
                    // Undoes the header, all details rows and all stock changes made so far; the
                    // staged lines stay in view state so the user can try again.
                    transaction.Rollback();
                    ShowMsg("Transaction Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Each loader binds id and name columns, then inserts a "0" placeholder at index 0; the
        /// insert must come after DataBind, which replaces the list items, and "0" is the value the
        /// handlers treat as nothing selected.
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
                ddlGodown.Items.Insert(0, new ListItem("--Select Godown--", "0"));
            }
        }

        private void LoadParty()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Shows the party name with its narration in brackets when the narration is not
                // empty; a party with name A and narration B displays as "A [B]", and one with no
                // narration shows just "A".
                SqlDataAdapter da = new SqlDataAdapter("SELECT PartyId, PartyName + CASE WHEN ISNULL(Narration,'') = '' THEN '' ELSE ' [' + Narration + ']' END AS PartyDisplay FROM PartyMaster ORDER BY PartyName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlParty.DataSource = dt;
                ddlParty.DataTextField = "PartyDisplay";
                ddlParty.DataValueField = "PartyId";
                ddlParty.DataBind();
                ddlParty.Items.Insert(0, new ListItem("--Select Party--", "0"));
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
                ddlProduct.Items.Insert(0, new ListItem("--Select Product--", "0"));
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
                ddlBroker.Items.Insert(0, new ListItem("--Select Broker--", "0"));
            }
        }

        private void ShowMsg(string msg)
        {
            // JavaScriptStringEncode escapes quotes and line breaks in the message so it stays a
            // valid script string literal; because the key is always "msg", only one alert is
            // registered per request.
            ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "msg",
                "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');",
                true);
        }
    }
}
