<%@ Control Language="C#" AutoEventWireup="false" Inherits="Fusion.EncryptedUserProfile.Views.UserControls.GlobalOptions" %>
<p><asp:Button ID="_cmdEnableAudit" runat="server" /></p>
<p>Crypto key (16 characters): <asp:TextBox ID="_txtCrypto_Key" runat="server" MaxLength="16" /></p>
<p>Crypto IV (16 characters): <asp:TextBox ID="_txtCrypto_IV" runat="server" MaxLength="16" /></p>
<p><asp:Button ID="btnGenerateKeyValues" runat="server" Text="Generate" /> <asp:Button ID="btnSaveSettings" runat="server" Text="Save" /></p>
