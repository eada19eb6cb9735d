namespace RiceMillManagement
{
    public partial class PurchaseEntry
    {
        protected global::System.Web.UI.WebControls.TextBox txtDate;
        protected global::System.Web.UI.WebControls.DropDownList ddlParty;
        protected global::System.Web.UI.WebControls.DropDownList ddlPartyType;
        protected global::System.Web.UI.WebControls.DropDownList ddlBroker;
        protected global::System.Web.UI.WebControls.TextBox txtRTS;
        protected global::System.Web.UI.WebControls.TextBox txtVehicle;
        protected global::System.Web.UI.WebControls.TextBox txtTotalBags;
        protected global::System.Web.UI.WebControls.TextBox txtTruckGrossWeight;
        protected global::System.Web.UI.WebControls.TextBox txtGrossQuintal;
        protected global::System.Web.UI.WebControls.DropDownList ddlBardanaStatus;
        protected global::System.Web.UI.WebControls.TextBox txtAvgWeightPerBag;
        protected global::System.Web.UI.WebControls.TextBox txtJootBags;
        protected global::System.Web.UI.WebControls.TextBox txtPlasticBags;
        protected global::System.Web.UI.WebControls.TextBox txtBuyJootQty;
        protected global::System.Web.UI.WebControls.TextBox txtBuyJootRate;
        protected global::System.Web.UI.WebControls.TextBox txtBuyPlasticQty;
        protected global::System.Web.UI.WebControls.TextBox txtBuyPlasticRate;
        protected global::System.Web.UI.WebControls.TextBox txtBardanaDed;
        protected global::System.Web.UI.WebControls.TextBox txtDharmkata;
        protected global::System.Web.UI.WebControls.TextBox txtFinalWeight;
        protected global::System.Web.UI.WebControls.TextBox txtBuyBagsTotalAmt;
        protected global::System.Web.UI.WebControls.Label lblTotalDeductionKg;
        protected global::System.Web.UI.WebControls.DropDownList ddlProduct;
        protected global::System.Web.UI.WebControls.TextBox txtGridBags;
        protected global::System.Web.UI.WebControls.TextBox txtGridWeight;
        protected global::System.Web.UI.WebControls.TextBox txtGridRate;
        protected global::System.Web.UI.WebControls.Button btnAddProduct;
        protected global::System.Web.UI.WebControls.GridView gvProducts;
        protected global::System.Web.UI.WebControls.TextBox txtGridSummaryBags;
        protected global::System.Web.UI.WebControls.TextBox txtGrossWeightKg;
        protected global::System.Web.UI.WebControls.TextBox txtGrossAmount;
        protected global::System.Web.UI.WebControls.TextBox txtMoisture;
        protected global::System.Web.UI.WebControls.TextBox txtMoistureAmt;
        protected global::System.Web.UI.WebControls.TextBox txtDharmkataAmt;
        protected global::System.Web.UI.WebControls.TextBox txtHamaliRate;
        protected global::System.Web.UI.WebControls.TextBox txtHamali;
        protected global::System.Web.UI.WebControls.TextBox txtBrokerage;
        protected global::System.Web.UI.WebControls.TextBox txtBrokerageAmt;
        protected global::System.Web.UI.WebControls.TextBox txtDiscountPer;
        protected global::System.Web.UI.WebControls.TextBox txtDiscountAmt;
        protected global::System.Web.UI.WebControls.TextBox txtNetAmount;
        protected global::System.Web.UI.WebControls.TextBox txtAdvance;
        protected global::System.Web.UI.WebControls.TextBox txtFinalAmount;
        protected global::System.Web.UI.WebControls.DropDownList ddlGodown;
        protected global::System.Web.UI.WebControls.TextBox txtNote;
        protected global::System.Web.UI.WebControls.Button btnSaveEntry;
    }
}
