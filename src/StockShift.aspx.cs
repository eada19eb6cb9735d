/*
 * Moves a quantity of a product between two godowns, using only the stock row that has no variety
 * (VarietyId null or 0). The first request fills the date, the product and godown lists, and the
 * shift history. Choosing a product or source shows that row's bags and weight. The shift button
 * checks its inputs, then in one transaction rechecks the balance, logs a StockShift row, lowers
 * the source, and raises or creates the destination row, committing only if all steps succeed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class StockShift : Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // This yyyy-MM-dd text is parsed back by Convert.ToDateTime when a shift is saved.
                txtDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
                LoadProduct();
                LoadGodown();
                LoadShiftHistory();
            }
        }

        private void LoadProduct()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT ProductId, ProductName FROM ProductMaster ORDER BY ProductName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                ddlProduct.DataSource = dt;
                ddlProduct.DataTextField = "ProductName";
                ddlProduct.DataValueField = "ProductId";
                ddlProduct.DataBind();
                // Every placeholder has value "0", which each selection check compares against.
                ddlProduct.Items.Insert(0, new ListItem("--Select Product--", "0"));
            }
        }

        private void LoadGodown()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter("SELECT GodownId, GodownName FROM GodownMaster ORDER BY GodownName", con);
                DataTable dt = new DataTable();
                da.Fill(dt);

                // One DataTable feeds both lists; each placeholder is inserted after its own
                // DataBind, which replaces the list's items.
                ddlFrom.DataSource = dt;
                ddlFrom.DataTextField = "GodownName";
                ddlFrom.DataValueField = "GodownId";
                ddlFrom.DataBind();
                ddlFrom.Items.Insert(0, new ListItem("--Select Source--", "0"));

                ddlTo.DataSource = dt;
                ddlTo.DataTextField = "GodownName";
                ddlTo.DataValueField = "GodownId";
                ddlTo.DataBind();
                ddlTo.Items.Insert(0, new ListItem("--Select Destination--", "0"));
            }
        }

        protected void ddlProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadAvailableStock();
            // The 100 ms delay lets the page finish loading after the postback before focus moves
            // on; ClientID is the rendered element id.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusFrom", "setTimeout(function(){document.getElementById('" + ddlFrom.ClientID + "').focus();},100);", true);
        }

        protected void ddlFrom_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadAvailableStock();
            ScriptManager.RegisterStartupScript(this, this.GetType(), "focusTo", "setTimeout(function(){document.getElementById('" + ddlTo.ClientID + "').focus();},100);", true);
        }

        private void LoadAvailableStock()
        {
            try
            {
                // Until both product and source are chosen, zeros are shown without querying.
                if (ddlProduct.SelectedValue == "0" || ddlFrom.SelectedValue == "0")
                {
                    txtAvailableBags.Text = "0";
                    txtAvailableWeight.Text = "0.00";
                    return;
                }

                using (SqlConnection con = new SqlConnection(cs))
                {
                    con.Open();
                    // The same no-variety filter is used in btnShift_Click, so the figure shown
                    // matches the one the shift is checked against.
                    SqlCommand cmd = new SqlCommand(@"
                        SELECT TotalBags, TotalWeight 
                        FROM StockMaster 
                        WHERE ProductId = @ProductId 
                          AND GodownId = @GodownId 
                          AND (VarietyId IS NULL OR VarietyId = 0)", con);

                    cmd.Parameters.AddWithValue("@ProductId", ddlProduct.SelectedValue);
                    cmd.Parameters.AddWithValue("@GodownId", ddlFrom.SelectedValue);

                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        txtAvailableBags.Text = dr["TotalBags"].ToString();
                        txtAvailableWeight.Text = Convert.ToDecimal(dr["TotalWeight"]).ToString("0.00");
                    }
                    else
                    {
                        txtAvailableBags.Text = "0";
                        txtAvailableWeight.Text = "0.00";
                    }
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                // On error the message is shown and the boxes keep whatever they held before.
                ShowMsg("Stock Read Error: " + ex.Message);
            }
        }

        protected void btnShift_Click(object sender, EventArgs e)
        {
            if (ddlProduct.SelectedValue == "0" || ddlFrom.SelectedValue == "0" || ddlTo.SelectedValue == "0")
            {
                ShowMsg("Please pick Product, Source and Destination route properly boss!");
                return;
            }

            int productId = Convert.ToInt32(ddlProduct.SelectedValue);
            int fromGodownId = Convert.ToInt32(ddlFrom.SelectedValue);
            int toGodownId = Convert.ToInt32(ddlTo.SelectedValue);

            // Unparseable text becomes 0, so "12a" fails the positive-quantity check below.
            int shiftBags = int.TryParse(txtShiftBags.Text.Trim(), out int b) ? b : 0;
            decimal shiftWeight = decimal.TryParse(txtShiftWeight.Text.Trim(), out decimal w) ? w : 0;

            if (fromGodownId == toGodownId)
            {
                ShowMsg("Error: Source and Destination Godowns cannot be identical boss!");
                return;
            }

            if (shiftBags <= 0 || shiftWeight <= 0)
            {
                ShowMsg("Please allocate positive Shift Bags and Weight quantities boss!");
                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // The balance read, audit insert and both stock updates all run on this
                // transaction.
                SqlTransaction tran = con.BeginTransaction();

                try
                {
                    // 1. STOCK VALIDATION
                    SqlCommand chkCmd = new SqlCommand(@"
                        SELECT ISNULL(TotalBags,0) AS TotalBags, ISNULL(TotalWeight,0) AS TotalWeight 
                        FROM StockMaster 
                        WHERE ProductId = @ProductId AND GodownId = @GodownId AND (VarietyId IS NULL OR VarietyId = 0)", con, tran);

                    chkCmd.Parameters.AddWithValue("@ProductId", productId);
                    chkCmd.Parameters.AddWithValue("@GodownId", fromGodownId);

                    int currentBags = 0;
                    decimal currentWeight = 0;
                    using (SqlDataReader dr = chkCmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            currentBags = Convert.ToInt32(dr["TotalBags"]);
                            currentWeight = Convert.ToDecimal(dr["TotalWeight"]);
                        }
                    }

                    // Both bags and weight must fit: with 40 bags and 2000 in stock, a request of
                    // 50 bags is refused. With no source row both balances stay 0, so any positive
                    // request is refused.
                    if (shiftBags > currentBags || shiftWeight > currentWeight)
                    {
                        ShowMsg("Error: Insufficient stock balance available in source warehouse boss!");
                        // Nothing has been written yet; rolling back ends the transaction before
                        // the connection is disposed.
                        tran.Rollback();
                        return;
                    }

                    // 2. INSERT AUDIT RECORD
                    SqlCommand shiftCmd = new SqlCommand(@"
                        INSERT INTO StockShift (ShiftDate, ProductId, VarietyId, FromGodownId, ToGodownId, ShiftBags, ShiftWeight, Remarks)
                        VALUES (@ShiftDate, @ProductId, @VarietyId, @FromGodownId, @ToGodownId, @ShiftBags, @ShiftWeight, @Remarks)", con, tran);

                    // A date that will not parse throws here, inside the try, so the catch rolls
                    // back and reports it.
                    shiftCmd.Parameters.AddWithValue("@ShiftDate", Convert.ToDateTime(txtDate.Text));
                    shiftCmd.Parameters.AddWithValue("@ProductId", productId);
                    // VarietyId is left null, matching the no-variety row the stock updates touch.
                    shiftCmd.Parameters.AddWithValue("@VarietyId", DBNull.Value);
                    shiftCmd.Parameters.AddWithValue("@FromGodownId", fromGodownId);
                    shiftCmd.Parameters.AddWithValue("@ToGodownId", toGodownId);
                    shiftCmd.Parameters.AddWithValue("@ShiftBags", shiftBags);
                    shiftCmd.Parameters.AddWithValue("@ShiftWeight", shiftWeight);
                    shiftCmd.Parameters.AddWithValue("@Remarks", txtRemarks.Text.Trim());
                    shiftCmd.ExecuteNonQuery();

                    // 3. EXECUTE SOURCE WAREHOUSE DEPLETION
                    SqlCommand outCmd = new SqlCommand(@"
                        UPDATE StockMaster 
                        SET TotalBags = TotalBags - @Bags, TotalWeight = TotalWeight - @Weight 
                        WHERE ProductId = @ProductId AND GodownId = @GodownId AND (VarietyId IS NULL OR VarietyId = 0)
                          AND TotalBags >= @Bags AND TotalWeight >= @Weight", con, tran);

                    outCmd.Parameters.AddWithValue("@Bags", shiftBags);
                    outCmd.Parameters.AddWithValue("@Weight", shiftWeight);
                    outCmd.Parameters.AddWithValue("@ProductId", productId);
                    outCmd.Parameters.AddWithValue("@GodownId", fromGodownId);
                    // Throwing sends control to the catch, whose rollback also removes the audit
                    // row inserted above.
                    if (outCmd.ExecuteNonQuery() == 0) // another shift took the stock since the check above
                        throw new Exception("Insufficient stock balance available in source warehouse boss!");

                    // 4. EXECUTE DESTINATION WAREHOUSE RECEPTION
                    SqlCommand inCmd = new SqlCommand(@"
                        IF EXISTS (SELECT 1 FROM StockMaster WHERE ProductId=@ProductId AND GodownId=@GodownId AND (VarietyId IS NULL OR VarietyId = 0))
                        BEGIN
                            UPDATE StockMaster 
                            SET TotalBags = TotalBags + @Bags, TotalWeight = TotalWeight + @Weight 
                            WHERE ProductId=@ProductId AND GodownId=@GodownId AND (VarietyId IS NULL OR VarietyId = 0)
                        END
                        ELSE
                        BEGIN
                            INSERT INTO StockMaster (ProductId, VarietyId, GodownId, TotalBags, TotalWeight, MinStockLimit)
                            VALUES (@ProductId, NULL, @GodownId, @Bags, @Weight, 0)
                        END", con, tran);

                    inCmd.Parameters.AddWithValue("@ProductId", productId);
                    inCmd.Parameters.AddWithValue("@GodownId", toGodownId);
                    inCmd.Parameters.AddWithValue("@Bags", shiftBags);
                    inCmd.Parameters.AddWithValue("@Weight", shiftWeight);
                    inCmd.ExecuteNonQuery();

                    tran.Commit();
                    ShowMsg("Stock Shifted Successfully! ✅");
                    // History is reloaded after the commit so the new shift appears first.
                    LoadShiftHistory();
                    ClearFields();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    ShowMsg("Shifting Failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Lists every shift newest first by ShiftId; the inner joins drop shifts whose product or
        /// either godown is missing.
        /// </summary>
        private void LoadShiftHistory()
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlDataAdapter da = new SqlDataAdapter(@"
                    SELECT s.ShiftId, s.ShiftDate, p.ProductName, g1.GodownName AS FromGodown, g2.GodownName AS ToGodown,
                           s.ShiftBags, s.ShiftWeight, ISNULL(s.Remarks, '-') AS Remarks
                    FROM StockShift s
                    INNER JOIN ProductMaster p ON s.ProductId = p.ProductId
                    INNER JOIN GodownMaster g1 ON s.FromGodownId = g1.GodownId
                    INNER JOIN GodownMaster g2 ON s.ToGodownId = g2.GodownId
                    ORDER BY s.ShiftId DESC", con);

                DataTable dt = new DataTable();
                da.Fill(dt);
                gvShift.DataSource = dt;
                gvShift.DataBind();
            }
        }

        private void ClearFields()
        {
            // Index 0 is the placeholder of each list; the date box is left as it is.
            ddlProduct.SelectedIndex = 0;
            ddlFrom.SelectedIndex = 0;
            ddlTo.SelectedIndex = 0;
            txtAvailableBags.Text = "0";
            txtAvailableWeight.Text = "0.00";
            txtShiftBags.Text = "";
            txtShiftWeight.Text = "";
            txtRemarks.Text = "";
        }

        private void ShowMsg(string msg)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "')", true);
        }
    }
}
