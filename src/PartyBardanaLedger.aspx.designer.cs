namespace RiceMillManagement
{
    public partial class PartyBardanaLedger
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlParty;

        protected global::System.Web.UI.WebControls.DropDownList ddlType;

        protected global::System.Web.UI.WebControls.TextBox txtIn;

        protected global::System.Web.UI.WebControls.TextBox txtOut;

        protected global::System.Web.UI.WebControls.TextBox txtJootBalance;

        protected global::System.Web.UI.WebControls.TextBox txtPlasticBalance;

        protected global::System.Web.UI.WebControls.TextBox txtBalance;

        protected global::System.Web.UI.WebControls.GridView gvLedger;
    }
}
