/*
 * Backs a form for recording trading deals: on the first request it fills the party, broker and
 * product lists and shows the deal grid, and later postbacks keep control values in view state.
 * The variety list is filled only after a product is chosen. The status list decides whether the
 * advance and final-date boxes can be used. Save inserts a new deal when the hidden deal id is
 * empty and updates that row otherwise. Edit puts the id into the hidden field and copies the row
 * back into the controls, and Clear empties the field again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace RiceMillManagement
{
    public partial class TradingDeal : Page
    {
        /// <summary>
        /// Read from the "DBCS" entry each time the page object is created; every method opens and
        /// disposes its own connection with this string, so no connection is held between requests.
        /// </summary>
        string cs =
        ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender,
        EventArgs e)
        {
            // Defaults are set only on the first request; on postbacks the controls keep their
            // posted and view-state values, which these lines would otherwise overwrite.
            if (!IsPostBack)
            {
                txtDealDate.Text =
                DateTime.Now
                .ToString("yyyy-MM-dd");

                // Dates use yyyy-MM-dd, the same format Edit and Clear write, so
                // Convert.ToDateTime in Save reads them back consistently; for example 2 days
                // after today becomes the expected final date.
                txtExpectedFinalDate.Text =
                DateTime.Now.AddDays(2)
                .ToString("yyyy-MM-dd");

                txtFinalDate.Text =
                DateTime.Now
                .ToString("yyyy-MM-dd");

                // Pending is a non-Final status, so the disabled advance and final-date boxes
                // below match what ddlStatus_SelectedIndexChanged sets for any non-Final value.
                ddlStatus.SelectedValue =
                "Pending";

                txtAdvance.Text = "0";

                txtAdvance.Enabled = false;

                txtFinalDate.Enabled = false;

                LoadParty();
                LoadBroker();
                LoadProduct();

                // Varieties depend on the product, so the list starts with only the placeholder
                // until ddlProduct_SelectedIndexChanged or Edit calls LoadVariety.
                ddlVariety.Items.Clear();
                ddlVariety.Items.Insert(
                0,
                new ListItem("--Select--", "0"));

                // Grid is bound after the lookups, but LoadDeals does not depend on them.
                LoadDeals();
            }
        }

        // PARTY
        private void LoadParty()
        {
            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                // Fill opens and closes the connection itself when it is closed, so no explicit
                // Open is needed here.
                SqlDataAdapter da =
                new SqlDataAdapter(
@"SELECT
    PartyId,
    PartyName
FROM PartyMaster
ORDER BY PartyName",
                cn);

                DataTable dt =
                new DataTable();

                da.Fill(dt);

                ddlParty.DataSource = dt;
                ddlParty.DataTextField =
                "PartyName";

                ddlParty.DataValueField =
                "PartyId";

                ddlParty.DataBind();

                // Inserted after DataBind because binding replaces the items; the "0" value is the
                // sentinel the handlers and Clear use to mean nothing is chosen.
                ddlParty.Items.Insert(
                0,
                new ListItem(
                "--Select--",
                "0"));
            }
        }

        // BROKER
        private void LoadBroker()
        {
            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                // Same pattern as LoadParty: bind names and ids, then put the "0" placeholder
                // first.
                SqlDataAdapter da =
                new SqlDataAdapter(
@"SELECT
    BrokerId,
    BrokerName
FROM BrokerMaster
ORDER BY BrokerName",
                cn);

                DataTable dt =
                new DataTable();

                da.Fill(dt);

                ddlBroker.DataSource = dt;
                ddlBroker.DataTextField =
                "BrokerName";

                ddlBroker.DataValueField =
                "BrokerId";

                ddlBroker.DataBind();

                ddlBroker.Items.Insert(
                0,
                new ListItem(
                "--Select--",
                "0"));
            }
        }

        // PRODUCT
        private void LoadProduct()
        {
            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                // Same pattern as LoadParty for products; a product's id becomes the filter passed
                // to LoadVariety.
                SqlDataAdapter da =
                new SqlDataAdapter(
@"SELECT
    ProductId,
    ProductName
FROM ProductMaster
ORDER BY ProductName",
                cn);

                DataTable dt =
                new DataTable();

                da.Fill(dt);

                ddlProduct.DataSource = dt;
                ddlProduct.DataTextField =
                "ProductName";

                ddlProduct.DataValueField =
                "ProductId";

                ddlProduct.DataBind();

                ddlProduct.Items.Insert(
                0,
                new ListItem(
                "--Select--",
                "0"));
            }
        }

        // VARIETY
        private void LoadVariety(
        int productId)
        {
            // Fills the variety list with only the varieties whose ProductId matches the given id,
            // sorted by name, and puts the "0" placeholder first; an id with no varieties leaves
            // just the placeholder.
            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                SqlDataAdapter da =
                new SqlDataAdapter(
@"SELECT
    VarietyId,
    VarietyName
FROM VarietyMaster
WHERE ProductId=@ProductId
ORDER BY VarietyName",
                cn);

                da.SelectCommand.Parameters
                .AddWithValue(
                "@ProductId",
                productId);

                DataTable dt =
                new DataTable();

                da.Fill(dt);

                ddlVariety.DataSource = dt;
                ddlVariety.DataTextField =
                "VarietyName";

                ddlVariety.DataValueField =
                "VarietyId";

                ddlVariety.DataBind();

                ddlVariety.Items.Insert(
                0,
                new ListItem(
                "--Select--",
                "0"));
            }
        }

        // PARTY CHANGE
        protected void ddlParty_SelectedIndexChanged(
        object sender,
        EventArgs e)
        {
            // The placeholder has no row to look up, so the party type box is just emptied.
            if (ddlParty.SelectedValue == "0")
            {
                txtPartyType.Text = "";
                return;
            }

            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                SqlCommand cmd =
                new SqlCommand(
@"SELECT
    PartyType
FROM PartyMaster
WHERE PartyId=@PartyId",
                cn);

                cmd.Parameters.AddWithValue(
                "@PartyId",
                ddlParty.SelectedValue);

                cn.Open();

                // ExecuteScalar returns null when no row matches, and a NULL PartyType comes back
                // as DBNull whose ToString is empty, so both cases leave the box empty.
                object val =
                cmd.ExecuteScalar();

                if (val != null)
                {
                    txtPartyType.Text =
                    val.ToString();
                }
                else
                {
                    txtPartyType.Text = "";
                }
            }
        }

        // PRODUCT CHANGE
        protected void ddlProduct_SelectedIndexChanged(
        object sender,
        EventArgs e)
        {
            // The list is reset first so that choosing the placeholder product leaves only the
            // placeholder and no varieties from the earlier product remain.
            ddlVariety.Items.Clear();

            ddlVariety.Items.Insert(
            0,
            new ListItem(
            "--Select--",
            "0"));

            if (ddlProduct.SelectedValue != "0")
            {
                // SelectedValue is a non-zero id here because it comes from ProductId values bound
                // in LoadProduct.
                LoadVariety(
                Convert.ToInt32(
                ddlProduct.SelectedValue));
            }
        }

        // STATUS CHANGE
        protected void ddlStatus_SelectedIndexChanged(
        object sender,
        EventArgs e)
        {
            // Only the exact value "Final" unlocks the advance and final-date boxes; every other
            // status clears advance to 0 and puts the final date back to today.
            if (ddlStatus.SelectedValue == "Final")
            {
                txtAdvance.Enabled = true;
                txtFinalDate.Enabled = true;
            }
            else
            {
                txtAdvance.Text = "0";
                txtAdvance.Enabled = false;

                txtFinalDate.Enabled = false;

                txtFinalDate.Text =
                DateTime.Now
                .ToString("yyyy-MM-dd");
            }
        }

        // SAVE
        protected void btnSave_Click(
        object sender,
        EventArgs e)
        {
            try
            {
                using (SqlConnection cn =
                new SqlConnection(cs))
                {
                    SqlCommand cmd;

                    // An empty hidden id means a new deal (INSERT with CreatedDate from
                    // GETDATE()); a value set by Edit means an UPDATE of that DealId, which leaves
                    // CreatedDate as stored.
                    if (hfDealId.Value != "")
                    {
                        cmd =
                        new SqlCommand(
@"UPDATE TradingDeal SET

DealDate=@DealDate,
PartyId=@PartyId,
BrokerId=@BrokerId,
ProductId=@ProductId,
VarietyId=@VarietyId,
PartyType=@PartyType,

GrossWeight=@GrossWeight,
NetWeight=@NetWeight,
TotalBags=@TotalBags,

Rate=@Rate,
MoisturePercent=@MoisturePercent,

AdvanceAmount=@AdvanceAmount,

ReceiveType=@ReceiveType,

DealStatus=@DealStatus,

FinalDealDate=@FinalDealDate,

ExpectedFinalDate=@ExpectedFinalDate,

Remarks=@Remarks

WHERE DealId=@DealId",
                        cn);

                        cmd.Parameters.AddWithValue(
                        "@DealId",
                        hfDealId.Value);
                    }
                    else
                    {
                        cmd =
                        new SqlCommand(
@"INSERT INTO TradingDeal
(
    DealDate,
    PartyId,
    BrokerId,
    ProductId,
    VarietyId,
    PartyType,

    GrossWeight,
    NetWeight,
    TotalBags,

    Rate,
    MoisturePercent,

    AdvanceAmount,

    ReceiveType,

    DealStatus,

    ExpectedFinalDate,

    FinalDealDate,

    Remarks,

    CreatedDate
)

VALUES
(
    @DealDate,
    @PartyId,
    @BrokerId,
    @ProductId,
    @VarietyId,
    @PartyType,

    @GrossWeight,
    @NetWeight,
    @TotalBags,

    @Rate,
    @MoisturePercent,

    @AdvanceAmount,

    @ReceiveType,

    @DealStatus,

    @ExpectedFinalDate,

    @FinalDealDate,

    @Remarks,

    GETDATE()
)",
cn);
                    }

                    // Numbers that fail to parse are stored as 0, for example bags "abc" or an
                    // empty weight box become 0 instead of stopping the save.
                    int bags =
                    int.TryParse(
                    txtBags.Text,
                    out int b) ? b : 0;

                    decimal gross =
                    decimal.TryParse(
                    txtGrossWeight.Text,
                    out decimal g) ? g : 0;

                    decimal net =
                    decimal.TryParse(
                    txtNetWeight.Text,
                    out decimal n) ? n : 0;

                    decimal rate =
                    decimal.TryParse(
                    txtRate.Text,
                    out decimal r) ? r : 0;

                    decimal moisture =
                    decimal.TryParse(
                    txtMoisture.Text,
                    out decimal m) ? m : 0;

                    // Advance is read only for Final deals, so any other status always stores 0
                    // whatever the box holds.
                    decimal advance = 0;

                    if (ddlStatus.SelectedValue
                    == "Final")
                    {
                        advance =
                        decimal.TryParse(
                        txtAdvance.Text,
                        out decimal a) ? a : 0;
                    }

                    // Convert.ToDateTime throws on empty or unreadable date text; the catch below
                    // turns that into an alert and nothing is written.
                    cmd.Parameters.AddWithValue(
                    "@DealDate",
                    Convert.ToDateTime(
                    txtDealDate.Text));

                    cmd.Parameters.AddWithValue(
                    "@ExpectedFinalDate",
                    Convert.ToDateTime(
                    txtExpectedFinalDate.Text));

                    // Dropdown values go in as strings; if a placeholder is still selected, "0" is
                    // sent as the id.
                    cmd.Parameters.AddWithValue(
                    "@PartyId",
                    ddlParty.SelectedValue);

                    cmd.Parameters.AddWithValue(
                    "@BrokerId",
                    ddlBroker.SelectedValue);

                    cmd.Parameters.AddWithValue(
                    "@ProductId",
                    ddlProduct.SelectedValue);

                    cmd.Parameters.AddWithValue(
                    "@VarietyId",
                    ddlVariety.SelectedValue);

                    cmd.Parameters.AddWithValue(
                    "@PartyType",
                    txtPartyType.Text);

                    cmd.Parameters.AddWithValue(
                    "@GrossWeight",
                    gross);

                    cmd.Parameters.AddWithValue(
                    "@NetWeight",
                    net);

                    cmd.Parameters.AddWithValue(
                    "@TotalBags",
                    bags);

                    cmd.Parameters.AddWithValue(
                    "@Rate",
                    rate);

                    cmd.Parameters.AddWithValue(
                    "@MoisturePercent",
                    moisture);

                    cmd.Parameters.AddWithValue(
                    "@AdvanceAmount",
                    advance);

                    cmd.Parameters.AddWithValue(
                    "@ReceiveType",
                    ddlReceiveType.SelectedValue);

                    cmd.Parameters.AddWithValue(
                    "@DealStatus",
                    ddlStatus.SelectedValue);

                    // Non-Final deals store NULL as the final date, so the textbox's default of
                    // today is never saved for them.
                    if (ddlStatus.SelectedValue
                    == "Final")
                    {
                        cmd.Parameters.AddWithValue(
                        "@FinalDealDate",
                        Convert.ToDateTime(
                        txtFinalDate.Text));
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue(
                        "@FinalDealDate",
                        DBNull.Value);
                    }

                    cmd.Parameters.AddWithValue(
                    "@Remarks",
                    txtRemarks.Text);

                    cn.Open();
                    cmd.ExecuteNonQuery();

                    // The insert-or-update message is chosen before Clear empties the hidden id,
                    // which would otherwise make every save report as new.
                    if (hfDealId.Value != "")
                    {
                        ShowMsg(
                        "Deal Updated Successfully ✅");
                    }
                    else
                    {
                        ShowMsg(
                        "Deal Saved Successfully ✅");
                    }

                    // Rebinding before Clear shows the new or changed row, and Clear then prepares
                    // the form for another new deal.
                    LoadDeals();
                    Clear();
                }
            }
            catch (Exception ex)
            {
                // Any failure from parsing, connecting or executing is shown as an alert; the form
                // keeps its values so they can be corrected and saved again.
                ShowMsg(ex.Message);
            }
        }

        // LOAD GRID
        private void LoadDeals()
        {
            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                // Inner joins mean a deal appears only when its party, product and variety rows
                // all exist, so a deal saved with variety id 0 has no matching row and is left
                // out; newest DealId comes first.
                SqlDataAdapter da =
                new SqlDataAdapter(
@"SELECT
    d.DealId,

    d.DealDate,

    d.ExpectedFinalDate,

    p.PartyName,

    pm.ProductName,

    vm.VarietyName,

    d.TotalBags,

    d.NetWeight,

    d.Rate,

    d.DealStatus,

    d.FinalDealDate

FROM TradingDeal d

INNER JOIN PartyMaster p
ON d.PartyId = p.PartyId

INNER JOIN ProductMaster pm
ON d.ProductId = pm.ProductId

INNER JOIN VarietyMaster vm
ON d.VarietyId = vm.VarietyId

ORDER BY d.DealId DESC",
cn);

                DataTable dt =
                new DataTable();

                da.Fill(dt);

                gvDeals.DataSource = dt;
                gvDeals.DataBind();
            }
        }

        // EDIT
        protected void btnEdit_Click(
        object sender,
        EventArgs e)
        {
            // The button's CommandArgument carries the DealId of the grid row that was clicked.
            Button btn =
            (Button)sender;

            int id =
            Convert.ToInt32(
            btn.CommandArgument);

            // Set before loading so the next Save runs an UPDATE on this deal.
            hfDealId.Value =
            id.ToString();

            using (SqlConnection cn =
            new SqlConnection(cs))
            {
                SqlCommand cmd =
                new SqlCommand(
@"SELECT *
FROM TradingDeal
WHERE DealId=@DealId",
                cn);

                cmd.Parameters.AddWithValue(
                "@DealId",
                id);

                cn.Open();

                SqlDataReader dr =
                cmd.ExecuteReader();

                if (dr.Read())
                {
                    txtDealDate.Text =
                    Convert.ToDateTime(
                    dr["DealDate"])
                    .ToString("yyyy-MM-dd");

                    // When the stored expected date is NULL the box keeps whatever it already
                    // showed.
                    if(dr["ExpectedFinalDate"]
                    != DBNull.Value)
                    {
                        txtExpectedFinalDate.Text =
                        Convert.ToDateTime(
                        dr["ExpectedFinalDate"])
                        .ToString(
                        "yyyy-MM-dd");
                    }

                    ddlParty.SelectedValue =
                    dr["PartyId"].ToString();

                    // Called directly with null arguments to fill the party type box for the
                    // chosen party; the handler does not use its arguments.
                    ddlParty_SelectedIndexChanged(
                    null,
                    null);

                    ddlBroker.SelectedValue =
                    dr["BrokerId"].ToString();

                    ddlProduct.SelectedValue =
                    dr["ProductId"].ToString();

                    // Varieties are loaded for the stored product before the variety is selected,
                    // so the stored VarietyId is one of the list's items.
                    LoadVariety(
                    Convert.ToInt32(
                    dr["ProductId"]));

                    ddlVariety.SelectedValue =
                    dr["VarietyId"].ToString();

                    txtBags.Text =
                    dr["TotalBags"]
                    .ToString();

                    txtGrossWeight.Text =
                    dr["GrossWeight"]
                    .ToString();

                    txtNetWeight.Text =
                    dr["NetWeight"]
                    .ToString();

                    txtRate.Text =
                    dr["Rate"]
                    .ToString();

                    txtMoisture.Text =
                    dr["MoisturePercent"]
                    .ToString();

                    txtAdvance.Text =
                    dr["AdvanceAmount"]
                    .ToString();

                    ddlReceiveType.SelectedValue =
                    dr["ReceiveType"]
                    .ToString();

                    ddlStatus.SelectedValue =
                    dr["DealStatus"]
                    .ToString();

                    cmd.Parameters.AddWithValue(
                    "@ExpectedFinalDate",
                    Convert.ToDateTime(txtExpectedFinalDate.Text));



                    // Runs after the status is set so the boxes are enabled or disabled to match
                    // it; for a non-Final deal it also resets the advance shown to 0 and the final
                    // date to today.
                    ddlStatus_SelectedIndexChanged(
                    null,
                    null);

                    // Applied after the status handler so a stored final date replaces the today
                    // value the handler may have written.
                    if(dr["FinalDealDate"]
                    != DBNull.Value)
                    {
                        txtFinalDate.Text =
                        Convert.ToDateTime(
                        dr["FinalDealDate"])
                        .ToString(
                        "yyyy-MM-dd");
                    }

                    txtRemarks.Text =
                    dr["Remarks"]
                    .ToString();
                }
            }
        }

        // CLEAR
        private void Clear()
        {
            // An empty hidden id makes the next Save insert rather than update.
            hfDealId.Value = "";

            ddlParty.SelectedIndex = 0;

            ddlBroker.SelectedIndex = 0;

            ddlProduct.SelectedIndex = 0;

            ddlVariety.Items.Clear();

            ddlVariety.Items.Insert(
            0,
            new ListItem(
            "--Select--",
            "0"));

            txtPartyType.Text = "";

            txtBags.Text = "";

            txtGrossWeight.Text = "";

            txtNetWeight.Text = "";

            txtRate.Text = "";

            txtMoisture.Text = "";

            txtAdvance.Text = "0";

            txtRemarks.Text = "";

            // Resets to the same defaults as the first page load: Pending status, advance 0 and
            // locked, and dates of today, today plus 2 and today.
            ddlStatus.SelectedValue = "Pending";

            ddlReceiveType.SelectedIndex = 0;

            txtAdvance.Enabled = false;

            txtFinalDate.Enabled = false;

            txtDealDate.Text =
            DateTime.Now
            .ToString("yyyy-MM-dd");

            txtExpectedFinalDate.Text =
            DateTime.Now.AddDays(2)
            .ToString("yyyy-MM-dd");

            txtFinalDate.Text =
            DateTime.Now
            .ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Empties the form and drops any deal loaded by Edit without saving.
        /// </summary>
        protected void btnClear_Click(
        object sender,
        EventArgs e)
        {
            Clear();
        }

        private void ShowMsg(
        string msg)
        {
            // JavaScriptStringEncode escapes quotes and line breaks so the message can sit inside
            // the single-quoted alert; the fixed key "msg" lets only one such script be registered
            // per response.
            ScriptManager.RegisterStartupScript(
            this,
            this.GetType(),
            "msg",
            "alert('" +
            HttpUtility.JavaScriptStringEncode(msg) +
            "')",
            true);
        }
    }
}
