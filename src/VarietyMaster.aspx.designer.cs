namespace RiceMillManagement
{
    public partial class VarietyMaster
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlProduct;

        protected global::System.Web.UI.WebControls.TextBox txtVariety;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Button btnClear;

        protected global::System.Web.UI.WebControls.HiddenField hfVarietyId;

        protected global::System.Web.UI.WebControls.GridView gvVariety;
    }
}
