/*
 * Admin panel for the module's crypto settings and for switching the profile-provider entry in
 * web.config. The key and IV can be generated randomly into the text boxes. They are stored
 * encrypted through the global settings controller on save and decrypted back into the boxes on
 * first load. The toggle button copies web.config to a backup, then flips the provider state; the
 * button caption is re-read from web.config after every load and every toggle.
 */
using System;
using Fusion.EncryptedUserProfile.Components;
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules.Actions;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using DotNetNuke.UI.Skins;
using System.Xml;
using System.IO;
using System.Web;

namespace Fusion.EncryptedUserProfile.Views.UserControls
{
    public class GlobalOptions : PortalModuleBase
    {
        protected UserControl lblEnableAudit;
        protected Button _cmdEnableAudit;
        protected Button btnGenerateKeyValues;
        protected TextBox _txtCrypto_Key;
        protected TextBox _txtCrypto_IV;
        protected Button btnSaveSettings;

        
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
            _cmdEnableAudit.Click += new EventHandler(_cmdEnableAudit_Click);
            btnSaveSettings.Click += new EventHandler(BtnSaveSettings_Click);
            btnGenerateKeyValues.Click += new EventHandler(BtnGenerateKeyValues_Click);

        }

        private void BtnGenerateKeyValues_Click(object sender, EventArgs e)
        {
            // The generated values only fill the text boxes; nothing is stored until Save is
            // clicked.
            byte[] bKey = new byte[12];
            byte[] bIV = new byte[12];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(bKey);
                rng.GetBytes(bIV);
            }
            // 12 random bytes give 16 Base64 characters, the 16 bytes the cipher takes
            string sKey = Convert.ToBase64String(bKey);
            string sIV = Convert.ToBase64String(bIV);


            _txtCrypto_Key.Text = sKey;
            _txtCrypto_IV.Text = sIV;
        }

        private void BtnSaveSettings_Click(object sender, EventArgs e)
        {
            // Both values are encrypted through Utils before storage; Page_Load reverses this with
            // ReturnDecryptedSettingValue.
            GlobalSettingsController.SetSettingValue(Consts._c_Sett_Crypto_IV, Utils.ReturnEncryptedSettingValue(_txtCrypto_IV.Text));
            GlobalSettingsController.SetSettingValue(Consts._c_Sett_Crypto_Key, Utils.ReturnEncryptedSettingValue(_txtCrypto_Key.Text));
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {

                // The non-short-circuit | evaluates both checks; the toggle is shown and enabled
                // only for portal administrators or superusers.
                _cmdEnableAudit.Visible = UserController.Instance.GetCurrentUserInfo().IsInRole(this.PortalSettings.AdministratorRoleName) | UserController.Instance.GetCurrentUserInfo().IsSuperUser;
                _cmdEnableAudit.Enabled = _cmdEnableAudit.Visible;

                // Loading only on the first request keeps edited or freshly generated values in
                // the boxes across postbacks.
                if (!Page.IsPostBack)
                {
                    _txtCrypto_IV.Text = Utils.ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_IV));
                    _txtCrypto_Key.Text = Utils.ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_Key));
                }


                setButtonCaption();
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        private void _cmdEnableAudit_Click(object sender, EventArgs e)
        {
            string webConfigPath = Globals.ApplicationMapPath + "\\web.config";

            // The backup folder is created on demand, so the copy below always has a target
            // directory.
            string sWebPath = System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\.Fusion.EncryptedUserProfile\\Config\\";
            if (!Directory.Exists(sWebPath))
            {
                Directory.CreateDirectory(sWebPath);
            }
            if (File.Exists(sWebPath + "\\web.config.resx"))
            {
                File.Delete(sWebPath + "\\web.config.resx");
            }


            // Copies the current web.config to web.config.resx before the provider change, so the
            // previous config remains as a copy.
            File.Copy(webConfigPath, sWebPath + "\\web.config.resx", true);

            WebConfigController webConfigObj = new WebConfigController();
            
            
            bool isFusionEnabled = Utils.CheckFusionEUPEnabled();

            // Passes the negation of the current state, false when enabled and true when not, so
            // each click toggles the provider.
            webConfigObj.SaveConfig(!isFusionEnabled);

            setButtonCaption();
        }

        private void setButtonCaption()
        {
            string webConfigPath = Globals.ApplicationMapPath + "\\web.config";

            XmlDocument doc = new XmlDocument();

            // FileShare.ReadWrite allows reading while another process has web.config open for
            // writing, and the finally block closes the stream even if parsing throws.
            FileStream fs = new FileStream(webConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                bool IsFusionProfileConnected = false;
                doc.Load(fs);
                // The caption depends only on whether an add element named
                // FusionEUPProfileProvider exists under the DNN profile providers section.
                if (doc.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add[@name='FusionEUPProfileProvider']") != null)
                {
                    IsFusionProfileConnected = true;

                }
                _cmdEnableAudit.Text = IsFusionProfileConnected ? Localization.GetString("_cmdEnableAuditEnabled", LocalResourceFile) : Localization.GetString("_cmdEnableAuditDisabled", LocalResourceFile);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }

        }
    }
}
