/*
 * Prints a voucher for the PartyTransaction row named by the id query value, filling labels with
 * its party, date, amount, mode and remarks. It also counts prints: the copy label is chosen from
 * the PrintCount stored before this view, then PrintCount is incremented and LastPrintedDate is
 * set, so each load counts as one print.
 */
using System;


using System.Data.SqlClient;

using System.Configuration;

using System.Web;

using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public class PaymentSlip
        : System.Web.UI.Page
    {
        protected Label lblCopyType;
        protected Label lblVoucherNo;
        protected Label lblDate;
        protected Label lblParty;
        protected Label lblAmount;
        protected Label lblMode;
        protected Label lblRemarks;
        protected Label lblPrintedBy;

        string cs = ConfigurationManager
        .ConnectionStrings["DBCS"]
        .ConnectionString;

        protected void Page_Load(
            object sender,
            EventArgs e)
        {
            // This check also guarantees that Session["UserName"] is set for lblPrintedBy below.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                LoadSlip();
            }
        }

        void LoadSlip()
        {
            // A missing id converts to 0, which matches no row, so the labels stay empty and the
            // print update changes nothing; a non-numeric id throws.
            int id =
                Convert.ToInt32(
                Request.QueryString["id"]);

            using (
                SqlConnection con =
                new SqlConnection(cs))
            {
                string qry = @"

SELECT
    PT.*,
    PM.PartyName
FROM PartyTransaction PT
INNER JOIN PartyMaster PM
ON PT.PartyId=PM.PartyId
WHERE PT.TransactionId=@Id";

                SqlCommand cmd =
                    new SqlCommand(qry, con);

                cmd.Parameters.AddWithValue(
                    "@Id",
                    id);

                con.Open();

                SqlDataReader dr =
                    cmd.ExecuteReader();

                if (dr.Read())
                {
                    lblVoucherNo.Text =
                        dr["TransactionId"]
                        .ToString();

                    lblDate.Text =
                        Convert.ToDateTime(
                        dr["TransactionDate"])
                        .ToString("dd-MM-yyyy");

                    // Party name and remarks are HTML-encoded before they go into the labels.
                    lblParty.Text =
                        HttpUtility.HtmlEncode(dr["PartyName"]
                        .ToString());

                    lblAmount.Text =
                        Convert.ToDecimal(
                        dr["Amount"])
                        .ToString("N2");

                    lblMode.Text =
                        dr["PaymentMode"]
                        .ToString();

                    lblRemarks.Text =
                        HttpUtility.HtmlEncode(dr["Remarks"]
                        .ToString());

                    lblPrintedBy.Text =
                        Session["UserName"]
                        .ToString();

                    // ORIGINAL / DUPLICATE


                    int printCount =
                    dr["PrintCount"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(
                    dr["PrintCount"]);

                    bool isModified =
                    dr["IsModified"] != DBNull.Value
                    && Convert.ToBoolean(
                    dr["IsModified"]);

                    // IsModified takes precedence over the count. Otherwise the count from before
                    // this load decides: 0 gives ORIGINAL, so the first view is ORIGINAL and,
                    // after the increment to 1, every later view is DUPLICATE.
                    if (isModified)
                    {
                        lblCopyType.Text =
                        "MODIFIED SLIP";
                    }
                    else if (printCount == 0)
                    {
                        lblCopyType.Text =
                        "ORIGINAL";
                    }
                    else
                    {
                        lblCopyType.Text =
                        "DUPLICATE";
                    }

                }

                // The reader must be closed before another command runs on the same connection.
                dr.Close();

                // UPDATE PRINT COUNT

                SqlCommand upd =
                new SqlCommand(@"
UPDATE PartyTransaction
SET
PrintCount=
ISNULL(PrintCount,0)+1,
LastPrintedDate=GETDATE()
WHERE TransactionId=@Id", con);

                upd.Parameters.AddWithValue(
                "@Id",
                id);

                // Runs even when no row was read; with no match it updates nothing.
                upd.ExecuteNonQuery();
            }
        }

    }
}
