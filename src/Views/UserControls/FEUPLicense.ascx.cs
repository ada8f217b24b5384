/*
 * Lets an administrator install a license key for the current site alias, either online through
 * the licensing client's installation status or offline with an offline key and a verification
 * code. A successful install saves the key, records the alias as Valid in the license monitor,
 * replaces the matching row in the license-domains table, shows the download link and drops two
 * cached license entries. page_Load resets panel visibility and shows evaluation or registered
 * status through setLabelInfo, which the click handler calls again after an install. Errors in
 * either handler are logged and shown on the page instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DotNetNuke.Entities.Modules;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DnnMasters.Fusion.LS.Client;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Fusion.EncryptedUserProfile.Components.Licensing;
using System.Globalization;
using Fusion.EncryptedUserProfile.Components;

namespace Fusion.EncryptedUserProfile.Views.UserControls
{
    public class FEUPLicense : PortalModuleBase
    {
        /// <summary>
        /// Single status output: evaluation text, prompts, results and exception messages are all
        /// written here, and its Literal mode lets the HTML anchors below render as links.
        /// </summary>
        protected Literal _litEvaldDaysInUse;
        protected TextBox _txtLicenseKey;
        protected Button _btnCheck;
        protected Label _lblRegisterInfo;
        protected Label _lblProperLicense;
        protected HtmlTableRow _trRegisterLinkPanel;
        protected HtmlTableRow _trProperLicense;
        protected HyperLink _hlRegisterLink;
        protected HyperLink _hlProperLicense;
        protected HyperLink _hlBuyLicense;
        protected Panel _pnlBuyLicense;
        protected TextBox _txtLicenseOfflineKey;
        protected TextBox _txtEnterVerifyKey;
        protected CheckBox _chkOffline;

        /// <summary>
        /// page_Load hides both result rows on every request, postbacks included, and the Click
        /// handler runs after Load, so a row the click shows stays visible only for that response.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            initializeComponent();
            base.OnInit(e);
        }

        private void initializeComponent()
        {
            this.Load += new EventHandler(page_Load);
            _btnCheck.Click += new EventHandler(_btnCheck_Click);
        }

        private void _btnCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // The normalized alias is what gets registered, stored and compared below, not
                // Request.Url.Host.
                string hostName = LicenseUtilsConfig.ReturnProperAlias(this.Request);
                // Built before the empty-key check below; every later licensing call (offline
                // registration, status query, download and registration URLs) goes through this
                // object.
                var _licYourValidKey = LicenseUtilsConfig.ReturnLicenseInstallationStatus(this.Request, _txtLicenseKey.Text);

                if (String.IsNullOrEmpty(_txtLicenseKey.Text))
                {
                    _litEvaldDaysInUse.Text = "Please Enter License Key";
                    return;
                }

                // The online path overwrites this with GetInstallationStatus before any
                // comparison, and the offline branch never reads it.
                DnnMasters.Fusion.LS.Client.LicService.InstallationStatus sInstallationStatus = DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.LocalLimitExceeded;
                
                // Offline path: it needs both the offline key and the verification code, and it
                // returns on every outcome, so the online status query below never runs while the
                // box is checked.
                if (_chkOffline.Checked)
                {
                    
                    if (String.IsNullOrEmpty(_txtLicenseOfflineKey.Text))
                    {
                        DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, Localization.GetString("EnterLicenseOfflineKey.Text", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }

                    if (String.IsNullOrEmpty(_txtEnterVerifyKey.Text))
                    {
                        DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, Localization.GetString("EnterVerifyKey.Text", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }
                    

                    // A true result is handled as a valid install for this alias; false shows the
                    // invalid-verification text and records nothing.
                    if (_licYourValidKey.OfflineRegistration(_txtLicenseOfflineKey.Text, _txtEnterVerifyKey.Text, _txtLicenseKey.Text, hostName))
                    {
                        // Saves the key and records the alias as Valid with the current time in
                        // the monitor's own domain list; the license-domains table is updated
                        // separately below.
                        var registeredLicenseMonitor = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                        registeredLicenseMonitor.SaveLicenseKey();

                        registeredLicenseMonitor.Domains.AddEditDomain(hostName, DateTime.Now, DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.Valid.ToString());

                        FusionEUP_LicenseDomainsController cont = new FusionEUP_LicenseDomainsController();
                        List<FusionEUP_LicenseDomainsInfo> domaisList = cont.GetAll();

                        bool bContains = false;
                        int iDomainKey = -1;
                        // Stored domains are compared after decryption and lower-casing, exactly
                        // against hostName; the loop stops at the first match, so if rows 4 and 9
                        // both match, only row 4 is deleted.
                        foreach (FusionEUP_LicenseDomainsInfo domInfo in domaisList)
                        {
                            bContains = domInfo.DecryptedDomain.ToLower() == hostName;
                            if (bContains)
                            {
                                iDomainKey = domInfo.DomainLicId;
                                break;
                            }
                        }
                        if (bContains)
                        {
                            // Deleting before adding stops the earlier matching row from staying
                            // beside the new one.
                            cont.Delete(iDomainKey);
                        }
                        FusionEUP_LicenseDomainsInfo domLicInfo = new FusionEUP_LicenseDomainsInfo { EncryptInput = true };
                        domLicInfo.Domain = hostName;
                        domLicInfo.DomainStatus = DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.Valid.ToString();
                        // LastCheck is formatted with the en-US culture so the stored text does
                        // not depend on the server's current culture.
                        domLicInfo.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                        
                        cont.Add(domLicInfo);
                        
                        
                        
                        // Shows the download-link row for this response only, since the next
                        // page_Load hides it again.
                        _trProperLicense.Visible = true;
                        _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.NavigateUrl = _licYourValidKey.GetApplicationDownloadUrl();

                        setLabelInfo();
                        // Drops the cached expiry and domain entries, if present, so they are not
                        // served from the cache on later requests.
                        if (System.Web.HttpContext.Current.Cache["FusionEUP_License_IsExpired_Cache"] != null)
                            HttpContext.Current.Cache.Remove("FusionEUP_License_IsExpired_Cache");

                        if (HttpContext.Current.Cache["FusionEUP_License_Domains_Cache"] != null)
                            HttpContext.Current.Cache.Remove("FusionEUP_License_Domains_Cache");

                        return;
                       
                    }
                    else
                    {
                        _litEvaldDaysInUse.Text = "Your verification code is invalid! Offline license registration process incomplete";
                        return;
                    }
                }

                
                // Online path: DomainNotLicensed and Valid return early, while LocalLimitExceeded
                // and any other status fall through to the link appended at the end.
                sInstallationStatus = _licYourValidKey.GetInstallationStatus();

                if (sInstallationStatus == DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.LocalLimitExceeded)
                {
                    // The text holds an HTML anchor, which the literal renders as a clickable
                    // link.
                    _litEvaldDaysInUse.Text = String.Format("Please register your license at: <a href=\"{0}\">Register</a>", _licYourValidKey.GetApplicationRegistrationUrl());
                }
                else
                    if (sInstallationStatus == DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.DomainNotLicensed)
                {
                    // Shows the registration row, with the alias appended to the localized prompt.
                    _trRegisterLinkPanel.Visible = true;
                    _lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile) + " " + hostName;
                    _hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
                    _hlRegisterLink.NavigateUrl = _licYourValidKey.GetApplicationRegistrationUrl();
                    return;

                }
                else
                    if (sInstallationStatus == DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.Valid)
                {
                    // Same save, record and replace sequence as the offline success path, except
                    // the stored status is taken from the queried status, which is Valid in this
                    // branch.
                    var registeredLicenseMonitor = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                    registeredLicenseMonitor.SaveLicenseKey();
                    registeredLicenseMonitor.Domains.AddEditDomain(hostName, DateTime.Now, DnnMasters.Fusion.LS.Client.LicService.InstallationStatus.Valid.ToString());
                    
                    
                    
                    FusionEUP_LicenseDomainsController cont = new FusionEUP_LicenseDomainsController();
                    List<FusionEUP_LicenseDomainsInfo> domaisList = cont.GetAll();
                    
                    bool bContains = false;
                    int iDomainKey = -1;
                    foreach (FusionEUP_LicenseDomainsInfo domInfo in domaisList)
                    {
                        bContains = domInfo.DecryptedDomain.ToLower() == hostName;
                        if (bContains)
                        {
                            iDomainKey = domInfo.DomainLicId;
                            break;
                        }
                    }
                    if (bContains)
                    {
                        cont.Delete(iDomainKey);
                    }
                    FusionEUP_LicenseDomainsInfo domLicInfo = new FusionEUP_LicenseDomainsInfo { EncryptInput = true };
                    domLicInfo.Domain = hostName;
                    domLicInfo.DomainStatus = sInstallationStatus.ToString();
                    domLicInfo.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));

                    cont.Add(domLicInfo);

                    _trProperLicense.Visible = true;
                    _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.NavigateUrl = _licYourValidKey.GetApplicationDownloadUrl();

                    setLabelInfo();
                    if (System.Web.HttpContext.Current.Cache["FusionEUP_License_IsExpired_Cache"] != null)
                        HttpContext.Current.Cache.Remove("FusionEUP_License_IsExpired_Cache");

                    if (HttpContext.Current.Cache["FusionEUP_License_Domains_Cache"] != null)
                        HttpContext.Current.Cache.Remove("FusionEUP_License_Domains_Cache");

                    return;

                }
                else
                {
                    // Any status not handled above is shown by its enum name.
                    _litEvaldDaysInUse.Text = "License status: " + sInstallationStatus;
                }

                // Reached for LocalLimitExceeded and the unhandled statuses; it appends either the
                // download URL or the registration URL as plain text after a line break. For
                // example, LocalLimitExceeded with an invalid installation shows the Register
                // anchor followed by the raw registration URL.
                if (_licYourValidKey.InstallationIsValid())
                    _litEvaldDaysInUse.Text += "<br>" + _licYourValidKey.GetApplicationDownloadUrl();
                else
                    _litEvaldDaysInUse.Text += "<br>" + _licYourValidKey.GetApplicationRegistrationUrl();


            }
            catch (Exception exc)
            {
                // Any failure, including one from the licensing client, leaves only the exception
                // message in the status literal.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                _litEvaldDaysInUse.Text = exc.Message;


            }
        }
        private void page_Load(object sender, EventArgs e)
        {
            try
            {
                // Order matters: the buy panel is shown first, setLabelInfo may hide it again when
                // a domain is registered, and both result rows are hidden last.
                _pnlBuyLicense.Visible = true;
                setLabelInfo();
                _trRegisterLinkPanel.Visible = false;
                _trProperLicense.Visible = false;
                _hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";

            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
            }
        }
        private void setLabelInfo()
        {
            string hostName = LicenseUtilsConfig.ReturnProperAlias(this.Request);

            // The check is not per alias: once any domain is registered, the buy panel is hidden
            // and the registered message names the current alias.
            if (!LicenseTools.IsAnyDomainRegistered())
            {

                // Expiry and days left are looked up by the raw request host, while the text shows
                // the normalized alias.
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    _litEvaldDaysInUse.Text = String.Format("Evaluation has expired for domain: {0}", hostName);
                }
                else
                {
                    _litEvaldDaysInUse.Text = String.Format("Your evaluation will expire in {0} days for domain: {1}", LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host), hostName);
                }
            }
            else
            {
                _pnlBuyLicense.Visible = false;
                _litEvaldDaysInUse.Text = "Your domain: " + hostName +" is registered!";

            }
            
        }
    }
}
