/*
 * Target page of the redirect in Global; its load handler does nothing.
 */
using System;

namespace RiceMillManagement
{
    public class AccessDenied : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
