namespace RiceMillManagement
{
    public partial class GodwonMaster
    {
        protected global::System.Web.UI.WebControls.TextBox txtGodownName;

        protected global::System.Web.UI.WebControls.DropDownList ddlType;

        protected global::System.Web.UI.WebControls.TextBox txtAddress;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.GridView gvGodown;
    }
}
