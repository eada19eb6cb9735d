namespace RiceMillManagement
{
    public partial class PrintSlip
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblSlipNo;
        protected global::System.Web.UI.WebControls.Label lblDate;
        protected global::System.Web.UI.WebControls.Label lblRTS;
        protected global::System.Web.UI.WebControls.Label lblVehicle;
        protected global::System.Web.UI.WebControls.Label lblParty;
        protected global::System.Web.UI.WebControls.Label lblType;
        protected global::System.Web.UI.WebControls.Label lblBroker;
        protected global::System.Web.UI.WebControls.GridView gvPrint;
        protected global::System.Web.UI.WebControls.Label lblGrossWeight;
        protected global::System.Web.UI.WebControls.Label lblBardanaKg;
        protected global::System.Web.UI.WebControls.Label lblDharmkata;
        protected global::System.Web.UI.WebControls.Label lblTotalDeduction;
        protected global::System.Web.UI.WebControls.Label lblNetWeight;
        protected global::System.Web.UI.WebControls.Label lblJootBags;
        protected global::System.Web.UI.WebControls.Label lblPlasticBags;
        protected global::System.Web.UI.WebControls.Label lblBardanaStatus;
        protected global::System.Web.UI.WebControls.Label lblGross;
        protected global::System.Web.UI.WebControls.Label lblNetAmount;
        protected global::System.Web.UI.WebControls.Label lblMoistureAmt;
        protected global::System.Web.UI.WebControls.Label lblTotalBags;
        protected global::System.Web.UI.WebControls.Label lblHamali;
        protected global::System.Web.UI.WebControls.Label lblDharmkataAmt;
        protected global::System.Web.UI.WebControls.Label lblDiscount;
        protected global::System.Web.UI.WebControls.Label lblAdvance;
        protected global::System.Web.UI.WebControls.Label lblBrokerage;
        protected global::System.Web.UI.WebControls.Label lblBuyBagsAmt;
        protected global::System.Web.UI.WebControls.Label lblFinalAmount;
        protected global::System.Web.UI.WebControls.Label lblNote;
    }
}
