/*
 * Checks a user name and password against active rows of UserMaster and, on a match, copies the
 * user's id, name, full name and role into session before redirecting to Dashboard.aspx; otherwise
 * it shows an error message. A first (non-postback) load clears and abandons any existing session,
 * so each login starts with no stored identity. Other pages, such as the ledger, read
 * Session["UserName"] to decide whether to send the visitor back here.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;

namespace RiceMillManagement
{
    public partial class Login : System.Web.UI.Page
    {
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Only runs on the initial GET, so the postback from the login button is not wiped
                // before it sets the new session values.
                Session.Clear();
                Session.Abandon();
            }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            using (SqlConnection con = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand(@"
                    SELECT UserId, UserName, FullName, UserRole
                    FROM UserMaster
                    WHERE UserName=@UserName
                    AND Password=@Password
                    AND IsActive=1", con);

                // Both inputs are trimmed, so leading or trailing spaces typed by the user are
                // ignored when matching.
                cmd.Parameters.AddWithValue("@UserName", txtUserName.Text.Trim());
                cmd.Parameters.AddWithValue("@Password", txtPassword.Text.Trim());

                con.Open();
                SqlDataReader dr = cmd.ExecuteReader();

                // Only the first returned row is read; if several active rows match, that one
                // supplies the session values.
                if (dr.Read())
                {
                    Session["UserId"] = dr["UserId"].ToString();
                    Session["UserName"] = dr["UserName"].ToString();
                    Session["FullName"] = dr["FullName"].ToString();
                    Session["UserRole"] = dr["UserRole"].ToString();

                    // Response.Redirect ends the request here, and the using block still disposes
                    // the connection as the exception unwinds.
                    Response.Redirect("Dashboard.aspx");
                }
                else
                {
                    lblMsg.Text = "Invalid Username or Password";
                }
            }
        }
    }
}
