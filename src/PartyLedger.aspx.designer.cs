namespace RiceMillManagement
{
    public partial class PartyLedger
    {
        protected global::System.Web.UI.WebControls.TextBox txtFrom;

        protected global::System.Web.UI.WebControls.TextBox txtTo;

        protected global::System.Web.UI.WebControls.DropDownList ddlParty;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.CheckBox chkShowHidden;

        protected global::System.Web.UI.WebControls.Label lblOverallBalance;

        protected global::System.Web.UI.WebControls.Label lblFilterBalance;

        protected global::System.Web.UI.WebControls.Label lblTotalTxn;

        protected global::System.Web.UI.WebControls.GridView gvLedger;
    }
}
