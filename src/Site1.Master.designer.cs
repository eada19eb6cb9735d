namespace RiceMillManagement
{
    public partial class Site1
    {
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblUser;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
