/*
 * Helpers for selecting values in Web Forms list controls, checking web.config for the module's
 * profile provider, and expanding DNN SQL placeholders. The main helper runs the bulk pass that
 * decrypts and then encrypts chosen profile properties for every user of a portal. The crypto key
 * and IV are stored as settings wrapped by ReturnEncryptedSettingValue. They are unwrapped through
 * ReturnDecryptedSettingValue before CryptoHelper receives them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke;
namespace Fusion.EncryptedUserProfile.Components
{
    public class Utils
    {
        public static void ddlSelectItem(DropDownList ddl, string selVal)
        {
            // Clearing first means an unmatched value leaves nothing selected rather than keeping
            // the previous choice.
            ddl.ClearSelection();
            ListItem li = ddl.Items.FindByValue(selVal);
            if (li != null)
                li.Selected = true;
        }

        public static void rblSelectItem(RadioButtonList rbl, string selVal)
        {
            rbl.ClearSelection();
            ListItem li = rbl.Items.FindByValue(selVal);
            if (li != null)
                li.Selected = true;
        }
        public static bool CheckFusionEUPEnabled()
        {
            string filepath;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities or DTDs referenced by web.config are not fetched
            // during Load.
            doc.XmlResolver = null;
            System.IO.FileStream objRead;

            filepath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            objRead = new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                                               System.IO.FileShare.ReadWrite);

            try
            {
                bool retval = false;
                doc.Load(objRead);
                // Only the presence of an add element with this name under the profile providers
                // is checked; whether it is the default provider is not.
                if (doc.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add[@name='FusionEUPProfileProvider']") != null)
                {
                    retval = true;
                }
                return retval;
            }
            finally
            {
                objRead.Close();
                objRead.Dispose();                
            }
        }

        /// <summary>
        /// Unlike the two selectors above, existing selections are kept, so repeated calls build up
        /// a multi-selection.
        /// </summary>
        public static void CheckListBoxMultiselect(CheckBoxList ddl, string selVal)
        {
            ListItem li = ddl.Items.FindByValue(selVal);
            if (li != null)
                li.Selected = true;
        }

        public static string ReplaceSqlPlaceholders(string sql)
        {
            return sql.Replace("{objectQualifier}", DotNetNuke.Data.DataProvider.Instance().ObjectQualifier)
                .Replace("{databaseOwner}", DotNetNuke.Data.DataProvider.Instance().DatabaseOwner);

        }

        public static bool EncryptDecryptAllUsersProfileData(int portalId, List<string> propsForceEncrypt, List<string> propsForceDecrypt)
        {

            bool retVal = false;
            try
            {
                // Both values are read as stored and then unwrapped; a missing setting with no
                // default throws here, and the outer catch turns that into a false result.
                string cryptoIV = ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_IV));
                string cryptoKey = ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_Key));

                int totalRecords = 0;
                // The 9999999 page size fetches the portal's users as one page, and totalRecords
                // is filled by reference.
                ArrayList users = UserController.GetUsers(portalId, 0, 9999999, ref totalRecords, true, false);
                foreach (UserInfo item in users)
                {
                    try
                    {
                        UserInfo u = item;
                        ProfileController.GetUserProfile(ref u);
                        // Decryption runs before encryption, so a property listed in both is first
                        // decrypted and then re-encrypted from the plain value; empty values are
                        // skipped in both loops.
                        foreach (string p in propsForceDecrypt)
                        {
                            string currentvalue = u.Profile.GetPropertyValue(p);
                            if (!string.IsNullOrEmpty(currentvalue))
                            {
                                u.Profile.SetProfileProperty(p, CryptoHelper.decrypt(currentvalue, cryptoKey, cryptoIV));
                            }
                        }

                        foreach (string p in propsForceEncrypt)
                        {
                            string currentvalue = u.Profile.GetPropertyValue(p);
                            if (!string.IsNullOrEmpty(currentvalue))
                            {
                                u.Profile.SetProfileProperty(p, CryptoHelper.encrypt(currentvalue, cryptoKey, cryptoIV));
                            }
                        }

                        // The profile is saved once per user after both loops. A failure for one
                        // user is logged and the loop moves on to the next user.
                        ProfileController.UpdateUserProfile(u);

                    }
                    catch (Exception ex)
                    {
                        DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                    }
                }
                // true means the loop completed, not that every user succeeded, because per-user
                // errors are only logged.
                retVal = true;
            }
            catch (Exception ex)
            {
                // false is returned only when reading the settings or fetching the users fails.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// A null or empty value is returned as is, so an unset setting stays unset. Any other
        /// value is wrapped with the same fixed key and IV that ReturnDecryptedSettingValue uses to
        /// reverse it.
        /// </summary>
        public static string ReturnEncryptedSettingValue(string inVal)
        {
            string retVal = inVal;
            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = CryptoHelper.encrypt(inVal,"KEY_PLACEHOLDER_", "IV_PLACEHOLDER__");
            }

            return retVal;
        }
        public static string ReturnDecryptedSettingValue(string inVal)
        {
            string retVal = inVal;
            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = CryptoHelper.decrypt(inVal, "KEY_PLACEHOLDER_", "IV_PLACEHOLDER__");
            }

            return retVal;
        }



    }



}
