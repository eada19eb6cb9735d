namespace RiceMillManagement
{
    public partial class TradingDeal
    {
        protected global::System.Web.UI.WebControls.HiddenField hfDealId;

        protected global::System.Web.UI.WebControls.TextBox txtDealDate;

        protected global::System.Web.UI.WebControls.TextBox txtExpectedFinalDate;

        protected global::System.Web.UI.WebControls.DropDownList ddlParty;

        protected global::System.Web.UI.WebControls.TextBox txtPartyType;

        protected global::System.Web.UI.WebControls.DropDownList ddlBroker;

        protected global::System.Web.UI.WebControls.DropDownList ddlProduct;

        protected global::System.Web.UI.WebControls.DropDownList ddlVariety;

        protected global::System.Web.UI.WebControls.TextBox txtBags;

        protected global::System.Web.UI.WebControls.TextBox txtRate;

        protected global::System.Web.UI.WebControls.TextBox txtMoisture;

        protected global::System.Web.UI.WebControls.TextBox txtGrossWeight;

        protected global::System.Web.UI.WebControls.TextBox txtNetWeight;

        protected global::System.Web.UI.WebControls.DropDownList ddlReceiveType;

        protected global::System.Web.UI.WebControls.DropDownList ddlStatus;

        protected global::System.Web.UI.WebControls.TextBox txtAdvance;

        protected global::System.Web.UI.WebControls.TextBox txtFinalDate;

        protected global::System.Web.UI.WebControls.TextBox txtRemarks;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Button btnClear;

        protected global::System.Web.UI.WebControls.GridView gvDeals;
    }
}
