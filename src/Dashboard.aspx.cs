/*
 * Shows the dashboard to logged-in users and, on the first request, shows or hides the master
 * section and the backup button according to the session role. An OPERATOR role hides both and an
 * ADMIN role shows both. Any other role, or no role, leaves them as the markup sets them.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public partial class Dashboard : System.Web.UI.Page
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
                ApplyRoleSecurity();
            }
        }

        // ============================================
        // ROLE BASED DASHBOARD SECURITY
        // ============================================
        private void ApplyRoleSecurity()
        {
            // Convert.ToString turns a missing session value into an empty string, so the next
            // check covers both an absent role and a blank one.
            string role = Convert.ToString(Session["UserRole"]);

            if (string.IsNullOrEmpty(role))
            {
                return;
            }

            // Trimming and uppercasing lets values such as " admin " match the comparisons below.
            role = role.Trim().ToUpper();

            // ========================================
            // OPERATOR
            // ========================================
            if (role == "OPERATOR")
            {
                // Hide Master cards
                if (divMaster != null)
                {
                    divMaster.Visible = false;
                }

                // Hide Backup Button
                if (btnBackup != null)
                {
                    btnBackup.Visible = false;
                }
            }

            // ========================================
            // ADMIN
            // ========================================
            if (role == "ADMIN")
            {
                // Show Full Dashboard

                if (divMaster != null)
                {
                    divMaster.Visible = true;
                }

                if (btnBackup != null)
                {
                    btnBackup.Visible = true;
                }
            }
        }
    }
}
