/*
 * Records payments made to parties as PAY rows in PartyTransaction, lists them, and lets a row be
 * edited, deleted or printed. hfEditId carries the edit state across postbacks: "0" means the next
 * save inserts, and any other value is the TransactionId to update; the EditRow command sets it
 * and Clear resets it. Each save opens PaymentSlip.aspx for the saved id in a new window, then
 * clears the form and reloads the grid. Opening the page with an editid query value loads that row
 * for editing right away.
 */
using System;

using System.Data;

using System.Data.SqlClient;

using System.Configuration;

using System.Web.UI;

using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public class PaymentPay : System.Web.UI.Page
    {
        protected TextBox txtDate;
        protected DropDownList ddlParty;
        protected TextBox txtAmount;
        protected DropDownList ddlMode;
        protected TextBox txtRemarks;
        protected Button btnSave;
        protected HiddenField hfEditId;
        protected GridView gvPayment;

        string cs =
        ConfigurationManager.ConnectionStrings["DBCS"]
        .ConnectionString;

        protected void Page_Load(
            object sender,
            EventArgs e)
        {
            // Every request, postbacks included, needs a UserName in session or is sent to the
            // login page.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                // Parties must be bound before the editid prefill below, since that prefill sets
                // ddlParty.SelectedValue.
                LoadParty();

                txtDate.Text =
                    DateTime.Now.ToString("yyyy-MM-dd");

                LoadGrid();
                // Reuses the grid's EditRow handler to fill the form; a non-numeric editid makes
                // Convert.ToInt32 throw.
                if (Request.QueryString["editid"] != null) gvPayment_RowCommand(gvPayment, new GridViewCommandEventArgs(gvPayment, new CommandEventArgs("EditRow", Request.QueryString["editid"])));
            }
        }

        /// <summary>
        /// Loads every party from PartyMaster, sorted by name, into ddlParty, with PartyId as the
        /// item value.
        /// </summary>
        void LoadParty()
        {
            using (
            SqlConnection con =
            new SqlConnection(cs))
            {
                string qry = @"SELECT
    PartyId,
    PartyName
FROM PartyMaster
ORDER BY PartyName";

                SqlDataAdapter da =
                   new SqlDataAdapter(qry, con);

                DataTable dt = new DataTable();

                da.Fill(dt);

                ddlParty.DataSource = dt;

                ddlParty.DataTextField =
                    "PartyName";

                ddlParty.DataValueField =
                    "PartyId";

                ddlParty.DataBind();

                // Inserted after DataBind, because binding replaces the items; index 0 is the item
                // that Clear selects.
                ddlParty.Items.Insert(
                    0,
                    new ListItem(
                        "--Select Party--",
                        "0"
                    )
                );
            }
        }

        protected void btnSave_Click(
            object sender,
            EventArgs e)
        {
            using (
            SqlConnection con =
            new SqlConnection(cs))
            {
                ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "msg",
                "alert('ViewState ID = " +
                (ViewState["ID"] == null
                ? "NULL"
                : ViewState["ID"].ToString()) +
                "');",
                true);
                SqlCommand cmd;
                // hfEditId decides the command: "0" inserts a new PAY row, and anything else
                // updates the row with that TransactionId.
                if (hfEditId.Value == "0")
                {


                    // OUTPUT INSERTED.TransactionId returns the new key as a single value, which
                    // ExecuteScalar reads below.
                    cmd = new SqlCommand(@"

INSERT INTO PartyTransaction
(
    TransactionDate,
    PartyId,
    TransactionType,
    Amount,
    PaymentMode,
    Remarks
)
OUTPUT INSERTED.TransactionId
VALUES
(
    @TransactionDate,
    @PartyId,
    'PAY',
    @Amount,
    @PaymentMode,
    @Remarks
)", con);
                }
                else
                {

                    // An update also sets IsModified and ModifiedDate, and PaymentSlip labels any
                    // row with IsModified set as MODIFIED SLIP. TransactionType is not in the SET
                    // list, so the row stays PAY.
                    cmd = new SqlCommand(@"

UPDATE PartyTransaction
SET
    TransactionDate=@TransactionDate,
    PartyId=@PartyId,
    Amount=@Amount,
    PaymentMode=@PaymentMode,
    Remarks=@Remarks,
    IsModified=1,
    ModifiedDate=GETDATE()
WHERE TransactionId=@Id", con);

                    cmd.Parameters.AddWithValue(
                        "@Id",
                        hfEditId.Value);
                }

                // All inputs are sent as text parameters, so SQL Server converts the date and
                // amount strings when the command runs, and text it cannot parse fails there.
                cmd.Parameters.AddWithValue(
                    "@TransactionDate",
                    txtDate.Text);

                cmd.Parameters.AddWithValue(
                    "@PartyId",
                    ddlParty.SelectedValue);

                cmd.Parameters.AddWithValue(
                    "@Amount",
                    txtAmount.Text);

                cmd.Parameters.AddWithValue(
                    "@PaymentMode",
                    ddlMode.SelectedValue);

                cmd.Parameters.AddWithValue(
                    "@Remarks",
                    txtRemarks.Text);

                con.Open();

                int newId = 0;

                // Repeats the branch test above so the id matches the command chosen: the new key
                // from OUTPUT on insert, the edited id otherwise.
                if (hfEditId.Value == "0")
                {
                    newId =
                    Convert.ToInt32(
                    cmd.ExecuteScalar());
                }
                else
                {
                    cmd.ExecuteNonQuery();

                    newId =
                    Convert.ToInt32(
                    hfEditId.Value);
                }
                // AUTO PRINT

                ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "print",
                "window.open('PaymentSlip.aspx?id="
                + newId.ToString() +
                "','_blank');",
                true);

                // Clear resets hfEditId to "0" so the next save inserts; LoadGrid then shows the
                // saved row, newest first.
                Clear();
                LoadGrid();

            }
        }

        /// <summary>
        /// Lists only PAY transactions, newest id first. The inner join leaves out any row whose
        /// party is missing from PartyMaster, and rows flagged IsHidden still appear here.
        /// </summary>
        void LoadGrid()
        {
            using (
            SqlConnection con =
            new SqlConnection(cs))
            {
                SqlDataAdapter da =
                new SqlDataAdapter(@"SELECT

    pt.TransactionId,

    pt.TransactionDate,

    pm.PartyName,

    pt.Amount,

    pt.PaymentMode,

    pt.Remarks

FROM PartyTransaction pt

INNER JOIN PartyMaster pm
ON pt.PartyId = pm.PartyId

WHERE pt.TransactionType='PAY'

ORDER BY pt.TransactionId DESC", con);

                DataTable dt = new DataTable();

                da.Fill(dt);

                gvPayment.DataSource = dt;

                gvPayment.DataBind();
            }
        }

        protected void gvPayment_RowCommand(
            object sender,
            GridViewCommandEventArgs e)
        {
            // Runs before the command name is checked, so any command routed here must carry a
            // numeric TransactionId as its argument.
            int id =
            Convert.ToInt32(e.CommandArgument);
            // EditRow only loads the form; the save happens later in btnSave_Click, using the id
            // placed in hfEditId.
            if (e.CommandName == "EditRow")
            {
                using (
                SqlConnection con =
                new SqlConnection(cs))
                {
                    SqlCommand cmd =
                    new SqlCommand(@"SELECT *
FROM PartyTransaction
WHERE TransactionId=@Id", con);

                    cmd.Parameters.AddWithValue(
                    "@Id", id);

                    con.Open();

                    SqlDataReader dr =
                    cmd.ExecuteReader();

                    if (dr.Read())
                    {
                        hfEditId.Value = id.ToString();
                        // The caption shows edit mode until Clear sets it back.
                        btnSave.Text = "✏ Update Payment";

                        txtDate.Text =
                        Convert.ToDateTime(
                        dr["TransactionDate"])
                        .ToString("yyyy-MM-dd");

                        ddlParty.SelectedValue =
                        dr["PartyId"].ToString();

                        txtAmount.Text =
                        dr["Amount"].ToString();

                        ddlMode.SelectedValue =
                        dr["PaymentMode"].ToString();

                        txtRemarks.Text =
                        dr["Remarks"].ToString();
                    }
                }
            }
            else if (e.CommandName == "DeleteRow")
            {
                // Deletes the row outright by id, whatever its TransactionType, then reloads the
                // grid.
                using (
                SqlConnection con =
                new SqlConnection(cs))
                {
                    SqlCommand cmd =
                    new SqlCommand(@"DELETE FROM PartyTransaction
WHERE TransactionId=@Id", con);

                    cmd.Parameters.AddWithValue(
                    "@Id", id);

                    con.Open();

                    cmd.ExecuteNonQuery();
                }

                LoadGrid();

                ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "msg",
                "alert('Deleted Successfully');",
                true);
            }
            else if (e.CommandName == "PrintRow")
            {
                // Opens the slip for this row in a new window; each load of the slip counts as one
                // more print.
                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "print",
                    "window.open('PaymentSlip.aspx?id="
                    + id.ToString() +
                    "','_blank');",
                    true);
            }
        }

        /// <summary>
        /// Returns the form to new-entry state: today's date, the first list items, empty text,
        /// hfEditId "0" and the save caption.
        /// </summary>
        void Clear()
        {
            txtDate.Text =
                DateTime.Now.ToString("yyyy-MM-dd");

            ddlParty.SelectedIndex = 0;

            ddlMode.SelectedIndex = 0;

            txtAmount.Text = "";

            txtRemarks.Text = "";
            hfEditId.Value = "0";
            btnSave.Text = "💾 Save Payment";

        }
    }
}
