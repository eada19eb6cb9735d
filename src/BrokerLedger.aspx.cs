/*
 * Shows a broker's brokerage ledger: a dropdown of brokers, a date-ordered list of the purchase
 * and sale entries for the chosen broker, and running and total figures. Page_Load checks the
 * session and fills the dropdown on the first request only. Picking a broker runs LoadLedger,
 * which merges both entry tables in one query and adds a Balance column computed row by row. It
 * then binds the grid and fills the plus, minus and balance text boxes.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class BrokerLedger : System.Web.UI.Page
    {
        string cs =
            ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                LoadBroker();
            }
        }

        private void LoadBroker()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(
                    @"SELECT
    BrokerId,
    BrokerName
FROM BrokerMaster
ORDER BY BrokerName",
                    con
                );

                DataTable dt = new DataTable();

                da.Fill(dt);

                ddlBroker.DataSource = dt;
                ddlBroker.DataTextField = "BrokerName";
                ddlBroker.DataValueField = "BrokerId";
                ddlBroker.DataBind();

                // Inserted after DataBind so that binding does not clear it; it sits at index 0,
                // which the selection handler treats as no broker.
                ddlBroker.Items.Insert(0, "--Select--");
            }
        }

        protected void ddlBroker_SelectedIndexChanged(
            object sender,
            EventArgs e)
        {
            // Index 0 is the placeholder, so choosing it runs no query.
            if (ddlBroker.SelectedIndex > 0)
            {
                LoadLedger();
            }
        }

        private void LoadLedger()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                // Purchase brokerage becomes PlusAmt and sale brokerage becomes MinusAmt, with the
                // other column zero, so one loop can net them. ORDER BY applies to the whole UNION
                // ALL result.
                string q = @"

SELECT
    p.EntryDate,
    'Purchase' AS EntryType,
    pm.PartyName,
    p.NetWeight,
    p.Brokerage,
    p.BrokerageAmount,

    p.BrokerageAmount AS PlusAmt,

    0 AS MinusAmt

FROM PurchaseEntry p

INNER JOIN PartyMaster pm
ON p.PartyId = pm.PartyId

WHERE p.BrokerId=@BrokerId

UNION ALL

SELECT
    s.EntryDate,
    'Sale' AS EntryType,
    pm.PartyName,
    s.NetWeight,
    s.Brokerage,
    s.BrokerageAmount,

    0 AS PlusAmt,

    s.BrokerageAmount AS MinusAmt

FROM SaleEntry s

INNER JOIN PartyMaster pm
ON s.PartyId = pm.PartyId

WHERE s.BrokerId=@BrokerId

ORDER BY EntryDate";

                SqlDataAdapter da = new SqlDataAdapter(q, con);

                // SelectedValue is the BrokerId string from the dropdown, and this one parameter
                // serves both halves of the union.
                da.SelectCommand.Parameters.AddWithValue(
                    "@BrokerId",
                    ddlBroker.SelectedValue
                );

                DataTable dt = new DataTable();

                da.Fill(dt);

                // ===============================
                // Add Balance Column
                // ===============================

                if (!dt.Columns.Contains("Balance"))
                {
                    // The query does not return Balance, so the column is added here before the
                    // loop fills it.
                    dt.Columns.Add(
                        "Balance",
                        typeof(decimal)
                    );
                }

                decimal plus = 0;
                decimal minus = 0;
                decimal balance = 0;

                // Rows arrive in EntryDate order, so Balance is a running total: a purchase with
                // 500 followed by a sale with 200 gives balances of 500 and 300, and totals of
                // plus 500.00, minus 200.00 and balance 300.00.
                foreach (DataRow r in dt.Rows)
                {
                    decimal p =
                        Convert.ToDecimal(r["PlusAmt"]);

                    decimal m =
                        Convert.ToDecimal(r["MinusAmt"]);

                    plus += p;
                    minus += m;

                    balance += (p - m);

                    r["Balance"] = balance;
                }

                gvLedger.DataSource = dt;
                gvLedger.DataBind();

                txtPlus.Text =
                    plus.ToString("0.00");

                txtMinus.Text =
                    minus.ToString("0.00");

                // After the loop, balance equals plus minus minus; with no rows, all three boxes
                // show 0.00.
                txtBalance.Text =
                    balance.ToString("0.00");
            }
        }
    }
}
