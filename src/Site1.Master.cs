/*
 * Stops any page on this master from rendering without a logged-in session by redirecting to
 * Login.aspx, and on first load shows the session's full name in the header label.
 */
using System;
using System.Web.UI;

namespace RiceMillManagement
{
    public partial class Site1 : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            if (!IsPostBack)
            {
                lblUser.Text = Session["FullName"].ToString();
                string role = Session["UserRole"].ToString().Trim();
            }
        }
    }
}
