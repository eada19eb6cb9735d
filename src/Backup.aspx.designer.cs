namespace RiceMillManagement
{
    public partial class Backup
    {
        protected global::System.Web.UI.WebControls.Button btnBackup;

        protected global::System.Web.UI.WebControls.Label lblMsg;
    }
}
