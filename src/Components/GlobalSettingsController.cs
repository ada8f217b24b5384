/*
 * Reads and writes named settings through GlobalOptionsRepository. A stored value takes precedence
 * over the defaults table in Consts. An unknown name with no default throws, and SetSettingValue
 * either updates or inserts by name.
 */
using Fusion.EncryptedUserProfile.Entities;
using System;

namespace Fusion.EncryptedUserProfile.Components
{
    public class GlobalSettingsController
    {
        public static string GetSettingValue(string settingName)
        {          

            using (var rep = new GlobalOptionsRepository())
            {
                GlobalOptionsInfo settingValue = rep.GetItem(settingName);
                if (settingValue != null)
                    return settingValue.SettingValue;
                // A name with no stored row still resolves if Consts lists a default, so a setting
                // works before it is first saved.
                if (Consts._c_Sett_Default_Values.ContainsKey(settingName))
                {
                    return Consts._c_Sett_Default_Values[settingName];
                }
                throw new ApplicationException(string.Format("Setting name: [{0}] was not found", settingName));
            }
        }

        public static string SetSettingValue(string settingName, string settingValue)
        {
            using (var rep = new GlobalOptionsRepository())
            {
                GlobalOptionsInfo check = rep.GetItem(settingName);

                // An existing row is updated and a missing name is inserted, which keeps one row
                // per name as long as writes go through this method.
                if (check != null)
                {
                    check.SettingValue = settingValue;
                    rep.UpdateItem(check);
                }
                else
                {
                    check = new GlobalOptionsInfo() { SettingName = settingName, SettingValue = settingValue };
                    rep.InsertItem(check);
                }
                // The result is always an empty string.
                return string.Empty;
            }
        }

        public static bool GetBoolSettingValue(string settingName)
        {
            bool outValue = false;
            string tempValue = GetSettingValue(settingName);

            // bool.TryParse accepts only "true" or "false" in any letter case; any other stored
            // value returns false instead of throwing.
            if (bool.TryParse(tempValue, out outValue))
            {
                return outValue;
            }
            else
            {
                return false;
            }
            
        }
    }   
}
