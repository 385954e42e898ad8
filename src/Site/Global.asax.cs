/*
 * Registers the Web API configuration through WebApiConfig.Register when the application starts.
 */
using System;
using System.Web;
using System.Web.Http;

namespace Site
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
