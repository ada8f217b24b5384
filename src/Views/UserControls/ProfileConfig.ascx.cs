/*
 * Lets an admin choose which of the portal's profile properties are on the allowed-profiles list,
 * then runs the encrypt/decrypt task for the change. On first load it lists every property
 * definition of the portal, ticks the ones already allowed, and shows a trial warning while no
 * domain is registered. On update it deletes every allowed record, re-adds the ticked ones, and
 * gives the task the ticked names plus the names of all previously allowed properties. While no
 * domain is registered, saving more than one ticked property is refused with a warning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DotNetNuke.Entities.Modules;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Services.Localization;
using Fusion.EncryptedUserProfile.Components.Licensing;
using Fusion.EncryptedUserProfile.Components;

namespace Fusion.EncryptedUserProfile.Views.UserControls
{
    public class ProfileConfig : PortalModuleBase
    {
        protected Label lblGlobalSettingsInfo;
        protected HtmlGenericControl pnlTrialWarning;
        protected Label lblTrialWarning;
        protected CheckBox chkAllProfiles;
        protected CheckBoxList _chklstProfiles;
        protected LinkButton _lnkUpdate;

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
             this.Load += new EventHandler(Page_Load);
              _lnkUpdate.Click += new EventHandler(_lnkUpdate_Click);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first load keeps the user's ticks across postbacks.
            if (!Page.IsPostBack)
            {
                pnlTrialWarning.Visible = false;
                if (!LicenseTools.IsAnyDomainRegistered())
                {
                        pnlTrialWarning.Visible = true;
                }

                bindProfiles();
            }

        }

        private void bindProfiles()
        {
            _chklstProfiles.Items.Clear();
            
            foreach (ProfilePropertyDefinition myProfile in ProfileController.GetPropertyDefinitionsByPortal(PortalId))
            {
                // Item text is the property name and item value is the definition id;
                // updateSetting reads both.
                _chklstProfiles.Items.Add(new ListItem(myProfile.PropertyName, myProfile.PropertyDefinitionId.ToString()));
            }

            loadSettings();

            var allProfilesAllowed = ProfilesAllowedController.GetProfilesAllowed();
            foreach (var item in allProfilesAllowed)
            {
                // Ticks the item whose value equals each allowed record's definition id.
                Utils.CheckListBoxMultiselect(_chklstProfiles, item.PropertyDefinitionId.ToString());
            }

        }

        private void loadSettings()
        {
        }

        private void updateSetting()
        {
            // Returns without saving if page validation failed.
            if (!Page.IsValid)
                return;
            try
            {
                var allProfilesAllowed  = ProfilesAllowedController.GetProfilesAllowed();
                
                List<string> profileNames = new List<string>();
                List<string> profileNames_toRemove = new List<string>();
               
                foreach (var itm in allProfilesAllowed)
                {
                    // Every previous record is deleted up front, so a property that is allowed and
                    // still ticked ends up in both name lists; for example, with Phone allowed and
                    // still ticked, Phone is passed both to remove and to add.
                    ProfilesAllowedController.DeleteProfileAllowed(itm.AllowedProfileId);
                    ProfilePropertyDefinition definition = ProfileController.GetPropertyDefinition(itm.PropertyDefinitionId, PortalId);
                    // A definition that no longer exists has its record deleted but adds no name
                    // to the remove list.
                    if (definition != null)
                        profileNames_toRemove.Add(definition.PropertyName);
                }
                
                foreach (ListItem item in _chklstProfiles.Items)
                {
                    if (item.Selected)
                    {
                        profileNames.Add(item.Text);
                        // The value is the definition id set in bindProfiles, so Convert.ToInt32
                        // recovers the same id.
                        ProfilesAllowedController.AddProfileAllowed(new ProfilesAllowedInfo() { PropertyDefinitionId = Convert.ToInt32(item.Value) });
                    }

                }
                EncryptDecryptTask task = new EncryptDecryptTask();
                // The task receives property names, not ids, for the portal.
                task.RunTask(PortalId, profileNames, profileNames_toRemove);
                // The success message appears only if the deletes, adds and task all finished
                // without throwing.
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, Localization.GetString("SavedOK.Text", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.GreenSuccess);

            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);

            }
        }
        
        protected void _lnkUpdate_Click(object sender, EventArgs e)
        {
            if (!LicenseTools.IsAnyDomainRegistered())
            {
                    int iSelectedProfiles = 0;
                    foreach (ListItem item in _chklstProfiles.Items)
                    {
                        if (item.Selected)
                        {
                            iSelectedProfiles += 1;
                        }
                    }
                    // Trial limit: with no registered domain, zero or one ticked property may be
                    // saved; two or more show the trial warning and leave the stored list
                    // unchanged.
                    if (iSelectedProfiles > 1)
                    {
                        DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, Localization.GetString("saveTrialWarningInfo.Text", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);

                        return;
                    }

            }
            updateSetting();
        }
    }
}
