namespace RiceMillManagement
{
    public partial class Dashboard
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMaster;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor btnBackup;
    }
}
