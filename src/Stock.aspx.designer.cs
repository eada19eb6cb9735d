namespace RiceMillManagement
{
    public partial class Stock
    {
        protected global::System.Web.UI.WebControls.TextBox txtSearch;
        protected global::System.Web.UI.WebControls.Label lblTotalItems;
        protected global::System.Web.UI.WebControls.Label lblTotalQty;
        protected global::System.Web.UI.WebControls.GridView gvStock;
    }
}
