<%@ Control Language="C#" AutoEventWireup="false" Inherits="Fusion.EncryptedUserProfile.Views.UserControls.FEUPLicense" %>
<p><asp:Literal ID="_litEvaldDaysInUse" runat="server" /></p>
<asp:Panel ID="_pnlBuyLicense" runat="server"><asp:HyperLink ID="_hlBuyLicense" runat="server" Text="Buy a license" /></asp:Panel>
<table>
    <tr><td>License key:</td><td><asp:TextBox ID="_txtLicenseKey" runat="server" /></td></tr>
    <tr><td>Offline registration:</td><td><asp:CheckBox ID="_chkOffline" runat="server" /></td></tr>
    <tr><td>Offline key:</td><td><asp:TextBox ID="_txtLicenseOfflineKey" runat="server" /></td></tr>
    <tr><td>Verification code:</td><td><asp:TextBox ID="_txtEnterVerifyKey" runat="server" /></td></tr>
    <tr><td></td><td><asp:Button ID="_btnCheck" runat="server" Text="Check" /></td></tr>
    <tr id="_trRegisterLinkPanel" runat="server"><td><asp:Label ID="_lblRegisterInfo" runat="server" /></td><td><asp:HyperLink ID="_hlRegisterLink" runat="server" /></td></tr>
    <tr id="_trProperLicense" runat="server"><td><asp:Label ID="_lblProperLicense" runat="server" /></td><td><asp:HyperLink ID="_hlProperLicense" runat="server" /></td></tr>
</table>
