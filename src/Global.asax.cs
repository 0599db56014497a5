using System.Web.Mvc;
using System.Web.Routing;
using Vidola_Prototype_2.Models;

namespace Vidola_Prototype_2
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalFilters.Filters.Add(new ActionNameCaseFilter());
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

    /// <summary>
    /// Gives the route the controller's and action's own names, so that a view is found on a case-sensitive
    /// file system whatever the case of the address (the controllers redirect to "uploadnew", "single"…).
    /// </summary>
    public class ActionNameCaseFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.RouteData.Values["controller"] = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            filterContext.RouteData.Values["action"] = ((ReflectedActionDescriptor)filterContext.ActionDescriptor).MethodInfo.Name;
        }
    }
}
