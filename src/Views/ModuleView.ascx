<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fusion.EncryptedUserProfile.Views.ProfileView" %>
<%@ Register TagPrefix="fusion" TagName="GlobalOptions" Src="UserControls/GlobalOptions.ascx" %>
<%@ Register TagPrefix="fusion" TagName="ProfileConfig" Src="UserControls/ProfileConfig.ascx" %>
<%@ Register TagPrefix="fusion" TagName="FEUPLicense" Src="UserControls/FEUPLicense.ascx" %>
<fieldset><legend>Global options</legend><fusion:GlobalOptions ID="_ctlGlobalOptions" runat="server" /></fieldset>
<fieldset><legend>Encrypted profile properties</legend><fusion:ProfileConfig ID="_ctlProfileConfig" runat="server" /></fieldset>
<fieldset><legend>License</legend><fusion:FEUPLicense ID="_ctlFEUPLicense" runat="server" /></fieldset>
