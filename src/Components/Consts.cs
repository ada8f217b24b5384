/*
 * Holds the setting names under which the crypto key and IV are stored, two fixed key and IV
 * strings, and a default-value map keyed by those two setting names.
 */
using System.Collections.Generic;

namespace Fusion.EncryptedUserProfile.Components
{
    public class Consts
    {
        public const string _c_Sett_Crypto_Key = "Crypto_Key";
        public const string _c_Sett_Crypto_IV = "Crypto_IV";
        
        public const string sKey = "KEY_PLACEHOLDER_";
        public const string sIV = "IV_PLACEHOLDER__";

        public static Dictionary<string, string> _c_Sett_Default_Values = new System.Collections.Generic.Dictionary<string, string> { 
        { _c_Sett_Crypto_Key, "" },
        { _c_Sett_Crypto_IV, "" } };
        
    }
}
