// Stand-in of the DNN platform: DotNetNuke.Web.Api (DnnApiController, DnnAuthorize, service route mapping) over ASP.NET Web API.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Routing;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Web.Api
{
    public abstract class DnnApiController : ApiController { }

    /// <summary>Refuses an anonymous caller with 401.</summary>
    public class DnnAuthorizeAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (UserController.Instance.GetCurrentUserInfo().UserID == -1)
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }

    public interface IMapRoute
    {
        void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }

    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    /// <summary>Maps DesktopModules/{moduleFolderName}/API/{url} for every IServiceRouteMapper in bin.</summary>
    public class ServicesRoutingManager : IMapRoute
    {
        /// <summary>
        /// This stub ignores namespaces, so the route is not limited to controllers in them as in
        /// DNN's service routing.
        /// </summary>
        public void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName, "DesktopModules/" + moduleFolderName + "/API/" + url);
        }

        public static void RegisterRoutes()
        {
            var manager = new ServicesRoutingManager();
            foreach (string file in Directory.GetFiles(HostingEnvironment.MapPath("~/bin"), "*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (ReflectionTypeLoadException) { continue; }
                foreach (Type type in types.Where(t => typeof(IServiceRouteMapper).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                {
                    ((IServiceRouteMapper)Activator.CreateInstance(type)).RegisterRoutes(manager);
                }
            }
        }
    }
}
