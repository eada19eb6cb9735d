/*
 * Shows, for every party whose name contains the search text, a balance over an optional date
 * range, split into the LenaHai and DenaHai columns of a grid. LoadOutstanding runs the query on
 * first load and on each search, binds the grid and fills the count and total labels. While the
 * grid binds, gvOutstanding_RowDataBound adds each data row into the two page fields, writes the
 * sums into the footer, and makes every data row open that party's ledger page. The Excel button
 * re-renders the same grid as an .xls download, which works only because
 * VerifyRenderingInServerForm is overridden.
 */
using System;

using System.Data;

using System.Data.SqlClient;

using System.Configuration;

using System.Web.UI;

using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public class PartyOutstanding : System.Web.UI.Page
    {
        protected TextBox txtSearch;
        protected TextBox txtFromDate;
        protected TextBox txtToDate;
        protected Button btnSearch;
        protected Button btnExcel;
        protected Label lblTotalLena;
        protected Label lblTotalDena;
        protected Label lblPartyCount;
        protected GridView gvOutstanding;

        /// <summary>
        /// Connection string named DBCS from configuration, read once per page instance.
        /// </summary>
        string cs =
        ConfigurationManager.ConnectionStrings["DBCS"]
        .ConnectionString;

        /// <summary>
        /// Running sum of LenaHai over the data rows bound so far: LoadOutstanding zeroes it and
        /// RowDataBound adds to it, so the footer shows the total for the current bind only.
        /// </summary>
        decimal totalLena = 0;

        /// <summary>
        /// Same role as totalLena, for the DenaHai column.
        /// </summary>
        decimal totalDena = 0;

        protected void Page_Load(object sender,
        EventArgs e)
        {
            // Postbacks do not re-query here; a search reloads the grid through btnSearch_Click.
            if (!IsPostBack)
            {
                LoadOutstanding();
            }
        }

        protected void gvOutstanding_RowDataBound(
            object sender,
            GridViewRowEventArgs e)
        {
            // GridView raises this event for every row, header and footer included, and binds the
            // footer after all data rows, so the footer case sees the full sums. Convert.ToDecimal
            // does not meet NULL here because the query yields 0 rather than NULL for both
            // columns.
            if (e.Row.RowType ==
                DataControlRowType.DataRow)
            {
                totalLena +=
                Convert.ToDecimal(
                DataBinder.Eval(
                e.Row.DataItem,
                "LenaHai"));

                totalDena +=
                Convert.ToDecimal(
                DataBinder.Eval(
                e.Row.DataItem,
                "DenaHai"));
            }

            if (e.Row.RowType ==
                DataControlRowType.Footer)
            {
                e.Row.Cells[0].Text =
                "Grand Total";

                e.Row.Cells[1].Text =
                totalLena.ToString("N2");

                e.Row.Cells[2].Text =
                totalDena.ToString("N2");
            }
            // ROW CLICK
            if (e.Row.RowType ==
            DataControlRowType.DataRow)
            {
                string partyId =
                DataBinder.Eval(
                e.Row.DataItem,
                "PartyId").ToString();

                // Clicking anywhere on the row navigates to the party's ledger page, passing this
                // page's name as ReturnUrl.
                e.Row.Attributes["onclick"] =
                "window.location='PartyLedger.aspx?PartyId="
                + partyId +
                "&ReturnUrl=PartyOutstanding.aspx';";

                e.Row.Style["cursor"] =
                "pointer";
            }

            // FOOTER TOTAL
            if (e.Row.RowType ==
            DataControlRowType.Footer)
            {
                // Cell 0 takes the label and cells 1 and 2 take the LenaHai and DenaHai totals,
                // formatted with N2, so 1234.5 shows as 1,234.50 in an English culture.
                e.Row.Font.Bold = true;

                e.Row.Cells[0].Text =
                "GRAND TOTAL";

                e.Row.Cells[1].Text =
                totalLena.ToString("N2");

                e.Row.Cells[2].Text =
                totalDena.ToString("N2");
            }


            // KEYBOARD EVENTS
            if (e.Row.RowType ==
            DataControlRowType.DataRow)
            {
                string partyId =
                DataBinder.Eval(
                e.Row.DataItem,
                "PartyId").ToString();

                // Exposes the party id and makes the row focusable with tabindex 0, so client
                // script can find the party of a focused row.
                e.Row.Attributes["data-partyid"] =
                partyId;

                e.Row.Attributes["tabindex"] =
                "0";

                e.Row.Style["cursor"] =
                "pointer";
            }
        }

        protected void btnExcel_Click(object sender,
        EventArgs e)
        {
            // Discards what the page has written so far and sends only the grid's HTML, labelled
            // as an Excel attachment.
            Response.Clear();

            Response.Buffer = true;

            Response.AddHeader(
            "content-disposition",
            "attachment;filename=PartyOutstanding.xls");

            Response.Charset = "";

            Response.ContentType =
            "application/vnd.ms-excel";

            System.IO.StringWriter sw =
            new System.IO.StringWriter();

            HtmlTextWriter hw =
            new HtmlTextWriter(sw);

            // Renders the grid's current rows to HTML in memory instead of to the page.
            gvOutstanding.RenderControl(hw);

            Response.Output.Write(sw.ToString());

            Response.Flush();

            // End stops the page from running further, so nothing is appended after the grid HTML.
            Response.End();
        }

        /// <summary>
        /// The base implementation throws when a control renders outside a form with runat=server,
        /// as RenderControl in btnExcel_Click does; leaving it empty lets that export render.
        /// </summary>
        public override void VerifyRenderingInServerForm(
        System.Web.UI.Control control)
        {
        }

        protected void btnSearch_Click(object sender,
        EventArgs e)
        {
            LoadOutstanding();
        }

        void LoadOutstanding()
        {
            // Zeroed before DataBind so RowDataBound's sums start fresh for this result.
            totalLena = 0;

            totalDena = 0;

            using (
            SqlConnection con =
            new SqlConnection(cs))
            {
                // Balance per party = purchases − sales + RECEIVE amounts − PAY amounts, each
                // summed within the date range and skipping rows flagged IsHidden; a missing sum
                // counts as 0. Example: purchases 1000, sales 300, RECEIVE 200, PAY 100 give 800,
                // so LenaHai 800 and DenaHai 0. A balance of −500 gives LenaHai 0 and DenaHai 500.
                // Every matching party is listed, including those at 0.
                string qry = @"

SELECT
    PartyId,
    PartyName,

    CASE
        WHEN Balance > 0 THEN Balance
        ELSE 0
    END AS LenaHai,

    CASE
        WHEN Balance < 0 THEN ABS(Balance)
        ELSE 0
    END AS DenaHai

FROM
(
    SELECT
        P.PartyId,
        P.PartyName,

        ISNULL
        (
            (
                SELECT SUM(ISNULL(FinalAmount,0))
                FROM PurchaseEntry
                WHERE PartyId = P.PartyId
                AND ISNULL(IsHidden,0)=0
                AND CAST(EntryDate AS DATE) BETWEEN @FromDate AND @ToDate
            ),0
        )

        -

        ISNULL
        (
            (
                SELECT SUM(ISNULL(FinalAmount,0))
                FROM SaleEntry
                WHERE PartyId = P.PartyId
                AND ISNULL(IsHidden,0)=0
                AND CAST(EntryDate AS DATE) BETWEEN @FromDate AND @ToDate
            ),0
        )

        +

        ISNULL
        (
            (
                SELECT SUM(ISNULL(Amount,0))
                FROM PartyTransaction
                WHERE PartyId = P.PartyId
                AND TransactionType='RECEIVE'
                AND ISNULL(IsHidden,0)=0
                AND CAST(TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate
            ),0
        )

        -

        ISNULL
        (
            (
                SELECT SUM(ISNULL(Amount,0))
                FROM PartyTransaction
                WHERE PartyId = P.PartyId
                AND TransactionType='PAY'
                AND ISNULL(IsHidden,0)=0
                AND CAST(TransactionDate AS DATE) BETWEEN @FromDate AND @ToDate
            ),0
        )

        AS Balance

    FROM PartyMaster P
WHERE P.PartyName LIKE '%' + @PartyName + '%'
) X
ORDER BY PartyName";

                SqlDataAdapter da =
                new SqlDataAdapter(qry, con);

                // The trimmed text sits inside LIKE '%…%', so names containing it match; an empty
                // box matches every non-null name.
                da.SelectCommand.Parameters.AddWithValue(
                    "@PartyName",
                    txtSearch.Text.Trim()
                );

                // the period the user asked for; an empty box leaves that end open
                da.SelectCommand.Parameters.AddWithValue("@FromDate",
                    DateTime.TryParse(txtFromDate.Text, out DateTime fromDate) ? fromDate : new DateTime(1900, 1, 1));
                // CAST(... AS DATE) drops the time of day from the stored dates, so a row from any
                // time on the To day still falls inside BETWEEN.
                da.SelectCommand.Parameters.AddWithValue("@ToDate",
                    DateTime.TryParse(txtToDate.Text, out DateTime toDate) ? toDate : new DateTime(9999, 12, 31));

                DataTable dt = new DataTable();

                da.Fill(dt);

                gvOutstanding.DataSource = dt;
                gvOutstanding.DataBind();

                // Counts every listed party, including those whose balance is zero.
                lblPartyCount.Text =
                    dt.Rows.Count.ToString();

                // Compute sums straight from the table, and the result is shown unformatted,
                // unlike the N2 footer; with no rows SUM returns DBNull, which shows as an empty
                // label.
                lblTotalLena.Text =
                    dt.Compute(
                        "SUM(LenaHai)", ""
                    ).ToString();

                lblTotalDena.Text =
                    dt.Compute(
                        "SUM(DenaHai)", ""
                    ).ToString();
            }
        }
    }
}
