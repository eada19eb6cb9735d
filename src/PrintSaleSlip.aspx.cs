/*
 * Renders a printable sale slip for the SaleEntry whose id comes in the query string, and only for
 * a session with a logged-in user. LoadSlip runs two queries on one open connection. The first
 * fetches the SaleDetails lines joined to product names, binds them to gvPrint with an added
 * formatted-weight column, and sums their weight and amount. The second reads the SaleEntry header
 * into labels. Where a stored total is null or zero, the code falls back to figures derived from
 * those sums, the bag count or a rate, and ConvertDecimalToDesiFormat turns each decimal weight
 * into a whole=hundredths string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.UI;

namespace RiceMillManagement
{
    public partial class PrintSaleSlip : System.Web.UI.Page
    {
        /// <summary>
        /// Connection string named DBCS, read from configuration whenever the page object is
        /// created; both queries in LoadSlip use it.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a UserName in session the request goes to the login page, and the return
            // makes sure nothing is loaded.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            int id;
            // The slip loads only on the first request and only when id parses as an int;
            // otherwise the labels keep whatever the markup gives them.
            if (!IsPostBack && Request.QueryString["id"] != null && int.TryParse(Request.QueryString["id"], out id))
            {
                LoadSlip(id);
            }
        }

        /// <summary>
        /// Splits a weight into its whole part and its hundredths, joined by '='. Null, DBNull and
        /// zero give 0=00. For 12.345, totalDec is 1234.5 and mds is 12. kgs is Math.Round(34.5),
        /// which rounds half to even and gives 34, so the result is 12=34.
        /// </summary>
        private string ConvertDecimalToDesiFormat(object weightObj)
        {
            if (weightObj == DBNull.Value || weightObj == null)
                return "0=00";

            decimal fullWeight = Convert.ToDecimal(weightObj);
            if (fullWeight == 0) return "0=00";

            decimal totalDec = fullWeight * 100;
            int mds = (int)(totalDec / 100);
            int kgs = (int)Math.Round(totalDec % 100);

            // Rounding can push the hundredths to 100. For example, 12.996 gives 1299.6 and kgs of
            // 100, and the carry turns that into 13=00.
            if (kgs >= 100)
            {
                mds += 1;
                kgs -= 100;
            }

            return mds.ToString() + "=" + kgs.ToString("00");
        }

        private void LoadSlip(int id)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // Inner join, so detail lines whose ProductId has no ProductMaster row are left
                // out of both the grid and the sums.
                SqlCommand cmd = new SqlCommand(@"
                    SELECT pm.ProductName AS Product, 
                           sd.NoOfBags, 
                           sd.Weight, 
                           sd.Rate, 
                           sd.TotalAmount 
                    FROM SaleDetails sd
                    INNER JOIN ProductMaster pm ON sd.ProductId = pm.ProductId
                    WHERE sd.EntryId = @id", con);
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dtItems = new DataTable();
                // Fill uses the connection already opened above and leaves it open for the header
                // query.
                da.Fill(dtItems);

                decimal totalWeight = 0;
                decimal totalItemsAmt = 0;

                // The column is added after Fill so each fetched row can carry the formatted
                // weight next to its raw Weight value.
                dtItems.Columns.Add("WeightFormat", typeof(string));

                // The sums count a null weight or amount as zero, and they are the fallbacks for
                // net weight and gross amount below.
                foreach (DataRow row in dtItems.Rows)
                {
                    decimal w = (row["Weight"] != DBNull.Value) ? Convert.ToDecimal(row["Weight"]) : 0m;
                    decimal a = (row["TotalAmount"] != DBNull.Value) ? Convert.ToDecimal(row["TotalAmount"]) : 0m;
                    totalWeight += w;
                    totalItemsAmt += a;
                    row["WeightFormat"] = ConvertDecimalToDesiFormat(row["Weight"]);
                }

                gvPrint.DataSource = dtItems;
                gvPrint.DataBind();

                // Left joins keep entries that have no matching party or broker, putting fixed
                // text in place of the missing names.
                SqlCommand cmd2 = new SqlCommand(@"
                    SELECT e.*, 
                           ISNULL(p.PartyName, 'Direct Cash/Trader') AS PartyName, 
                           ISNULL(e.PartyType, '-') AS PartyTypeName, 
                           ISNULL(b.BrokerName, '-') AS BrokerName
                    FROM SaleEntry e
                    LEFT JOIN PartyMaster p ON e.PartyId = p.PartyId
                    LEFT JOIN BrokerMaster b ON e.BrokerId = b.BrokerId
                    WHERE e.EntryId = @id", con);
                cmd2.Parameters.Add("@id", SqlDbType.Int).Value = id;

                SqlDataReader dr = cmd2.ExecuteReader();
                // Only the first matching row is used. If none exists, the header labels are left
                // untouched even though the grid is already bound.
                if (dr.Read())
                {
                    lblSlipNo.Text = dr["EntryId"].ToString();
                    lblDate.Text = dr["EntryDate"] == DBNull.Value ? "-" : Convert.ToDateTime(dr["EntryDate"]).ToString("dd-MM-yyyy");
                    // Label.Text is written into the page as is, so free-text fields are
                    // HTML-encoded first.
                    lblParty.Text = HttpUtility.HtmlEncode(dr["PartyName"].ToString());
                    lblType.Text = dr["PartyTypeName"].ToString();
                    lblBroker.Text = HttpUtility.HtmlEncode(dr["BrokerName"].ToString());
                    lblVehicle.Text = dr["VehicleNo"] == DBNull.Value ? "-" : HttpUtility.HtmlEncode(dr["VehicleNo"].ToString());
                    lblRTS.Text = dr["RTSNo"] == DBNull.Value ? "-" : HttpUtility.HtmlEncode(dr["RTSNo"].ToString());

                    int totalBags = (dr["TotalBags"] != DBNull.Value) ? Convert.ToInt32(dr["TotalBags"]) : 0;
                    lblTotalBags.Text = totalBags.ToString();

                    lblGrossWeight.Text = ConvertDecimalToDesiFormat(dr["GrossWeight"]);

                    decimal bardanaKg = (dr["BardanaKg"] != DBNull.Value) ? Convert.ToDecimal(dr["BardanaKg"]) : 0m;
                    decimal dharmkata = (dr["DharmkataDeduction"] != DBNull.Value) ? Convert.ToDecimal(dr["DharmkataDeduction"]) : 0m;
                    // Format "0" shows whole kilograms; the total deduction adds the two unrounded
                    // values and is formatted the same way.
                    lblBardanaKg.Text = bardanaKg.ToString("0");
                    lblDharmkata.Text = dharmkata.ToString("0");
                    lblTotalDeduction.Text = (bardanaKg + dharmkata).ToString("0");

                    decimal weight = (dr["NetWeight"] != DBNull.Value) ? Convert.ToDecimal(dr["NetWeight"]) : 0m;
                    // A null or zero stored net weight is replaced by the sum of the line weights.
                    // This value also drives the brokerage fallback.
                    if (weight == 0) weight = totalWeight;
                    lblNetWeight.Text = ConvertDecimalToDesiFormat(weight);

                    lblJootBags.Text = dr["JootBags"] == DBNull.Value ? "0" : dr["JootBags"].ToString();
                    lblPlasticBags.Text = dr["PlasticBags"] == DBNull.Value ? "0" : dr["PlasticBags"].ToString();
                    string bardanaStatus = dr["BardanaStatus"] == DBNull.Value ? "SALE" : dr["BardanaStatus"].ToString();
                    lblStatus.Text = bardanaStatus;

                    lblRate.Text = "Multi-Product Summary";

                    decimal gross = (dr["GrossAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["GrossAmount"]) : 0m;
                    // A null or zero stored gross is replaced by the sum of the line amounts, and
                    // every deduction below works from it.
                    if (gross == 0) gross = totalItemsAmt;

                    lblGross.Text = gross.ToString("N0");

                    decimal mAmt = (dr["MoistureAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["MoistureAmount"]) : 0m;
                    lblMoistureAmt.Text = mAmt.ToString("N0");

                    decimal hAmt = (dr["HamaliAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["HamaliAmount"]) : 0m;
                    // The hamali fallback is 4 per bag, so 120 bags give 480. A null TotalBags
                    // counts as 0 and gives 0.
                    if (hAmt == 0) hAmt = totalBags * 4m;
                    lblHamali.Text = Math.Round(hAmt, 0).ToString("N0");

                    decimal dharmkataAmt = (dr["DharmkataAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["DharmkataAmount"]) : 0m;
                    lblDharmkataAmt.Text = dharmkataAmt.ToString("N0");

                    decimal discount = (dr["DiscountAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["DiscountAmount"]) : 0m;
                    // The percentage applies only when no discount amount is stored; a gross of
                    // 50,000 at 1 percent gives 500.
                    if (discount == 0)
                    {
                        decimal dPct = (dr["DiscountPercent"] != DBNull.Value) ? Convert.ToDecimal(dr["DiscountPercent"]) : 0m;
                        if (dPct > 0)
                        {
                            discount = gross * dPct / 100m;
                        }
                    }
                    lblDiscount.Text = Math.Round(discount, 0).ToString("N0");

                    decimal advance = (dr["AdvancePayment"] != DBNull.Value) ? Convert.ToDecimal(dr["AdvancePayment"]) : 0m;
                    lblAdvance.Text = advance.ToString("N0");

                    decimal brokerageAmt = (dr["BrokerageAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["BrokerageAmount"]) : 0m;
                    // A zero stored brokerage is recomputed as net weight times the Brokerage
                    // rate, which defaults to 3 only when null. For example, 12.5 × 3 = 37.5,
                    // shown as 38 because Math.Round rounds halves to even.
                    if (brokerageAmt == 0)
                    {
                        decimal brokerageRate = (dr["Brokerage"] != DBNull.Value) ? Convert.ToDecimal(dr["Brokerage"]) : 3m;
                        brokerageAmt = weight * brokerageRate;
                    }
                    lblBrokerage.Text = Math.Round(brokerageAmt, 0).ToString("N0");

                    decimal buyBagsAmt = (dr["BuyBagsTotalAmt"] != DBNull.Value) ? Convert.ToDecimal(dr["BuyBagsTotalAmt"]) : 0m;
                    lblBuyBagsAmt.Text = buyBagsAmt.ToString("N0");

                    decimal finalAmt = (dr["FinalAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["FinalAmount"]) : 0m;
                    // A stored final amount that is zero or equal to gross is rebuilt from its
                    // parts. Gross 50,000 less hamali 480, dharmkata 100, moisture 0, discount
                    // 500, advance 10,000 and brokerage 38, plus buy-bags 200, gives 39,082.
                    if (finalAmt == 0 || finalAmt == gross)
                    {
                        finalAmt = gross - hAmt - dharmkataAmt - mAmt - discount - advance - brokerageAmt + buyBagsAmt;
                    }
                    // A zero or negative result is shown as 0.
                    lblFinalAmount.Text = finalAmt > 0 ? Math.Round(finalAmt, 0).ToString("N0") : "0";
                    lblNote.Text = dr["Note"] == DBNull.Value ? "-" : HttpUtility.HtmlEncode(dr["Note"].ToString());
                }
                // The reader is closed before the using block disposes the connection.
                dr.Close();
            }
        }
    }
}
