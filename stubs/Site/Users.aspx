<%@ Page Language="C#" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<%@ Import Namespace="DotNetNuke.Entities.Profile" %>
<%-- Stand-in of the DNN platform: the user accounts screen, each user of the portal with the profile values ProfileController returns. --%>
<html>
<head><title>Users</title></head>
<body>
<table border="1">
<%
    int total = 0;
    foreach (UserInfo item in UserController.GetUsers(new DotNetNuke.Entities.Portals.PortalSettings().PortalId, 0, 1000, ref total, true, false))
    {
        UserInfo user = item;
        ProfileController.GetUserProfile(ref user);
        Response.Write("<tr><td>" + Server.HtmlEncode(user.Username) + "</td>");
        foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
            Response.Write("<td class=\"" + property.PropertyName + "\">" + Server.HtmlEncode(property.PropertyValue) + "</td>");
        Response.Write("</tr>");
    }
%>
</table>
</body>
</html>
