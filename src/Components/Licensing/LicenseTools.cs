/*
 * Answers whether any domain of the installation is registered as valid and whether the evaluation
 * has run out, caching each answer for one hour in the ASP.NET cache. The evaluation start is
 * passed through the encrypting setting helper and stored in a global setting named after the
 * lower-cased host. It is written on the first call for that host, and the days left are counted
 * from it.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.Caching;
using DnnMasters.Fusion.LS.Client.LicService;

namespace Fusion.EncryptedUserProfile.Components.Licensing
{
    public class LicenseTools
    {
        public const int EvaluationDays = 30;
        private const string _c_DomainsCache = "FusionEUP_License_Domains_Cache";
        private const string _c_IsExpiredCache = "FusionEUP_License_IsExpired_Cache";

        /// <summary>
        /// True when some domain of this installation is registered as Valid
        /// </summary>
        public static bool IsAnyDomainRegistered()
        {
            object cached = HttpRuntime.Cache[_c_DomainsCache];
            if (cached != null)
                return (bool)cached;

            bool registered = new RegisteredLicenseMonitorEx().RegisteredDomainsPairs.ContainsValue(InstallationStatus.Valid);
            HttpRuntime.Cache.Insert(_c_DomainsCache, registered, null, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration);
            return registered;
        }

        /// <summary>
        /// Days left of the evaluation that started the first time this host was seen
        /// </summary>
        public static int ReturnEvaluationDaysLeft(string host)
        {
            string settingName = "EvaluationStart_" + host.ToLower();
            var setting = new GlobalOptionsRepository().GetItem(settingName);
            DateTime start = DateTime.Now;
            if (setting == null)
                GlobalSettingsController.SetSettingValue(settingName, Utils.ReturnEncryptedSettingValue(start.ToString("o", CultureInfo.InvariantCulture)));
            else
                start = DateTime.Parse(Utils.ReturnDecryptedSettingValue(setting.SettingValue), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // TimeSpan.Days truncates: a start 29.9 days ago gives 30 - 29 = 1, and one 31 days
            // ago gives -1.
            return EvaluationDays - (DateTime.Now - start).Days;
        }

        public static bool IsEvaluationExpired(string host)
        {
            // The cache key holds no host, so for an hour every host gets the answer computed for
            // whichever host was checked first.
            object cached = HttpRuntime.Cache[_c_IsExpiredCache];
            if (cached != null)
                return (bool)cached;

            // Zero days left already counts as expired.
            bool expired = ReturnEvaluationDaysLeft(host) <= 0;
            HttpRuntime.Cache.Insert(_c_IsExpiredCache, expired, null, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration);
            return expired;
        }
    }
}
