namespace RiceMillManagement
{
    public partial class StockShift
    {
        protected global::System.Web.UI.WebControls.TextBox txtDate;
        protected global::System.Web.UI.WebControls.DropDownList ddlProduct;
        protected global::System.Web.UI.WebControls.DropDownList ddlFrom;
        protected global::System.Web.UI.WebControls.DropDownList ddlTo;
        protected global::System.Web.UI.WebControls.TextBox txtAvailableBags;
        protected global::System.Web.UI.WebControls.TextBox txtAvailableWeight;
        protected global::System.Web.UI.WebControls.TextBox txtShiftBags;
        protected global::System.Web.UI.WebControls.TextBox txtShiftWeight;
        protected global::System.Web.UI.WebControls.TextBox txtRemarks;
        protected global::System.Web.UI.WebControls.Button btnShift;
        protected global::System.Web.UI.WebControls.GridView gvShift;
    }
}
