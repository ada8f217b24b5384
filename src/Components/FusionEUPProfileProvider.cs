/*
 * Keeps chosen profile properties encrypted in storage and decrypted on the UserInfo in memory.
 * After the base DNN provider loads a profile, those properties are decrypted. Before the base
 * provider saves one, they are encrypted, then decrypted again once the save ends. Both directions
 * share one helper, which reads the key and IV from global settings and rewrites the non-empty
 * values of properties whose definition id is in the allowed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Profile;

namespace Fusion.EncryptedUserProfile.Components
{
    /// <summary>
    /// Profile provider that keeps the properties listed in Fusion_EUP_ProfilesAllowed encrypted at rest
    /// </summary>
    public class FusionEUPProfileProvider : DNNProfileProvider
    {
        public override void GetUserProfile(ref UserInfo user)
        {
            base.GetUserProfile(ref user);
            cryptAllowedProperties(user, CryptoHelper.decrypt);
        }

        public override void UpdateUserProfile(UserInfo user)
        {
            cryptAllowedProperties(user, CryptoHelper.encrypt);
            try
            {
                base.UpdateUserProfile(user);
            }
            finally
            {
                // Runs even when the base save throws, so the caller's UserInfo is not left
                // holding cipher text.
                cryptAllowedProperties(user, CryptoHelper.decrypt);
            }
        }

        private static void cryptAllowedProperties(UserInfo user, Func<string, string, string, string> crypt)
        {
            string cryptoIV = Utils.ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_IV));
            string cryptoKey = Utils.ReturnDecryptedSettingValue(GlobalSettingsController.GetSettingValue(Consts._c_Sett_Crypto_Key));

            var allowedIds = new HashSet<int>(ProfilesAllowedController.GetProfilesAllowed().Select(item => item.PropertyDefinitionId));
            foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
            {
                // Null or empty values are skipped, so a blank property stays blank.
                if (allowedIds.Contains(property.PropertyDefinitionId) && !string.IsNullOrEmpty(property.PropertyValue))
                {
                    property.PropertyValue = crypt(property.PropertyValue, cryptoKey, cryptoIV);
                }
            }
        }
    }
}
