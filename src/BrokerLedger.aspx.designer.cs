namespace RiceMillManagement
{
    public partial class BrokerLedger
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlBroker;

        protected global::System.Web.UI.WebControls.TextBox txtPlus;

        protected global::System.Web.UI.WebControls.TextBox txtMinus;

        protected global::System.Web.UI.WebControls.TextBox txtBalance;

        protected global::System.Web.UI.WebControls.GridView gvLedger;
    }
}
