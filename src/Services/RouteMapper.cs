/*
 * Registers one Web API route for the module, mapping controller/action paths to controllers in
 * the Services namespace.
 */
using DotNetNuke.Web.Api;

namespace Fusion.EncryptedUserProfile.Services
{
	public class RouteMapper : IServiceRouteMapper
	{
		public void RegisterRoutes(IMapRoute mapRouteManager)
		{
			mapRouteManager.MapHttpRoute("Fusion.EncryptedUserProfile", "default", "{controller}/{action}", new[] { "Fusion.EncryptedUserProfile.Services" });
		}
	}
}
