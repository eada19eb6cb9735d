/*
 * Page with an empty load handler, so it only renders its markup.
 */
using System;

namespace RiceMillManagement
{
    public class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
