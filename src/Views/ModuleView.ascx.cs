/*
 * Hosts the module's main view. It binds the MVP presenter, hands the module configuration to its
 * three child controls on each load, and offers a Module Settings menu action for admin-level
 * users. On load it also shows a yellow evaluation warning while no licensed domain is recorded;
 * any exception during load is logged and shown as a red module message rather than breaking the
 * page.
 */
using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using Fusion.EncryptedUserProfile.Presenters;
using Fusion.EncryptedUserProfile.Models;
using Fusion.EncryptedUserProfile.Components;
using Fusion.EncryptedUserProfile.Components.Licensing;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Users;
using System.Web.UI.WebControls;

namespace Fusion.EncryptedUserProfile.Views
{
    /// <summary>
    /// The attribute makes WebFormsMvp create ProfileViewPresenter for this view; IActionable lets
    /// DNN read ModuleActions to build the module menu.
    /// </summary>
    [WebFormsMvp.PresenterBinding(typeof(ProfileViewPresenter))]
    public class ProfileView : DotNetNuke.Web.Mvp.ModuleView<ProfileViewModel>, IProfileView, IActionable
    {
        protected UserControls.GlobalOptions _ctlGlobalOptions;
        protected UserControls.ProfileConfig _ctlProfileConfig;
        protected UserControls.FEUPLicense _ctlFEUPLicense;
        protected CheckBoxList CheckBoxList1;



        public ModuleActionCollection ModuleActions
        {
            get
            {
                return GetModuleActions();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The parent's Load runs before the children's Load, so the child controls already
                // have this configuration when their own page_load handlers run.
                _ctlGlobalOptions.ModuleConfiguration = ModuleContext.Configuration;
                _ctlProfileConfig.ModuleConfiguration = ModuleContext.Configuration;
                _ctlFEUPLicense.ModuleConfiguration = ModuleContext.Configuration;
                setLabelInfo();
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
            }
        }

        private ModuleActionCollection GetModuleActions()
        {
            ModuleActionCollection moduleActions = new ModuleActionCollection();
            // GetNextActionID keeps action IDs unique within the module; EditUrl builds the URL of
            // the control registered under the ModuleSettings key.
            moduleActions.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleSettings"), "Module Settings"));
            return moduleActions;
        }
        public static ModuleAction GetModuleSettingsAction(int actionId, string url, string actionName)
        {
            // Builds an action that goes straight to the URL with no action event, is visible,
            // opens in the same window, and requires Admin access level.
            return new ModuleAction(actionId, actionName, "ContentOptions.Action", string.Empty, "edit.gif", url, string.Empty,false, DotNetNuke.Security.SecurityAccessLevel.Admin, true, false);

        }
        /// <summary>
        /// shows an evaluation message when no domain is registered
        /// </summary>
        private void setLabelInfo()
        {
            // The alias is used only in the message text; the expiry lookups below use the raw
            // request host.
            string hostName = LicenseUtilsConfig.ReturnProperAlias(this.Request);
            // The warning appears only while no domain at all is registered; once any domain is
            // registered, this method adds no message.
            if (!LicenseTools.IsAnyDomainRegistered())
            {
                string sInfo = string.Empty;
                
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    sInfo = String.Format("Evaluation has expired for domain: {0}", hostName);
                }
                else
                {
                    // With 12 days left, the text reads "Your evaluation will expire in 12 days
                    // for domain: " followed by the alias.
                    sInfo = String.Format("Your evaluation will expire in {0} days for domain: {1}", LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host), hostName);
                }
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, sInfo, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
            }

        }
    }

}
