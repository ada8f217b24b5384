<%@ Application Language="C#" %>
<%-- Stand-in of the DNN platform: on start, every IServiceRouteMapper in bin registers its Web API routes. --%>
<script runat="server">
    protected void Application_Start(object sender, EventArgs e)
    {
        DotNetNuke.Web.Api.ServicesRoutingManager.RegisterRoutes();
        System.Web.Http.GlobalConfiguration.Configuration.EnsureInitialized();
    }
</script>
