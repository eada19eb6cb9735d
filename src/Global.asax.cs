/*
 * Checks every request with UsbSecurityManager.IsValidUsbConnected and sends the request to
 * AccessDenied.aspx when the check returns false. Requests whose lowercased path contains the
 * access-denied page name, or the text .css, .js, .png or .jpg, skip the check.
 */
using System;
using System.Web;

namespace RiceMillManagement
{
    public class Global : HttpApplication
    {
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;

            // The app-relative path, such as ~/Content/Site.CSS, is lowercased so the substring
            // checks below ignore case.
            string path =
                context.Request.AppRelativeCurrentExecutionFilePath.ToLower();

            // ========================================
            // ALLOW ACCESS DENIED PAGE
            // ========================================
            if (path.Contains("accessdenied.aspx") ||
                path.Contains(".css") ||
                path.Contains(".js") ||
                path.Contains(".png") ||
                path.Contains(".jpg"))
            {
                return;
            }

            // ========================================
            // USB VALIDATION
            // ========================================
            bool usbValid =
                UsbSecurityManager.IsValidUsbConnected();

            // ========================================
            // BLOCK IF USB NOT VALID
            // ========================================
            if (!usbValid)
            {
                // The access-denied page is exempt above, so this redirect does not loop back on
                // itself.
                context.Response.Redirect(
                    "~/AccessDenied.aspx"
                );

                context.Response.End();
            }
        }
    }
}
