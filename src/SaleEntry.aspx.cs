/*
 * Records a truck sale on an ASP.NET Web Forms page. On the first request it fills the party,
 * product, broker and godown dropdowns and starts an empty product grid. Product lines live in a
 * DataTable kept in ViewState, so adds and deletes on later postbacks change that same table.
 * Startup scripts re-run client-side calculation functions after each change, and the server later
 * reads the amounts those functions leave in the text boxes. On save it checks the bag counts,
 * then writes one SaleEntry row, one SaleDetails row per product and the stock reductions in a
 * single SQL transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace RiceMillManagement
{
    /// <summary>
    /// Code-behind for the sale entry form; the protected controls are wired to the markup by their
    /// IDs.
    /// </summary>
    public class SaleEntry : System.Web.UI.Page
    {
        // Text Boxes
        protected TextBox txtDate;
        /// <summary>
        /// Truck-level inputs. Weights typed here are in kilograms and are divided by 100 into
        /// quintals only when saved.
        /// </summary>
        protected TextBox txtRTS, txtVehicle, txtTotalBags, txtTruckGrossWeight, txtGrossQuintal;
        protected TextBox txtAvgWeightPerBag, txtJootBags, txtPlasticBags;
        protected TextBox txtBuyJootQty, txtBuyJootRate, txtBuyPlasticQty, txtBuyPlasticRate;
        protected TextBox txtBardanaDed, txtDharmkata, txtFinalWeight, txtBuyBagsTotalAmt;
        protected Label lblTotalDeductionKg;

        // Product Grid DropDown & TextBoxes
        protected DropDownList ddlProduct;
        /// <summary>
        /// Inputs for one product line; lnkAddProduct_Click reads them, appends a row and then
        /// clears them.
        /// </summary>
        protected TextBox txtGridBags, txtGridWeight, txtGridRate;
        protected Button btnAddProduct;
        protected GridView gvProducts;
        protected TextBox txtGridSummaryBags, txtGrossWeightKg, txtGrossAmount;

        /// <summary>
        /// Charge and total boxes whose values the client-side scripts compute; btnSaveEntry_Click
        /// parses them back, using 0 for blank or non-numeric text.
        /// </summary>
        protected TextBox txtMoisture, txtMoistureAmt;
        protected TextBox txtDharmkataAmt, txtHamaliRate, txtHamali, txtBrokerage, txtBrokerageAmt;
        protected TextBox txtDiscountPer, txtDiscountAmt;
        protected TextBox txtNetAmount, txtAdvance, txtFinalAmount;
        protected DropDownList ddlGodown;
        protected TextBox txtNote;
        protected Button btnSaveEntry;

        // Core Data DropDowns
        protected DropDownList ddlParty;
        protected DropDownList ddlPartyType;
        protected DropDownList ddlBroker;
        protected DropDownList ddlBardanaStatus;

        /// <summary>
        /// Read when the page object is constructed. A DBCS entry must exist in the connection
        /// strings section, or the page fails before any handler runs. Each database method opens
        /// its own short-lived connection with this string.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request loads dropdowns and resets the grid; on postbacks ViewState
            // restores the items and the DataTable. Rebinding on every postback would lose the
            // user's selections and empty the grid.
            if (!IsPostBack)
            {
                LoadParty();
                LoadProduct();
                LoadBroker();
                LoadGodown();
                InitializeProductTable();
            }
            // Runs on every request, so a blank date is refilled with today's date in yyyy-MM-dd
            // form, which Convert.ToDateTime parses on save.
            if (string.IsNullOrEmpty(txtDate.Text))
            {
                txtDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Defines the line-item schema: Weight in kg, Rate per quintal, and TotalAmount computed
        /// from both. Storing it in ViewState is what lets the grid survive postbacks. Binding the
        /// empty table shows the grid with no rows.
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

        protected void lnkAddProduct_Click(object sender, EventArgs e)
        {
            // Rejects the placeholder product, non-integer bags, and a blank weight or the exact
            // text "0.00". Other zero spellings such as "0" pass this check. Rate is not checked,
            // so non-numeric rate text becomes 0 below.
            if (ddlProduct.SelectedValue == "0" || !int.TryParse(txtGridBags.Text, out _) || string.IsNullOrEmpty(txtGridWeight.Text.Trim()) || txtGridWeight.Text.Trim() == "0.00")
            {
                ShowMsg("Please allocate bags validation details correctly first boss!");
                return;
            }

            // Falls back to a new table only if the ViewState entry is missing.
            DataTable dt = (DataTable)ViewState["ProductItems"] ?? new DataTable();

            // RowIds stay numbered 1..n because deletion renumbers all remaining rows.
            int rowId = dt.Rows.Count + 1;
            int productId = Convert.ToInt32(ddlProduct.SelectedValue);
            string productNameStr = ddlProduct.SelectedItem.Text;
            int noBags = Convert.ToInt32(txtGridBags.Text);

            decimal weightKg = decimal.TryParse(txtGridWeight.Text.Trim(), out decimal wK) ? wK : 0;
            decimal rate = decimal.TryParse(txtGridRate.Text.Trim(), out decimal r) ? r : 0;

            // Rate is per quintal
            decimal weightQtl = weightKg / 100;
            // Example: 2,500 kg at a rate of 2,000 per quintal gives 25 × 2,000 = 50,000.
            decimal amount = weightQtl * rate;

            // Values must follow the column order set in InitializeProductTable.
            dt.Rows.Add(rowId, productId, productNameStr, noBags, weightKg, rate, amount);
            ViewState["ProductItems"] = dt;
            gvProducts.DataSource = dt;
            gvProducts.DataBind();

            // clear entries and shift cursor to dropdown
            ddlProduct.SelectedIndex = 0;
            txtGridBags.Text = "";
            txtGridWeight.Text = "";
            txtGridRate.Text = "";

            // Re-runs the client totals because the grid changed, then moves focus back to the
            // product dropdown after 150 ms for the next line.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "reCNormal", "calculateKantaDeduction(); calculateGlobalCharges(); setTimeout(function(){document.getElementById('" + ddlProduct.ClientID + "').focus();}, 150);", true);
        }

        protected void gvProducts_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // Treats the grid row index as the DataTable row index, which works because the grid
            // is bound straight to this table.
            DataTable dt = (DataTable)ViewState["ProductItems"];
            if (dt != null && dt.Rows.Count > e.RowIndex)
            {
                // Delete only marks the row; AcceptChanges removes it so indexes shift before
                // renumbering. Example: deleting row 2 of 3 makes the old row 3 RowId 2.
                dt.Rows[e.RowIndex].Delete();
                dt.AcceptChanges();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["RowId"] = i + 1;
                }
                ViewState["ProductItems"] = dt;
                gvProducts.DataSource = dt;
                gvProducts.DataBind();
            }
            // Registered even when nothing was deleted, so client totals are always recalculated.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "reCDel", "calculateKantaDeduction(); calculateGlobalCharges();", true);
        }

        // Forwards cursor to the bags text box and triggers weight allocation
        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Besides focusing the bags box, calls the client function triggerAutoWeightAllocation
            // for the newly chosen product.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusGridBags",
                "setTimeout(function(){document.getElementById('" + txtGridBags.ClientID + "').focus();},100); triggerAutoWeightAllocation();", true);
        }

        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The placeholder "0" or unparsable text gives 0, which skips the lookup and leaves
            // the party type as it was.
            int partyId = int.TryParse(ddlParty.SelectedValue, out int pTmp) ? pTmp : 0;
            if (partyId > 0)
            {
                using (SqlConnection con = new SqlConnection(cs))
                {
                    // ISNULL turns a null PartyType into "Trader". A missing party row makes
                    // ExecuteScalar return null, and the selection is not changed.
                    SqlCommand cmd = new SqlCommand("SELECT ISNULL(PartyType, 'Trader') FROM PartyMaster WHERE PartyId = @PartyId", con);
                    cmd.Parameters.AddWithValue("@PartyId", partyId);
                    con.Open();
                    object val = cmd.ExecuteScalar();

                    // select the party type stored in the database
                    if (val != null && val != DBNull.Value)
                    {
                        // Case-insensitive match; any value other than FARMER or SOCIETY maps to
                        // Trader. All three values must be items of ddlPartyType, because setting
                        // SelectedValue to an absent value throws.
                        string pt = val.ToString().Trim().ToUpper();
                        if (pt == "FARMER") ddlPartyType.SelectedValue = "Farmer";
                        else if (pt == "SOCIETY") ddlPartyType.SelectedValue = "Society";
                        else ddlPartyType.SelectedValue = "Trader";
                    }
                }
            }
            // instantly shift cursor to Party Type dropdown on selection
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusPartyType", "setTimeout(function(){document.getElementById('" + ddlPartyType.ClientID + "').focus();}, 150); calculateKantaDeduction();", true);
        }

        /// <summary>
        /// Validates the grid and the bag totals first, then saves the header, details and stock
        /// changes together or not at all.
        /// </summary>
        protected void btnSaveEntry_Click(object sender, EventArgs e)
        {
            DataTable dtItems = (DataTable)ViewState["ProductItems"];
            if (dtItems == null || dtItems.Rows.Count == 0)
            {
                ShowMsg("Product items grid cannot be empty boss!");
                return;
            }

            // Non-numeric kanta bags count as 0. Example: lines of 120 and 80 bags pass only if
            // txtTotalBags is 200; 199 is rejected with both totals in the message.
            int kantaBags = int.TryParse(txtTotalBags.Text, out int kBag) ? kBag : 0;
            int itemisedBags = 0;
            foreach (DataRow row in dtItems.Rows)
            {
                itemisedBags += Convert.ToInt32(row["NoOfBags"]);
            }

            if (kantaBags != itemisedBags)
            {
                ShowMsg("Error: Total loaded bags (" + itemisedBags + ") does not match Kanta entry bags (" + kantaBags + ") boss!");
                return;
            }

            // One connection and one transaction cover every command below, so a failure in any
            // detail or stock update also undoes the header insert.
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                try
                {
                    SqlCommand cmd = new SqlCommand(@"
                INSERT INTO SaleEntry 
                (
                    EntryDate, PartyId, BrokerId, RTSNo, VehicleNo, GodownId, TotalBags, JootBags, PlasticBags, 
                    BardanaKg, DharmkataDeduction, DharmkataKg, GrossAmount, NetAmount, HamaliRate, HamaliAmount, 
                    Brokerage, BrokerageAmount, DharmkataAmount, AdvancePayment, FinalAmount, Note, GrossWeight, NetWeight, 
                    PartyType, BardanaStatus, BuyJootQty, BuyJootRate, BuyPlasticQty, BuyPlasticRate, BuyBagsTotalAmt,
                    DiscountPercent, DiscountAmount, MoisturePercent, MoistureAmount, IsHidden
                )
                OUTPUT INSERTED.EntryId
                VALUES 
                (
                    @EntryDate, @PartyId, @BrokerId, @RTSNo, @VehicleNo, @GodownId, @TotalBags, @JootBags, @PlasticBags, 
                    @BardanaKg, @DharmkataDeduction, @DharmkataKg, @GrossAmount, @NetAmount, @HamaliRate, @HamaliAmount, 
                    @Brokerage, @BrokerageAmount, @DharmkataAmount, @AdvancePayment, @FinalAmount, @Note, @GrossWeight, @NetWeight, 
                    @PartyType, @BardanaStatus, @BuyJootQty, @BuyJootRate, @BuyPlasticQty, @BuyPlasticRate, @BuyBagsTotalAmt,
                    @DiscountPercent, @DiscountAmount, @MoisturePercent, @MoistureAmount, @IsHidden
                )", con, tran);

                    // Both truck weights are in kg here and are stored in quintals (÷100) below.
                    decimal truckGrossKg = decimal.TryParse(txtTruckGrossWeight.Text, out decimal tg) ? tg : 0;
                    decimal truckNetKg = decimal.TryParse(txtFinalWeight.Text, out decimal tn) ? tn : 0;

                    decimal grossAmt = decimal.TryParse(txtGrossAmount.Text, out decimal gA) ? gA : 0;
                    decimal netAmt = decimal.TryParse(txtNetAmount.Text, out decimal nA) ? nA : 0;
                    decimal hamaliRate = decimal.TryParse(txtHamaliRate.Text, out decimal hR) ? hR : 0;
                    decimal hamaliAmt = decimal.TryParse(txtHamali.Text, out decimal hA) ? hA : 0;
                    decimal brokerage = decimal.TryParse(txtBrokerage.Text, out decimal br) ? br : 0;
                    decimal brokerageAmt = decimal.TryParse(txtBrokerageAmt.Text, out decimal brA) ? brA : 0;
                    decimal buyBagsCharges = decimal.TryParse(txtBuyBagsTotalAmt.Text, out decimal bbT) ? bbT : 0;

                    string baStatus = ddlBardanaStatus.SelectedValue.Trim();
                    decimal bardanaDedKg = 0;
                    // A bardana deduction is stored only when the status is not SALE, in any
                    // letter case; with SALE it is saved as 0 whatever the box holds.
                    if (baStatus.ToUpper() != "SALE") { bardanaDedKg = decimal.TryParse(txtBardanaDed.Text, out decimal bD) ? bD : 0; }

                    decimal dKataKg = decimal.TryParse(txtDharmkata.Text, out decimal dK) ? dK : 0;
                    decimal dKataAmt = decimal.TryParse(txtDharmkataAmt.Text, out decimal dA) ? dA : 0;

                    decimal discPer = decimal.TryParse(txtDiscountPer.Text, out decimal dP) ? dP : 0;
                    decimal discAmt = decimal.TryParse(txtDiscountAmt.Text, out decimal dM) ? dM : 0;
                    decimal advancePay = decimal.TryParse(txtAdvance.Text, out decimal adv) ? adv : 0;
                    decimal moistPer = decimal.TryParse(txtMoisture.Text, out decimal mP) ? mP : 0;
                    decimal moistAmt = decimal.TryParse(txtMoistureAmt.Text, out decimal mA) ? mA : 0;

                    // Recomputed on the server from the parsed boxes instead of taking a final
                    // amount from the page. Example: 50,000 − 500 hamali − 100 dharmkata − 0
                    // moisture − 1,000 discount − 10,000 advance − 250 brokerage + 300 bags =
                    // 38,450. txtNetAmount is saved separately and is not part of this formula.
                    decimal finalLiability = grossAmt - hamaliAmt - dKataAmt - moistAmt - discAmt - advancePay - brokerageAmt + buyBagsCharges;
                    // Negative results are stored as 0.
                    if (finalLiability < 0) finalLiability = 0;

                    // Unparsable date text throws here inside the try, so the transaction rolls
                    // back and the error text is shown.
                    cmd.Parameters.AddWithValue("@EntryDate", Convert.ToDateTime(txtDate.Text));
                    // The party is not checked for the placeholder, so "0" is passed through as
                    // party id 0.
                    cmd.Parameters.AddWithValue("@PartyId", Convert.ToInt32(ddlParty.SelectedValue));
                    // A "0" broker or godown selection is stored as NULL rather than 0.
                    cmd.Parameters.AddWithValue("@BrokerId", ddlBroker.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlBroker.SelectedValue));
                    cmd.Parameters.AddWithValue("@RTSNo", txtRTS.Text.Trim());
                    cmd.Parameters.AddWithValue("@VehicleNo", txtVehicle.Text.Trim());
                    cmd.Parameters.AddWithValue("@GodownId", ddlGodown.SelectedValue == "0" ? (object)DBNull.Value : Convert.ToInt32(ddlGodown.SelectedValue));
                    cmd.Parameters.AddWithValue("@TotalBags", kantaBags);
                    cmd.Parameters.AddWithValue("@JootBags", int.TryParse(txtJootBags.Text, out int jB) ? jB : 0);
                    cmd.Parameters.AddWithValue("@PlasticBags", int.TryParse(txtPlasticBags.Text, out int pB) ? pB : 0);
                    cmd.Parameters.AddWithValue("@BardanaKg", bardanaDedKg);
                    // The same kilogram value goes into both DharmkataDeduction and DharmkataKg.
                    cmd.Parameters.AddWithValue("@DharmkataDeduction", dKataKg);
                    cmd.Parameters.AddWithValue("@DharmkataKg", dKataKg);
                    cmd.Parameters.AddWithValue("@GrossAmount", grossAmt);
                    cmd.Parameters.AddWithValue("@NetAmount", netAmt);
                    cmd.Parameters.AddWithValue("@HamaliRate", hamaliRate);
                    cmd.Parameters.AddWithValue("@HamaliAmount", hamaliAmt);
                    cmd.Parameters.AddWithValue("@Brokerage", brokerage);
                    cmd.Parameters.AddWithValue("@BrokerageAmount", brokerageAmt);
                    cmd.Parameters.AddWithValue("@DharmkataAmount", dKataAmt);
                    cmd.Parameters.AddWithValue("@AdvancePayment", advancePay);
                    cmd.Parameters.AddWithValue("@FinalAmount", Math.Round(finalLiability, 2));
                    cmd.Parameters.AddWithValue("@Note", txtNote.Text.Trim());
                    // Example: 12,500 kg is stored as 125 quintals.
                    cmd.Parameters.AddWithValue("@GrossWeight", truckGrossKg / 100);
                    cmd.Parameters.AddWithValue("@NetWeight", truckNetKg / 100);
                    cmd.Parameters.AddWithValue("@PartyType", ddlPartyType.SelectedValue.Trim());
                    cmd.Parameters.AddWithValue("@BardanaStatus", baStatus);
                    cmd.Parameters.AddWithValue("@BuyJootQty", int.TryParse(txtBuyJootQty.Text, out int bjq) ? bjq : 0);
                    cmd.Parameters.AddWithValue("@BuyJootRate", decimal.TryParse(txtBuyJootRate.Text, out decimal bjr) ? bjr : 0);
                    cmd.Parameters.AddWithValue("@BuyPlasticQty", int.TryParse(txtBuyPlasticQty.Text, out int bpq) ? bpq : 0);
                    cmd.Parameters.AddWithValue("@BuyPlasticRate", decimal.TryParse(txtBuyPlasticRate.Text, out decimal bpr) ? bpr : 0);
                    cmd.Parameters.AddWithValue("@BuyBagsTotalAmt", buyBagsCharges);
                    cmd.Parameters.AddWithValue("@DiscountPercent", discPer);
                    cmd.Parameters.AddWithValue("@DiscountAmount", discAmt);
                    cmd.Parameters.AddWithValue("@MoisturePercent", moistPer);
                    cmd.Parameters.AddWithValue("@MoistureAmount", moistAmt);
                    cmd.Parameters.AddWithValue("@IsHidden", false);

                    // OUTPUT INSERTED.EntryId returns the new identity as the scalar result; it
                    // becomes the foreign key for every detail row and the id in the print link.
                    int saleId = Convert.ToInt32(cmd.ExecuteScalar());

                    foreach (DataRow dr in dtItems.Rows)
                    {
                        SqlCommand dCmd = new SqlCommand(@"
                    INSERT INTO SaleDetails (EntryId, ProductId, VarietyId, NoOfBags, Weight, Rate, TotalAmount)
                    VALUES (@EntryId, @ProductId, @VarietyId, @NoOfBags, @Weight, @Rate, @TotalAmount)", con, tran);

                        decimal weightKg = Convert.ToDecimal(dr["Weight"]);
                        dCmd.Parameters.AddWithValue("@EntryId", saleId);
                        dCmd.Parameters.AddWithValue("@ProductId", Convert.ToInt32(dr["ProductId"]));
                        // No variety is captured on this page, so VarietyId is always NULL.
                        dCmd.Parameters.AddWithValue("@VarietyId", DBNull.Value);
                        dCmd.Parameters.AddWithValue("@NoOfBags", Convert.ToInt32(dr["NoOfBags"]));
                        // Weight is stored in quintals, matching the per-quintal Rate; TotalAmount
                        // is taken as computed when the line was added.
                        dCmd.Parameters.AddWithValue("@Weight", weightKg / 100);
                        dCmd.Parameters.AddWithValue("@Rate", Convert.ToDecimal(dr["Rate"]));
                        dCmd.Parameters.AddWithValue("@TotalAmount", Convert.ToDecimal(dr["TotalAmount"]));
                        dCmd.ExecuteNonQuery();

                        // Recomputed for each line but always the same godown; with no godown
                        // chosen, stock is left alone.
                        int gId = ddlGodown.SelectedValue == "0" ? 0 : Convert.ToInt32(ddlGodown.SelectedValue);
                        if (gId > 0)
                        {
                            // Subtracts this line's bags and quintals from the matching product
                            // and godown. ISNULL treats empty totals as 0. If no StockMaster row
                            // matches, zero rows are updated and no error is raised.
                            SqlCommand stkCmd = new SqlCommand(@"
                        UPDATE StockMaster 
                        SET TotalBags = ISNULL(TotalBags,0) - @TotalBags, 
                            TotalWeight = ISNULL(TotalWeight,0) - @NetWeight
                        WHERE ProductId=@ProductId AND GodownId=@GodownId", con, tran);
                            stkCmd.Parameters.AddWithValue("@TotalBags", Convert.ToInt32(dr["NoOfBags"]));
                            stkCmd.Parameters.AddWithValue("@NetWeight", weightKg / 100);
                            stkCmd.Parameters.AddWithValue("@ProductId", Convert.ToInt32(dr["ProductId"]));
                            stkCmd.Parameters.AddWithValue("@GodownId", gId);
                            stkCmd.ExecuteNonQuery();
                        }
                    }

                    // Commits before resetting the grid, so the grid is cleared only after the
                    // data is saved. The script then alerts, opens the print slip for this EntryId
                    // in a new window and moves to the list page.
                    tran.Commit();
                    InitializeProductTable();
                    string printScript = "alert('Full Truck Sale Invoice Saved Successfully!'); window.open('PrintSaleSlip.aspx?id=" + saleId + "','_blank'); window.location='SaleEntryList.aspx';";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "printOpen", printScript, true);
                }
                catch (Exception ex)
                {
                    // Any failure, including parse errors, undoes every insert and update made so
                    // far; the exception message is shown to the user.
                    tran.Rollback();
                    ShowMsg("Transaction Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Each Load method binds id/name pairs sorted by name and inserts a "--Select--" item with
        /// value "0" at index 0. The handlers treat "0" as no selection.
        /// </summary>
        private void LoadGodown()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT GodownId, GodownName FROM GodownMaster ORDER BY GodownName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlGodown.DataSource = dt; ddlGodown.DataTextField = "GodownName"; ddlGodown.DataValueField = "GodownId"; ddlGodown.DataBind();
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
                ddlParty.DataSource = dt; ddlParty.DataTextField = "PartyName"; ddlParty.DataValueField = "PartyId"; ddlParty.DataBind();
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
                ddlProduct.DataSource = dt; ddlProduct.DataTextField = "ProductName"; ddlProduct.DataValueField = "ProductId"; ddlProduct.DataBind();
                ddlProduct.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        private void LoadBroker()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT BrokerId, BrokerName FROM BrokerMaster ORDER BY BrokerName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlBroker.DataSource = dt; ddlBroker.DataTextField = "BrokerName"; ddlBroker.DataValueField = "BrokerId"; ddlBroker.DataBind();
                ddlBroker.Items.Insert(0, new ListItem("--Select--", "0"));
            }
        }

        /// <summary>
        /// JavaScriptStringEncode escapes quotes and line breaks so the message cannot end the
        /// alert's string literal. All calls share the key "msg", so only the first ShowMsg in a
        /// request is registered.
        /// </summary>
        private void ShowMsg(string msg)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "')", true);
        }
    }
}
