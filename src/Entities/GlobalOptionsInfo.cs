/*
 * Maps one row of the Fusion_EUP_GlobalOptions table as a name/value setting, keyed by the setting
 * name, which callers must supply since it is not auto-incremented.
 */
using DotNetNuke.ComponentModel.DataAnnotations;


namespace Fusion.EncryptedUserProfile.Entities
{
    [TableName("Fusion_EUP_GlobalOptions")]
    [PrimaryKey("SettingName", AutoIncrement = false)]
    public class GlobalOptionsInfo
    {
        
        public string SettingName { get; set; }

        public string SettingValue { get; set; }
    }
}
