/*
 * Checks the rules the jobs rest on, mostly by calling the module's classes directly. It covers
 * CryptoHelper and the encrypting setters of FusionEUP_LicenseDomainsInfo, and the add, read,
 * update, count and delete of license domains. It also covers the recheck of stale domains seen
 * after a site restart, the count of evaluation days from a host's stored start, and the defaults
 * and errors of GlobalSettingsController. The database is shared with JobTests and the running
 * site, so each test that adds or changes rows removes or restores them in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using Fusion.EncryptedUserProfile.Components;
using Fusion.EncryptedUserProfile.Components.Licensing;
using Xunit;

namespace Fusion.EncryptedUserProfile.Tests
{
    /// <summary>The rules and error paths that the jobs rest on, against PostgreSQL.</summary>
    public class RulesTests
    {
        [Fact]
        public void CryptoHelperAndLicenseDomainsInfo_RoundTrip()
        {
            // Encrypting with a 16-character key and IV must change the text and decrypt back to
            // it exactly.
            string cipher = CryptoHelper.encrypt("555-0100", "0123456789abcdef", "fedcba9876543210");
            Assert.NotEqual("555-0100", cipher);
            Assert.Equal("555-0100", CryptoHelper.decrypt(cipher, "0123456789abcdef", "fedcba9876543210"));

            // EncryptInput is set before Domain and DomainStatus are assigned, so those setters
            // store cipher text and the Decrypted properties give the plain values back. The next
            // test leaves EncryptInput off, and there Domain reads back as given.
            var info = new FusionEUP_LicenseDomainsInfo { EncryptInput = true };
            info.Domain = "www.example.org";
            info.DomainStatus = "DomainNotLicensed";
            Assert.NotEqual("www.example.org", info.Domain);
            Assert.Equal("www.example.org", info.DecryptedDomain);
            Assert.Equal("DomainNotLicensed", info.DecryptedDomainDomainStatus);
        }

        [Fact]
        public void LicenseDomainsController_AddsGetsUpdatesCountsAndDeletes()
        {
            var controller = new FusionEUP_LicenseDomainsController();
            // Counts are checked relative to the starting count, since the table may already hold
            // rows.
            int before = controller.CountAll();
            int id = controller.Add(new FusionEUP_LicenseDomainsInfo { Domain = "a.example", LastCheck = "1/2/2026", DomainStatus = "DomainNotLicensed" });
            try
            {
                Assert.Equal(before + 1, controller.CountAll());
                FusionEUP_LicenseDomainsInfo item = controller.GetItem(id);
                Assert.Equal("a.example", item.Domain);
                item.Domain = "b.example";
                controller.Update(item);
                Assert.Equal("b.example", controller.GetAll().Single(d => d.DomainLicId == id).Domain);
            }
            finally { controller.Delete(id); }
            // After Delete, GetItem gives null for the id and the count is back to where it
            // started.
            Assert.Null(controller.GetItem(id));
            Assert.Equal(before, controller.CountAll());
        }

        [Fact]
        public void LicenseMonitor_RechecksOnlyDomainsCheckedOverSevenDaysAgo()
        {
            var controller = new FusionEUP_LicenseDomainsController();
            var usa = new CultureInfo("en-US");
            // Adds an encrypted row with status LocalLimitExceeded whose last check lies the given
            // number of days back, written in en-US format; the same culture parses it back below.
            Func<string, int, int> add = (domain, daysAgo) =>
            {
                var info = new FusionEUP_LicenseDomainsInfo { EncryptInput = true };
                info.Domain = domain;
                info.DomainStatus = "LocalLimitExceeded";
                info.LastCheck = DateTime.Now.AddDays(-daysAgo).ToString(usa);
                return controller.Add(info);
            };
            // 8 days is over the seven-day limit and 2 days is under it.
            int old = add("old.example", 8), recent = add("recent.example", 2);
            try
            {
                // The no-op edit restarts the site. Afterwards the old row must say
                // DomainNotLicensed with today's date, while the recent row keeps its status and
                // its date from 2 days ago.
                Site.EditWebConfig(doc => { });
                Assert.Equal("DomainNotLicensed", controller.GetItem(old).DecryptedDomainDomainStatus);
                Assert.Equal(DateTime.Today, Convert.ToDateTime(controller.GetItem(old).DecryptedDomainLastCheck, usa).Date);
                Assert.Equal("LocalLimitExceeded", controller.GetItem(recent).DecryptedDomainDomainStatus);
                Assert.Equal(DateTime.Today.AddDays(-2), Convert.ToDateTime(controller.GetItem(recent).DecryptedDomainLastCheck, usa).Date);
            }
            finally
            {
                controller.Delete(old);
                controller.Delete(recent);
            }
        }

        [Fact]
        public void EvaluationDaysLeft_CountFromFirstSightOfHost()
        {
            // The setting name holds the host in lower case, as the two constants show.
            const string host = "Days.Example", setting = "EvaluationStart_days.example";
            try
            {
                // A host with no stored start gives 30, and a second call still gives 30, so the
                // count runs from the first call and does not restart with each one.
                Assert.Equal(30, LicenseTools.ReturnEvaluationDaysLeft(host));
                Assert.Equal(30, LicenseTools.ReturnEvaluationDaysLeft(host));
                // A start one day and one minute back gives 29; 31 days back must leave no days (0
                // or less).
                GlobalSettingsController.SetSettingValue(setting, Utils.ReturnEncryptedSettingValue(DateTime.Now.AddDays(-1).AddMinutes(-1).ToString("o", CultureInfo.InvariantCulture)));
                Assert.Equal(29, LicenseTools.ReturnEvaluationDaysLeft(host));
                GlobalSettingsController.SetSettingValue(setting, Utils.ReturnEncryptedSettingValue(DateTime.Now.AddDays(-31).ToString("o", CultureInfo.InvariantCulture)));
                Assert.True(LicenseTools.ReturnEvaluationDaysLeft(host) <= 0);
            }
            finally { Site.Execute("DELETE FROM dbo.Fusion_EUP_GlobalOptions WHERE SettingName = @0", setting); }
        }

        [Fact]
        public void GlobalSettings_StoreValuesGiveDefaultsAndRefuseUnknownNames()
        {
            // Keeps the Crypto_Key row as stored, normally an encrypted value, so finally can put
            // it back unchanged; null means there was no row.
            string saved = Site.Scalar<string>("SELECT SettingValue FROM dbo.Fusion_EUP_GlobalOptions WHERE SettingName = 'Crypto_Key'");
            try
            {
                // SetSettingValue stores the value as given: "x" reads back as "x", and read as a
                // boolean it gives false.
                GlobalSettingsController.SetSettingValue("Crypto_Key", "x");
                Assert.Equal("x", GlobalSettingsController.GetSettingValue("Crypto_Key"));
                Assert.False(GlobalSettingsController.GetBoolSettingValue("Crypto_Key"));
                // With the row deleted, a known name gives an empty string, while an unknown name
                // throws ApplicationException.
                Site.Execute("DELETE FROM dbo.Fusion_EUP_GlobalOptions WHERE SettingName = 'Crypto_Key'");
                Assert.Equal("", GlobalSettingsController.GetSettingValue("Crypto_Key"));
                Assert.Throws<ApplicationException>(() => GlobalSettingsController.GetSettingValue("No_Such_Setting"));
            }
            finally { if (saved != null) GlobalSettingsController.SetSettingValue("Crypto_Key", saved); }
        }
    }
}
