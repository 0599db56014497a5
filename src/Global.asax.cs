using System.Web.Mvc;
using System.Web.Routing;
using Vidola_Prototype_2.Models;

namespace Vidola_Prototype_2
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );

            using (var db = new VidolaDBEntities3())
            {
                db.Database.EnsureCreated();
            }
        }
    }
}
