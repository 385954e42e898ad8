/*
 * Registers Web API routes: first attribute routes such as api/auth, then a conventional
 * api/{controller}/{id} route whose id is optional.
 */
using System.Web;
using System.Web.Http;

public static class WebApiConfig
{
    public static void Register(HttpConfiguration config)
    {
        // Rutas de atributo 
        config.MapHttpAttributeRoutes();


        config.Routes.MapHttpRoute(
            name: "DefaultApi",
            routeTemplate: "api/{controller}/{id}",
            defaults: new { id = RouteParameter.Optional }
        );
    }
}
