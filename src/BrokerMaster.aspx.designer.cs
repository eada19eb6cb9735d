namespace RiceMillManagement
{
    public partial class BrokerMaster
    {
        protected global::System.Web.UI.WebControls.TextBox txtBroker;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Button btnClear;

        protected global::System.Web.UI.WebControls.HiddenField hfBrokerId;

        protected global::System.Web.UI.WebControls.GridView gvBroker;
    }
}
