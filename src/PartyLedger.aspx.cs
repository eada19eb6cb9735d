/*
 * Shows a party ledger for a chosen date range, or for all parties when the party id is 0, and
 * lets the user edit, print, hide, unhide or delete entries from the grid. Page_Load checks the
 * session, fills the party list, sets the default range and calls LoadLedger. LoadLedger merges
 * purchases, sales and payments into one dated list and starts it from GetOpeningBalance. It then
 * keeps a running balance row by row, binds the grid and fills the summary labels, using
 * GetOverallBalance for the all-time figure. Grid commands change rows in the database and then
 * call LoadLedger again, so the totals always come from fresh data.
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
    public partial class PartyLedger : System.Web.UI.Page
    {
        /// <summary>
        /// Read from the "DBCS" connection string each time the page object is created. Every query
        /// method opens its own connection with it.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // With no UserName in session, the page sends the user to the login page and skips all
            // loading.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            // Filter defaults are set only on the first GET. On postbacks the controls keep the
            // values the user entered.
            if (!IsPostBack)
            {
                LoadParty();

                // Hidden entries start out left out of the list and of the filter balance.
                chkShowHidden.Checked = false;

                // The default range runs from one month back to today. The yyyy-MM-dd format is
                // one that DateTime.TryParse in LoadLedger accepts.
                txtFrom.Text = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");
                txtTo.Text = DateTime.Now.ToString("yyyy-MM-dd");

                // QueryString auto filter from All Parties page
                if (Request.QueryString["PartyId"] != null && ddlParty.Items.FindByValue(Request.QueryString["PartyId"]) != null)
                {
                    // The query-string id is applied only if it matches an item in the list.
                    // Otherwise setting SelectedValue would throw, so unknown ids fall through to
                    // the all-parties view.
                    ddlParty.SelectedValue = Request.QueryString["PartyId"];

                    LoadLedger(
                        Convert.ToInt32(ddlParty.SelectedValue));
                }
                else
                {
                    // Party id 0 is the "All Parties Summary" item, and the SQL reads 0 as "no
                    // party filter".
                    LoadLedger(0);
                }
            }
        }

        /// <summary>
        /// Fills the party drop-down sorted by name, with the all-parties item placed first.
        /// </summary>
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

                // Inserted after DataBind, because binding replaces the item list. Its value "0"
                // is the sentinel that every ledger and balance query treats as all parties.
                ddlParty.Items.Insert(0, new ListItem("All Parties Summary", "0"));
            }
        }

        /// <summary>
        /// Search, a party change and the hidden-toggle all reload the ledger for the currently
        /// selected party with the current dates.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            LoadLedger(Convert.ToInt32(ddlParty.SelectedValue));
        }

        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadLedger(Convert.ToInt32(ddlParty.SelectedValue));
        }

        protected void chkShowHidden_CheckedChanged(object sender, EventArgs e)
        {
            LoadLedger(Convert.ToInt32(ddlParty.SelectedValue));
        }

        /// <summary>
        /// Builds the grid table: an opening-balance row, then one row for each transaction, each
        /// with its running balance. It also sets the count, filter-balance and overall-balance
        /// labels.
        /// </summary>
        private void LoadLedger(int partyId)
        {
            // Both dates are checked before any query runs. The Convert.ToDateTime calls below
            // would throw on bad text.
            if (!DateTime.TryParse(txtFrom.Text, out _) || !DateTime.TryParse(txtTo.Text, out _))
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Please enter valid From and To dates');", true);
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                // Four UNION ALL branches map purchases and received payments to Credit, and sales
                // and paid payments to Debit. Each branch sets the Particular text that the loop
                // below branches on. Casting dates to DATE makes the To date include that whole
                // day. The ORDER BY covers the combined set, so the running balance adds up in
                // date order, with TransactionId breaking ties.
                string query = @"
                    SELECT P.EntryId AS TransactionId, P.EntryDate AS [Date], PM.PartyName, 
                           'Multi-Product Summary' AS ProductName, '-' AS VarietyName, 
                           CAST(0 AS DECIMAL(18,2)) AS Rate, 'Purchase' AS Particular, 
                           CAST(0 AS DECIMAL(18,2)) AS Debit, ISNULL(P.FinalAmount,0) AS Credit, ISNULL(P.IsHidden,0) AS IsHidden
                    FROM PurchaseEntry P
                    LEFT JOIN PartyMaster PM ON PM.PartyId = P.PartyId
                    WHERE (@PartyId = 0 OR P.PartyId = @PartyId) 
                      AND CAST(P.EntryDate AS DATE) BETWEEN @FromDate AND @ToDate 
                      AND (@ShowHidden = 1 OR ISNULL(P.IsHidden,0) = 0)
                    
                    UNION ALL
                    
                    SELECT S.EntryId AS TransactionId, S.EntryDate AS [Date], PM.PartyName, 
                           'Multi-Product Summary' AS ProductName, '-' AS VarietyName, 
                           CAST(0 AS DECIMAL(18,2)) AS Rate, 'Sale' AS Particular, 
                           ISNULL(S.FinalAmount,0) AS Debit, CAST(0 AS DECIMAL(18,2)) AS Credit, ISNULL(S.IsHidden,0) AS IsHidden
                    FROM SaleEntry S
                    LEFT JOIN PartyMaster PM ON PM.PartyId = S.PartyId
                    WHERE (@PartyId = 0 OR S.PartyId = @PartyId) 
                      AND CAST(S.EntryDate AS DATE) BETWEEN @FromDate AND @ToDate 
                      AND (@ShowHidden = 1 OR ISNULL(S.IsHidden,0) = 0)
                    
                    UNION ALL
                    
                    SELECT T.TransactionId, T.TransactionDate AS [Date], PM.PartyName, 
                           '-' AS ProductName, '-' AS VarietyName, CAST(0 AS DECIMAL(18,2)) AS Rate, 
                           'Payment Receive' AS Particular, CAST(0 AS DECIMAL(18,2)) AS Debit, ISNULL(T.Amount,0) AS Credit, ISNULL(T.IsHidden,0) AS IsHidden
                    FROM PartyTransaction T
                    LEFT JOIN PartyMaster PM ON PM.PartyId = T.PartyId
                    WHERE (@PartyId = 0 OR T.PartyId = @PartyId) AND T.TransactionType = 'RECEIVE' 
                      AND CAST(T.TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate 
                      AND (@ShowHidden = 1 OR ISNULL(T.IsHidden,0) = 0)
                    
                    UNION ALL
                    
                    SELECT T.TransactionId, T.TransactionDate AS [Date], PM.PartyName, 
                           '-' AS ProductName, '-' AS VarietyName, CAST(0 AS DECIMAL(18,2)) AS Rate, 
                           'Payment Pay' AS Particular, ISNULL(T.Amount,0) AS Debit, CAST(0 AS DECIMAL(18,2)) AS Credit, ISNULL(T.IsHidden,0) AS IsHidden
                    FROM PartyTransaction T
                    LEFT JOIN PartyMaster PM ON PM.PartyId = T.PartyId
                    WHERE (@PartyId = 0 OR T.PartyId = @PartyId) AND T.TransactionType = 'PAY' 
                      AND CAST(T.TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate 
                      AND (@ShowHidden = 1 OR ISNULL(T.IsHidden,0) = 0)
                    
                    ORDER BY [Date], TransactionId";

                SqlDataAdapter da = new SqlDataAdapter(query, con);

                da.SelectCommand.Parameters.AddWithValue("@PartyId", partyId);
                da.SelectCommand.Parameters.AddWithValue("@FromDate",
                    Convert.ToDateTime(txtFrom.Text));
                da.SelectCommand.Parameters.AddWithValue("@ToDate",
                    Convert.ToDateTime(txtTo.Text));
                // 1 lets hidden rows through each branch; 0 keeps only rows whose IsHidden is 0 or
                // NULL.
                da.SelectCommand.Parameters.AddWithValue("@ShowHidden", chkShowHidden.Checked ? 1 : 0);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Rate, Debit, Credit and Balance are decimal columns, so gvLedger_RowDataBound
                // can read Balance back as a number.
                DataTable ledgerTable = new DataTable();

                ledgerTable.Columns.Add("TransactionId");
                ledgerTable.Columns.Add("Date");
                ledgerTable.Columns.Add("PartyName");
                ledgerTable.Columns.Add("ProductName");
                ledgerTable.Columns.Add("VarietyName");
                ledgerTable.Columns.Add("Rate", typeof(decimal));
                ledgerTable.Columns.Add("Particular");
                ledgerTable.Columns.Add("Debit", typeof(decimal));
                ledgerTable.Columns.Add("Credit", typeof(decimal));
                ledgerTable.Columns.Add("AmountText");
                ledgerTable.Columns.Add("Balance", typeof(decimal));
                ledgerTable.Columns.Add("IsHidden", typeof(int));

                DateTime fromDate = Convert.ToDateTime(txtFrom.Text);
                // The opening balance counts only visible entries dated before From, so hidden
                // entries never move the starting figure.
                decimal openingBalance = GetOpeningBalance(partyId, fromDate);

                // runningBalance feeds the per-row Balance column. It also changes on hidden rows
                // when those rows are shown.
                decimal runningBalance = openingBalance;

                // Total Balance will track Credit - Debit for ACTIVE (non-hidden) transactions only
                decimal activeBalance = openingBalance;

                // A synthetic first row dated the day before From, with a blank id and IsHidden 0,
                // that carries the opening balance.
                ledgerTable.Rows.Add(
                    "",
                    fromDate.AddDays(-1).ToString("dd-MM-yyyy"),
                    "",
                    "",
                    "",
                    0,
                    "Opening Balance",
                    0,
                    0,
                    "",
                    openingBalance,
                    0
                );

                foreach (DataRow dr in dt.Rows)
                {
                    string amountText = "";

                    decimal debit = Convert.ToDecimal(dr["Debit"]);
                    decimal credit = Convert.ToDecimal(dr["Credit"]);
                    string particular = dr["Particular"].ToString();
                    int isHidden = Convert.ToInt32(dr["IsHidden"]);

                    // These branches depend on the exact Particular literals set in the SQL.
                    // Renaming one there without changing it here leaves that row's balance
                    // unchanged and its amount text empty. Example: opening 6,000, then a Purchase
                    // of 2,500 gives a running balance of 8,500, and a hidden Sale of 1,000 then
                    // gives 7,500. activeBalance stays at 8,500.
                    if (particular == "Purchase" || particular == "Payment Receive")
                    {
                        // Running math matches raw values regardless of hidden/visible
                        runningBalance = runningBalance + credit;
                        amountText = "+ " + credit.ToString("N2");

                        // Skip if marked as Hidden (Anupasthit)
                        if (isHidden == 0)
                        {
                            activeBalance += credit;
                        }
                    }
                    else if (particular == "Sale" || particular == "Payment Pay")
                    {
                        // Debits lower both balances. A sign is added only to the display text;
                        // the stored Debit stays positive.
                        runningBalance = runningBalance - debit;
                        amountText = "- " + debit.ToString("N2");

                        // Skip if marked as Hidden (Anupasthit)
                        if (isHidden == 0)
                        {
                            activeBalance -= debit;
                        }
                    }

                    // The date is reformatted as dd-MM-yyyy text. Because the Date column is a
                    // string, the grid shows it exactly as written here.
                    ledgerTable.Rows.Add(
                        dr["TransactionId"],
                        Convert.ToDateTime(dr["Date"]).ToString("dd-MM-yyyy"),
                        dr["PartyName"].ToString(),
                        dr["ProductName"].ToString(),
                        dr["VarietyName"].ToString(),
                        dr["Rate"],
                        particular,
                        debit,
                        credit,
                        amountText,
                        runningBalance,
                        isHidden
                    );
                }

                gvLedger.DataSource = ledgerTable;
                gvLedger.DataBind();

                // The count covers only the fetched transactions, so it leaves out the opening
                // row.
                lblTotalTxn.Text = dt.Rows.Count.ToString();

                // Current Filter Balance reflects ACTIVE transactions only
                lblFilterBalance.Text =
                    Math.Abs(activeBalance).ToString("N2") +
                    (activeBalance >= 0 ? " Cr" : " Dr");

                // Ignores the date range and the hidden flag. It is the all-time total for the
                // selected party, or for every party when the id is 0.
                decimal totalBalance = GetOverallBalance(partyId);

                // Overall Balance always includes all transactions (hidden + visible)
                lblOverallBalance.Text =
                    Math.Abs(totalBalance).ToString("N2") +
                    (totalBalance >= 0 ? " Cr" : " Dr");
            }
        }

        /// <summary>
        /// Handles the grid's row buttons. The argument must be "id|type", for example "42|Sale",
        /// where type is one of the Particular values. Arguments without a pipe, such as those from
        /// the opening row, are ignored.
        /// </summary>
        protected void gvLedger_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            string arg = Convert.ToString(e.CommandArgument);
            if (string.IsNullOrEmpty(arg) || !arg.Contains("|")) return;

            string[] parts = arg.Split('|');
            int id = Convert.ToInt32(parts[0]);
            string type = parts[1];

            if (e.CommandName == "EditLedger")
            {
                // Purchase and Sale editors take the id as "id", while the payment screens take
                // "editid". Response.Redirect ends the request here.
                if (type == "Purchase") Response.Redirect("PurchaseEntryEdit.aspx?id=" + id);
                else if (type == "Sale") Response.Redirect("SaleEdit.aspx?id=" + id);
                else if (type == "Payment Pay") Response.Redirect("PaymentPay.aspx?editid=" + id);
                else if (type == "Payment Receive") Response.Redirect("PaymentReceive.aspx?editid=" + id);
            }
            else if (e.CommandName == "PrintLedger")
            {
                string printUrl = "";
                // Both payment kinds share one slip page. A type that matches none of these leaves
                // the URL empty, so no window opens.
                if (type == "Purchase") printUrl = "PrintSlip.aspx?id=" + id;
                else if (type == "Sale") printUrl = "PrintSaleSlip.aspx?id=" + id;
                else if (type == "Payment Pay") printUrl = "PaymentSlip.aspx?id=" + id;
                else if (type == "Payment Receive") printUrl = "PaymentSlip.aspx?id=" + id;

                if (!string.IsNullOrEmpty(printUrl))
                {
                    // The slip opens in a new browser tab through startup script, so the ledger
                    // stays on screen.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "print",
                        "window.open('" + printUrl + "','_blank');", true);
                }
            }
            else if (e.CommandName == "HideLedger")
            {
                // Sets an explicit state (1 hides, 0 shows), unlike the hotkey command below,
                // which flips whatever is stored.
                UpdateLedgerVisibility(id, type, 1);
                LoadLedger(Convert.ToInt32(ddlParty.SelectedValue)); // Reload the ledger dynamically
            }
            else if (e.CommandName == "ShowLedger")
            {
                UpdateLedgerVisibility(id, type, 0);
                LoadLedger(Convert.ToInt32(ddlParty.SelectedValue)); // Reload the ledger dynamically
            }
            else if (e.CommandName == "HideHotkeyLedger")
            {
                // Reads the stored flag and flips it, so the same command hides a visible row and
                // shows a hidden one.
                ToggleHotkeyVisibility(id, type);
                LoadLedger(Convert.ToInt32(ddlParty.SelectedValue)); // Reload the ledger dynamically
            }
            else if (e.CommandName == "DeleteLedger")
            {
                // Execute immediate direct deletion via keyboard hotkey
                ExecuteDirectLedgerDelete(id, type);
                LoadLedger(Convert.ToInt32(ddlParty.SelectedValue));
            }
        }

        /// <summary>
        /// The check query and the update query hit the same table and key. Any type other than
        /// Purchase or Sale is treated as a payment row.
        /// </summary>
        private void ToggleHotkeyVisibility(int id, string type)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                string checkQuery = "";
                string updateQuery = "";

                if (type == "Purchase")
                {
                    checkQuery = "SELECT ISNULL(IsHidden,0) FROM PurchaseEntry WHERE EntryId=@Id";
                    updateQuery = "UPDATE PurchaseEntry SET IsHidden=@Hidden WHERE EntryId=@Id";
                }
                else if (type == "Sale")
                {
                    checkQuery = "SELECT ISNULL(IsHidden,0) FROM SaleEntry WHERE EntryId=@Id";
                    updateQuery = "UPDATE SaleEntry SET IsHidden=@Hidden WHERE EntryId=@Id";
                }
                else
                {
                    checkQuery = "SELECT ISNULL(IsHidden,0) FROM PartyTransaction WHERE TransactionId=@Id";
                    updateQuery = "UPDATE PartyTransaction SET IsHidden=@Hidden WHERE TransactionId=@Id";
                }

                SqlCommand cmd = new SqlCommand(checkQuery, con);
                cmd.Parameters.AddWithValue("@Id", id);
                // ISNULL means a NULL flag reads as 0 and so flips to 1 (hidden).
                int current = Convert.ToInt32(cmd.ExecuteScalar());
                // Only a current value of exactly 1 becomes 0. Every other value becomes 1.
                int next = (current == 1) ? 0 : 1;

                SqlCommand upCmd = new SqlCommand(updateQuery, con);
                upCmd.Parameters.AddWithValue("@Id", id);
                upCmd.Parameters.AddWithValue("@Hidden", next);
                upCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the record for good, and sends the same "id|type" routing to the same tables as
        /// the visibility methods.
        /// </summary>
        private void ExecuteDirectLedgerDelete(int id, string type)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                string deleteQuery = "";
                if (type == "Purchase")
                {
                    // One batch removes the purchase header and its detail rows by the same
                    // EntryId. The sale branch does the same for SaleDetails.
                    deleteQuery = "DELETE FROM PurchaseEntry WHERE EntryId=@Id; DELETE FROM PurchaseDetails WHERE EntryId=@Id;";
                }
                else if (type == "Sale")
                {
                    deleteQuery = "DELETE FROM SaleEntry WHERE EntryId=@Id; DELETE FROM SaleDetails WHERE EntryId=@Id;";
                }
                else
                {
                    deleteQuery = "DELETE FROM PartyTransaction WHERE TransactionId=@Id;";
                }

                SqlCommand cmd = new SqlCommand(deleteQuery, con);
                cmd.Parameters.AddWithValue("@Id", id);
                con.Open();
                cmd.ExecuteNonQuery();
            }

            // The alert is queued only after ExecuteNonQuery returns. A failing delete throws
            // first, so no message is shown.
            System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "msg",
                "alert('Record Permanent Deleted via Hotkey (Ctrl+D)!');", true);
        }

        /// <summary>
        /// Writes hiddenState into the IsHidden flag of the row that id and type point to. The
        /// caller reloads the grid afterwards.
        /// </summary>
        private void UpdateLedgerVisibility(int id, string type, int hiddenState)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                string query = "";

                if (type == "Purchase")
                    query = "UPDATE PurchaseEntry SET IsHidden=@Hidden WHERE EntryId=@Id";
                else if (type == "Sale")
                    query = "UPDATE SaleEntry SET IsHidden=@Hidden WHERE EntryId=@Id";
                else
                    query = "UPDATE PartyTransaction SET IsHidden=@Hidden WHERE TransactionId=@Id";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.AddWithValue("@Id", id);
                cmd.Parameters.AddWithValue("@Hidden", hiddenState);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sums Credit minus Debit over visible entries dated strictly before fromDate. Example: a
        /// purchase of 10,000 and a sale of 4,000 before From give 6,000, which is shown as Cr.
        /// </summary>
        private decimal GetOpeningBalance(int partyId, DateTime fromDate)
        {
            decimal balance = 0;

            using (SqlConnection con = new SqlConnection(cs))
            {
                string query = @"
                    SELECT ISNULL(SUM(Credit - Debit),0) FROM (
                        SELECT ISNULL(FinalAmount,0) AS Credit, CAST(0 AS DECIMAL(18,2)) AS Debit, EntryDate AS TranDate FROM PurchaseEntry WHERE (@PartyId = 0 OR PartyId = @PartyId) AND (IsHidden=0 OR IsHidden IS NULL)
                        UNION ALL
                        SELECT CAST(0 AS DECIMAL(18,2)), ISNULL(FinalAmount,0), EntryDate FROM SaleEntry WHERE (@PartyId = 0 OR PartyId = @PartyId) AND (IsHidden=0 OR IsHidden IS NULL)
                        UNION ALL
                        SELECT ISNULL(Amount,0), CAST(0 AS DECIMAL(18,2)), TransactionDate FROM PartyTransaction WHERE TransactionType = 'RECEIVE' AND (@PartyId = 0 OR PartyId = @PartyId) AND (IsHidden=0 OR IsHidden IS NULL)
                        UNION ALL
                        SELECT CAST(0 AS DECIMAL(18,2)), ISNULL(Amount,0), TransactionDate FROM PartyTransaction WHERE TransactionType = 'PAY' AND (@PartyId = 0 OR PartyId = @PartyId) AND (IsHidden=0 OR IsHidden IS NULL)
                    ) X WHERE CAST(X.TranDate AS DATE) < @FromDate";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.AddWithValue("@PartyId", partyId);
                // Only the date part is passed, so it compares cleanly with the DATE-cast
                // transaction dates.
                cmd.Parameters.AddWithValue("@FromDate", fromDate.Date);

                con.Open();

                object result = cmd.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                {
                    balance = Convert.ToDecimal(result);
                }
            }

            return balance;
        }

        /// <summary>
        /// Runs the same four-way sum as the opening balance, but with no date limit and no hidden
        /// filter.
        /// </summary>
        private decimal GetOverallBalance(int partyId)
        {
            decimal balance = 0;
            using (SqlConnection con = new SqlConnection(cs))
            {
                string query = @"
                    SELECT ISNULL(SUM(Credit - Debit),0) FROM (
                        SELECT ISNULL(FinalAmount,0) AS Credit, CAST(0 AS DECIMAL(18,2)) AS Debit FROM PurchaseEntry WHERE (@PartyId=0 OR PartyId=@PartyId)
                        UNION ALL
                        SELECT CAST(0 AS DECIMAL(18,2)), ISNULL(FinalAmount,0) FROM SaleEntry WHERE (@PartyId=0 OR PartyId=@PartyId)
                        UNION ALL
                        SELECT ISNULL(Amount,0), CAST(0 AS DECIMAL(18,2)) FROM PartyTransaction WHERE TransactionType='RECEIVE' AND (@PartyId=0 OR PartyId=@PartyId)
                        UNION ALL
                        SELECT CAST(0 AS DECIMAL(18,2)), ISNULL(Amount,0) FROM PartyTransaction WHERE TransactionType='PAY' AND (@PartyId=0 OR PartyId=@PartyId)
                    ) X";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.AddWithValue("@PartyId", partyId);

                con.Open();

                object result = cmd.ExecuteScalar();
                // The outer ISNULL returns 0 when no rows match, so the scalar is normally a
                // number.
                if (result != DBNull.Value)
                {
                    balance = Convert.ToDecimal(result);
                }
            }

            return balance;
        }

        /// <summary>
        /// Formats each data row's running balance as an absolute value with Cr or Dr, in green for
        /// zero or credit and red for debit. It also marks hidden transactions with a CSS class.
        /// </summary>
        protected void gvLedger_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                object balObj = DataBinder.Eval(e.Row.DataItem, "Balance");
                decimal bal = 0;

                if (balObj != null && balObj != DBNull.Value)
                {
                    // TryParse leaves bal at 0 if the value cannot be read, so the row shows 0.00
                    // Cr instead of throwing.
                    decimal.TryParse(balObj.ToString(), out bal);
                }

                // The label is looked up by ID from the grid's template. If it is missing, the
                // balance styling is skipped for that row.
                Label lblBal = (Label)e.Row.FindControl("lblRunningBalance");

                if (lblBal != null)
                {
                    lblBal.Text = Math.Abs(bal).ToString("N2") + (bal >= 0 ? " Cr" : " Dr");
                    lblBal.ForeColor = bal >= 0 ? Color.Green : Color.Red;
                    lblBal.Font.Bold = true;
                }

                // Apply the hidden-row highlight class if the transaction is marked hidden
                object isHiddenObj = DataBinder.Eval(e.Row.DataItem, "IsHidden");
                int isHidden = 0;
                if (isHiddenObj != null && isHiddenObj != DBNull.Value)
                {
                    int.TryParse(isHiddenObj.ToString(), out isHidden);
                }

                if (isHidden == 1)
                {
                    // The class is appended with a leading space, so any class the row already has
                    // is kept.
                    e.Row.CssClass += " hidden-row";
                }
            }
        }
    }
}
