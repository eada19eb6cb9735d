/*
 * Renders a printable purchase slip for the PurchaseEntry id in the query string, with the same
 * two-query pattern as the sale slip. It binds the PurchaseDetails lines to gvPrint while summing
 * weight and amount, then fills the entry header into labels. It supplies more fallbacks than the
 * sale slip when stored values are missing. These are bardana kilograms estimated from bag counts
 * and party type, a fixed dharmkata deduction, a default hamali rate, a brokerage rate scaled by
 * 100, and a default bag count. Its weight formatter reaches the same whole=hundredths result by
 * truncating and then scaling the fraction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web;
namespace RiceMillManagement
{
    public partial class PrintSlip : System.Web.UI.Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack && Request.QueryString["id"] != null)
            {
                // The id is converted directly, so a non-numeric id raises a FormatException
                // instead of being skipped.
                int id = Convert.ToInt32(Request.QueryString["id"]);
                LoadSlip(id);
            }
        }

        /// <summary>
        /// Returns the truncated whole part, '=', then the fraction times 100 rounded to two
        /// digits. For example, 7.456 gives 7 and Round(45.6) = 46, so 7=46, while 7.996 carries to
        /// 8=00.
        /// </summary>
        private string ConvertDecimalToDesiFormat(object weightObj)
        {
            if (weightObj == DBNull.Value || weightObj == null)
                return "0=00";

            decimal fullWeight = Convert.ToDecimal(weightObj);
            if (fullWeight == 0) return "0=00";

            int mds = (int)System.Math.Truncate(fullWeight);
            int kgs = (int)Math.Round((fullWeight - mds) * 100);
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
                // Product is read straight from PurchaseDetails, with no ProductMaster join.
                SqlCommand cmd = new SqlCommand(@"
            SELECT Product, NoOfBags, Weight, Rate, TotalAmount 
            FROM PurchaseDetails 
            WHERE EntryId = @id", con);
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dtItems = new DataTable();
                da.Fill(dtItems);

                decimal totalWeight = 0;
                decimal totalItemsAmt = 0;

                dtItems.Columns.Add("WeightFormat", typeof(string));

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

                // The party join is inner, so an entry whose PartyId matches no PartyMaster row
                // yields no header row; the broker join stays optional.
                SqlCommand cmd2 = new SqlCommand(@"
            SELECT e.*, p.PartyName, p.PartyType, ISNULL(b.BrokerName,'-') AS BrokerName
            FROM PurchaseEntry e
            INNER JOIN PartyMaster p ON e.PartyId = p.PartyId
            LEFT JOIN BrokerMaster b ON e.BrokerId = b.BrokerId
            WHERE e.EntryId = @id", con);
                cmd2.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                SqlDataReader dr = cmd2.ExecuteReader();
                if (dr.Read())
                {
                    lblSlipNo.Text = dr["EntryId"].ToString();
                    lblDate.Text = dr["EntryDate"] == DBNull.Value ? "-" : Convert.ToDateTime(dr["EntryDate"]).ToString("dd-MM-yyyy");
                    lblParty.Text = HttpUtility.HtmlEncode(dr["PartyName"].ToString());
                    lblType.Text = dr["PartyType"] == DBNull.Value ? "-" : dr["PartyType"].ToString();
                    lblBroker.Text = HttpUtility.HtmlEncode(dr["BrokerName"].ToString());
                    lblVehicle.Text = HttpUtility.HtmlEncode(dr["VehicleNo"].ToString());
                    lblRTS.Text = HttpUtility.HtmlEncode(dr["RTSNo"].ToString());

                    // A null TotalBags is shown as 350, and that figure also feeds the hamali
                    // fallback.
                    int totalBags = (dr["TotalBags"] != DBNull.Value) ? Convert.ToInt32(dr["TotalBags"]) : 350;
                    lblTotalBags.Text = totalBags.ToString();

                    lblGrossWeight.Text = ConvertDecimalToDesiFormat(dr["GrossWeight"]);

                    decimal bardanaKg = (dr["BardanaKg"] != DBNull.Value) ? Convert.ToDecimal(dr["BardanaKg"]) : 0m;
                    decimal dharmkata = (dr["DharmkataDeduction"] != DBNull.Value) ? Convert.ToDecimal(dr["DharmkataDeduction"]) : 0m;

                    // With no stored bardana weight, it is estimated per bag. Joot bags count 0.70
                    // kg for FARMER, 0.60 for TRADER and 0.58 otherwise, including '-', plus 0.20
                    // per plastic bag, rounded. The type is upper-cased, so case doesn't matter.
                    // For a farmer, 100 joot and 50 plastic bags give 70 + 10 = 80.
                    if (bardanaKg == 0)
                    {
                        int jootBags = (dr["JootBags"] != DBNull.Value) ? Convert.ToInt32(dr["JootBags"]) : 0;
                        int plasticBags = (dr["PlasticBags"] != DBNull.Value) ? Convert.ToInt32(dr["PlasticBags"]) : 0;
                        string pType = lblType.Text.ToUpper();
                        decimal rate = (pType == "FARMER") ? 0.70m : (pType == "TRADER") ? 0.60m : 0.58m;
                        bardanaKg = Math.Round((jootBags * rate) + (plasticBags * 0.20m), 0);
                    }
                    // A zero or null dharmkata deduction becomes 60 kg.
                    if (dharmkata == 0)
                    {
                        dharmkata = 60m;
                    }

                    lblBardanaKg.Text = bardanaKg.ToString("0");
                    lblDharmkata.Text = dharmkata.ToString("0");
                    lblTotalDeduction.Text = (bardanaKg + dharmkata).ToString("0");

                    decimal weight = (dr["NetWeight"] != DBNull.Value) ? Convert.ToDecimal(dr["NetWeight"]) : 0m;
                    if (weight == 0) weight = totalWeight;
                    lblNetWeight.Text = ConvertDecimalToDesiFormat(weight);

                    decimal gross = (dr["GrossAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["GrossAmount"]) : 0m;
                    if (gross == 0) gross = totalItemsAmt;

                    lblGross.Text = gross.ToString("N0");
                    // The net amount shown here is simply the gross amount.
                    lblNetAmount.Text = gross.ToString("N0");

                    decimal hAmt = (dr["HamaliAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["HamaliAmount"]) : 0m;
                    // Hamali falls back to bags times HamaliRate, using 4 when the rate is null or
                    // zero; 350 bags × 4 = 1,400.
                    if (hAmt == 0)
                    {
                        decimal hr = (dr["HamaliRate"] != DBNull.Value) ? Convert.ToDecimal(dr["HamaliRate"]) : 4m;
                        if (hr == 0) hr = 4m;
                        hAmt = totalBags * hr;
                    }
                    lblHamali.Text = Math.Round(hAmt, 0).ToString("N0");

                    decimal brokerageAmt = (dr["BrokerageAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["BrokerageAmount"]) : 0m;
                    // The brokerage fallback scales net weight by 100 before applying the rate. A
                    // rate of 3 and a rate of 0.03 both mean 0.03, so 12.5 × 100 × 0.03 = 37.5,
                    // shown as 38. Any other rate is used as given; 0.05 gives 62.5.
                    if (brokerageAmt == 0)
                    {
                        decimal brokerageRate = (dr["Brokerage"] != DBNull.Value) ? Convert.ToDecimal(dr["Brokerage"]) : 0.03m;
                        if (brokerageRate == 0) brokerageRate = 0.03m;
                        if (brokerageRate == 3m || brokerageRate == 0.03m)
                        {
                            brokerageAmt = weight * 100m * 0.03m;
                        }
                        else
                        {
                            brokerageAmt = weight * 100m * brokerageRate;
                        }
                    }
                    lblBrokerage.Text = Math.Round(brokerageAmt, 0).ToString("N0");

                    decimal disc = (dr["DiscountAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["DiscountAmount"]) : 0m;
                    if (disc == 0)
                    {
                        decimal dPct = (dr["DiscountPercent"] != DBNull.Value) ? Convert.ToDecimal(dr["DiscountPercent"]) : 0m;
                        if (dPct > 0)
                        {
                            disc = gross * dPct / 100m;
                        }
                    }
                    lblDiscount.Text = Math.Round(disc, 0).ToString("N0");

                    decimal moistureAmt = (dr["MoistureAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["MoistureAmount"]) : 0m;
                    lblMoistureAmt.Text = moistureAmt.ToString("N0");

                    // DharmkataAmount defaults to 100 only when null; a stored zero stays zero and
                    // counts as no charge.
                    decimal dharmkataAmt = (dr["DharmkataAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["DharmkataAmount"]) : 100m;
                    lblDharmkataAmt.Text = dharmkataAmt.ToString("N0");

                    decimal advance = (dr["AdvancePayment"] != DBNull.Value) ? Convert.ToDecimal(dr["AdvancePayment"]) : 0m;
                    lblAdvance.Text = advance.ToString("N0");

                    decimal buyBagsAmt = (dr["BuyBagsTotalAmt"] != DBNull.Value) ? Convert.ToDecimal(dr["BuyBagsTotalAmt"]) : 0m;
                    lblBuyBagsAmt.Text = buyBagsAmt.ToString("N0");

                    lblNote.Text = HttpUtility.HtmlEncode(dr["Note"].ToString());

                    decimal finalAmt = (dr["FinalAmount"] != DBNull.Value) ? Convert.ToDecimal(dr["FinalAmount"]) : 0m;
                    // Rebuilt as in the sale slip when zero or equal to gross, except that
                    // brokerage is added here. Gross 50,000 less hamali 1,400, dharmkata 100,
                    // discount 500 and advance 10,000, plus brokerage 38 and buy-bags 200, gives
                    // 38,238.
                    if (finalAmt == 0 || finalAmt == gross)
                    {
                        finalAmt = gross - hAmt - dharmkataAmt - moistureAmt - disc - advance + brokerageAmt + buyBagsAmt;
                    }
                    lblFinalAmount.Text = finalAmt > 0 ? Math.Round(finalAmt, 0).ToString("N0") : "0";

                    // Bag counts and status are shown as stored; a null gives an empty label.
                    lblJootBags.Text = dr["JootBags"].ToString();
                    lblPlasticBags.Text = dr["PlasticBags"].ToString();
                    lblBardanaStatus.Text = dr["BardanaStatus"].ToString();
                }
                dr.Close();
            }
        }
    }
}
