namespace RiceMillManagement
{
    public partial class ProductMaster
    {
        protected global::System.Web.UI.WebControls.TextBox txtProduct;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnClear;
        protected global::System.Web.UI.WebControls.HiddenField hfProductId;
        protected global::System.Web.UI.WebControls.GridView gvProduct;
    }
}
