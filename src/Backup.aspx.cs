/*
 * Lets a logged-in user start a full SQL Server backup of LorroVikDB to a fixed .bak file with one
 * button. Page_Load sends visitors without a session user name to Login.aspx before the click
 * handler can run. The click handler reports success, or the exception message, in lblMsg.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace RiceMillManagement
{
    public partial class Backup : System.Web.UI.Page
    {
        string cs =
            ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the response by default, so for a visitor without a session
            // the postback's click event never fires.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }
        }

        /// <summary>
        /// The SQL Server service resolves the disk path on its own machine, not on the web server.
        /// WITH INIT overwrites any backup sets already in that file, so each click replaces the
        /// previous backup.
        /// </summary>
        protected void btnBackup_Click(object sender, EventArgs e)
        {
            try
            {
                // SQL SERVER LOCAL BACKUP PATH
                string path = @"D:\SQLBackup\LorroVikDB.bak";

                // SQL QUERY
                string query = @"
BACKUP DATABASE LorroVikDB
TO DISK = @BackupPath
WITH INIT";

                // SQL CONNECTION
                using (SqlConnection con = new SqlConnection(cs))
                {
                    // COMMAND
                    SqlCommand cmd = new SqlCommand(query, con);

                    // PARAMETERS
                    cmd.Parameters.AddWithValue(
                        "@BackupPath",
                        path
                    );

                    // OPEN
                    con.Open();

                    // EXECUTE
                    cmd.ExecuteNonQuery();
                }

                // SUCCESS MESSAGE
                lblMsg.ForeColor =
                    System.Drawing.Color.Green;

                lblMsg.Text =
                    "Database Backup Updated Successfully.";
            }
            catch (Exception ex)
            {
                // ERROR MESSAGE
                lblMsg.ForeColor =
                    System.Drawing.Color.Red;

                // Connection, permission and disk errors all end up here and are shown as the
                // exception text.
                lblMsg.Text =
                    ex.Message;
            }
        }
    }
}
