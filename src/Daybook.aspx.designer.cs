namespace RiceMillManagement
{
    public partial class Daybook
    {
        protected global::System.Web.UI.WebControls.Label lblReceipt;

        protected global::System.Web.UI.WebControls.Label lblPayment;

        protected global::System.Web.UI.WebControls.Label lblPurchaseAvg;

        protected global::System.Web.UI.WebControls.Label lblSaleAvg;

        protected global::System.Web.UI.WebControls.Label lblMargin;

        protected global::System.Web.UI.WebControls.Label lblBalance;

        protected global::System.Web.UI.WebControls.TextBox txtFromDate;

        protected global::System.Web.UI.WebControls.TextBox txtToDate;

        protected global::System.Web.UI.WebControls.DropDownList ddlParty;

        protected global::System.Web.UI.WebControls.DropDownList ddlProduct;

        protected global::System.Web.UI.WebControls.DropDownList ddlVariety;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.GridView gvDayBook;
    }
}
