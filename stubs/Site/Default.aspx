<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%-- Stand-in of the DNN platform: the page that hosts the module's view, its messages and its actions. --%>
<script runat="server">
    private PortalModuleBase module;

    protected void Page_Init(object sender, EventArgs e)
    {
        module = (PortalModuleBase)LoadControl("~/DesktopModules/Fusion.EncryptedUserProfile/Views/ModuleView.ascx");
        module.ID = "module";
        module.ModuleConfiguration = new ModuleInfo { ModuleID = 1, PortalID = new DotNetNuke.Entities.Portals.PortalSettings().PortalId };
        ModulePane.Controls.Add(module);
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        foreach (DotNetNuke.Entities.Modules.Actions.ModuleAction action in ((IActionable)module).ModuleActions)
        {
            if (action.Visible) Actions.Controls.Add(new HyperLink { Text = action.Title, NavigateUrl = action.Url });
        }
    }
</script>
<html>
<head><title>Host site</title></head>
<body>
<form id="Form" runat="server">
    <div id="actions"><asp:PlaceHolder ID="Actions" runat="server" /></div>
    <div id="messages"><asp:PlaceHolder ID="ModuleMessages" runat="server" /></div>
    <asp:PlaceHolder ID="ModulePane" runat="server" />
    <p><a href="Users.aspx">Users</a></p>
</form>
</body>
</html>
