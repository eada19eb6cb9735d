/*
 * Builds a bag (bardana) ledger for one party or for all parties from purchase and sale entries,
 * classing each row as bags coming in or going out and keeping a running balance. Page_Load
 * requires a logged-in session, then on first load fills the party list and the ledger; changing
 * the party or the bag type rebuilds the ledger. LoadLedger merges both entry tables in one query,
 * converts them into a typed table with In, Out and Balance columns, binds it to gvLedger and
 * fills the total boxes. gvLedger_RowDataBound then colours each bound row green for inbound and
 * red otherwise.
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
    public partial class PartyBardanaLedger : System.Web.UI.Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a logged-in user name, the page sends the visitor to Login.aspx and does no
            // loading.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                // LoadParty must run first because LoadLedger reads ddlParty.SelectedValue, which
                // starts at the inserted "0" item, meaning all parties.
                LoadParty();
                LoadLedger();
            }
        }

        private void LoadParty()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // The display text adds the narration in brackets only when it is non-empty, e.g.
                // PartyName "A" with Narration "B" gives "A [B]", while a null or empty narration
                // gives just "A".
                SqlDataAdapter da = new SqlDataAdapter(@"
                    SELECT PartyId, 
                           PartyName + CASE WHEN ISNULL(Narration,'')='' THEN '' ELSE ' [' + Narration + ']' END AS PartyDisplay 
                    FROM PartyMaster 
                    ORDER BY PartyName", con);

                DataTable dt = new DataTable();
                da.Fill(dt);

                ddlParty.DataSource = dt;
                ddlParty.DataTextField = "PartyDisplay";
                ddlParty.DataValueField = "PartyId";
                ddlParty.DataBind();

                // Value "0" hits the @PartyId = 0 branch in LoadLedger's query, which removes the
                // party filter.
                ddlParty.Items.Insert(0, new ListItem("-- ALL PARTIES SUMMARY --", "0"));
            }
        }

        protected void ddlParty_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadLedger();
        }

        protected void ddlType_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadLedger();
        }

        private void LoadLedger()
        {
            // totalJoot and totalPlastic keep net bags for each type whatever ddlType says;
            // running, totalIn and totalOut count only the quantity chosen by the type filter.
            int totalJoot = 0;
            int totalPlastic = 0;
            int running = 0;
            int totalIn = 0;
            int totalOut = 0;

            using (SqlConnection con = new SqlConnection(cs))
            {
                // Both halves normalise BardanaStatus to trimmed upper case so the exact
                // comparisons below match, skip rows whose IsHidden is 1, and are merged and
                // sorted by EntryDate so the running balance follows date order.
                string query = @"
                    SELECT p.EntryDate, 'Purchase' AS EntrySource,
                           pm.PartyName + CASE WHEN ISNULL(pm.Narration,'') = '' THEN '' ELSE ' [' + pm.Narration + ']' END AS PartyName,
                           UPPER(LTRIM(RTRIM(ISNULL(p.BardanaStatus,'')))) AS StatusType,
                           ISNULL(p.JootBags,0) AS JootBags, ISNULL(p.PlasticBags,0) AS PlasticBags,
                           ISNULL(p.Note,'') AS Remarks
                    FROM PurchaseEntry p
                    INNER JOIN PartyMaster pm ON p.PartyId = pm.PartyId
                    WHERE (@PartyId = 0 OR p.PartyId = @PartyId) AND (p.IsHidden = 0 OR p.IsHidden IS NULL)
                    
                    UNION ALL
                    
                    SELECT s.EntryDate, 'Sale' AS EntrySource,
                           pm.PartyName + CASE WHEN ISNULL(pm.Narration,'') = '' THEN '' ELSE ' [' + pm.Narration + ']' END AS PartyName,
                           UPPER(LTRIM(RTRIM(ISNULL(s.BardanaStatus,'')))) AS StatusType,
                           ISNULL(s.JootBags,0) AS JootBags, ISNULL(s.PlasticBags,0) AS PlasticBags,
                           ISNULL(s.Note,'') AS Remarks
                    FROM SaleEntry s
                    INNER JOIN PartyMaster pm ON s.PartyId = pm.PartyId
                    WHERE (@PartyId = 0 OR s.PartyId = @PartyId) AND (s.IsHidden = 0 OR s.IsHidden IS NULL)
                    
                    ORDER BY EntryDate";

                SqlDataAdapter da = new SqlDataAdapter(query, con);
                da.SelectCommand.Parameters.AddWithValue("@PartyId", ddlParty.SelectedValue);

                DataTable rawTable = new DataTable();
                da.Fill(rawTable);

                DataTable ledgerTable = new DataTable();
                ledgerTable.Columns.Add("EntryDate", typeof(DateTime));
                ledgerTable.Columns.Add("EntrySource", typeof(string));
                ledgerTable.Columns.Add("PartyName", typeof(string));
                ledgerTable.Columns.Add("StatusType", typeof(string));
                ledgerTable.Columns.Add("JootBags", typeof(int));
                ledgerTable.Columns.Add("PlasticBags", typeof(int));
                ledgerTable.Columns.Add("InQty", typeof(int));
                ledgerTable.Columns.Add("OutQty", typeof(int));
                ledgerTable.Columns.Add("Balance", typeof(int));
                ledgerTable.Columns.Add("Remarks", typeof(string));

                // "Joot" counts only jute bags, "Plastic" only plastic bags, and any other value
                // counts both together.
                string bardanaType = ddlType.SelectedValue;

                foreach (DataRow dr in rawTable.Rows)
                {
                    DateTime dt = Convert.ToDateTime(dr["EntryDate"]);
                    string src = dr["EntrySource"].ToString();
                    string pName = dr["PartyName"].ToString();
                    string statusType = dr["StatusType"].ToString();
                    int jt = Convert.ToInt32(dr["JootBags"]);
                    int pl = Convert.ToInt32(dr["PlasticBags"]);
                    string rem = dr["Remarks"].ToString();

                    int inQ = 0;
                    int outQ = 0;

                    // Purchase DEPOSIT and Sale RETURN are inbound; Purchase RETURN or BUY and
                    // Sale DEPOSIT or SALE are outbound; any other status, including empty, leaves
                    // both quantities 0 and the row is still listed with an unchanged balance.
                    if (src == "Purchase")
                    {
                        if (statusType == "DEPOSIT")
                        {
                            // With jt = 10 and pl = 5, the quantity is 10 for Joot, 5 for Plastic
                            // and 15 for any other type.
                            inQ = (bardanaType == "Joot") ? jt : (bardanaType == "Plastic") ? pl : (jt + pl);
                            totalJoot += jt;
                            totalPlastic += pl;
                        }
                        else if (statusType == "RETURN" || statusType == "BUY")
                        {
                            outQ = (bardanaType == "Joot") ? jt : (bardanaType == "Plastic") ? pl : (jt + pl);
                            totalJoot -= jt;
                            totalPlastic -= pl;
                        }
                    }
                    else if (src == "Sale")
                    {
                        if (statusType == "RETURN")
                        {
                            inQ = (bardanaType == "Joot") ? jt : (bardanaType == "Plastic") ? pl : (jt + pl);
                            totalJoot += jt;
                            totalPlastic += pl;
                        }
                        else if (statusType == "DEPOSIT" || statusType == "SALE")
                        {
                            outQ = (bardanaType == "Joot") ? jt : (bardanaType == "Plastic") ? pl : (jt + pl);
                            totalJoot -= jt;
                            totalPlastic -= pl;
                        }
                    }

                    // Example: an inbound 15 followed by an outbound 4 shows balances 15 and then
                    // 11.
                    running = running + inQ - outQ;
                    totalIn += inQ;
                    totalOut += outQ;

                    ledgerTable.Rows.Add(dt, src, pName, statusType, jt, pl, inQ, outQ, running, rem);
                }

                gvLedger.DataSource = ledgerTable;
                gvLedger.DataBind();

                txtJootBalance.Text = totalJoot.ToString();
                txtPlasticBalance.Text = totalPlastic.ToString();
                txtIn.Text = totalIn.ToString();
                txtOut.Text = totalOut.ToString();

                // For the chosen type this total changes by exactly the same amounts as running,
                // so it equals the last Balance shown in the grid.
                txtBalance.Text = (bardanaType == "Joot") ? totalJoot.ToString() :
                                  (bardanaType == "Plastic") ? totalPlastic.ToString() :
                                  (totalJoot + totalPlastic).ToString();
            }
        }

        protected void gvLedger_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Direction is worked out again from source and status rather than from InQty,
                // using the same trimmed upper-case form.
                string status = DataBinder.Eval(e.Row.DataItem, "StatusType").ToString().Trim().ToUpper();
                string source = DataBinder.Eval(e.Row.DataItem, "EntrySource").ToString().Trim().ToUpper();

                // Matches the two inbound cases in LoadLedger; every other row, including one with
                // an unrecognised status and zero quantities, gets the red colouring.
                bool isIn = (source == "PURCHASE" && status == "DEPOSIT") || (source == "SALE" && status == "RETURN");
                
                if (isIn)
                {
                    e.Row.BackColor = Color.FromArgb(209, 231, 221); // Pastel mint greenish
                    e.Row.ForeColor = Color.FromArgb(15, 81, 42); // Dark green
                }
                else
                {
                    e.Row.BackColor = Color.FromArgb(253, 227, 229); // Pastel rose/red
                    e.Row.ForeColor = Color.FromArgb(132, 32, 41); // Dark red
                }
            }
        }
    }
}
