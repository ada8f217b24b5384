<%@ Control Language="C#" AutoEventWireup="false" Inherits="Fusion.EncryptedUserProfile.Views.UserControls.ProfileConfig" %>
<div id="pnlTrialWarning" runat="server">During the evaluation only one profile property can be encrypted.</div>
<p>Profile properties to encrypt:</p>
<asp:CheckBoxList ID="_chklstProfiles" runat="server" />
<p><asp:LinkButton ID="_lnkUpdate" runat="server" Text="Update" /></p>
