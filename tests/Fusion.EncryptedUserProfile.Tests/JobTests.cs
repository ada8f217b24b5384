/*
 * Runs each module job end to end over HTTP against the running host site, using the Site helpers:
 * page loads, WebForms postbacks, web.config edits with their restarts, and direct SQL on
 * dbo.UserProfile and the module's tables. A test that changes shared state sets it up with
 * UseKeyAndAllow or direct updates, and puts it back in finally. That way the next test starts
 * with the fixed key and IV, an empty list of encrypted properties, user 1 signed in and plain
 * stored values. Expected cipher texts are computed with CryptoHelper.encrypt over the same Key
 * and IV that UseKeyAndAllow stores. Results the site may finish after it answers are checked with
 * WaitFor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using Fusion.EncryptedUserProfile.Components;
using Xunit;

namespace Fusion.EncryptedUserProfile.Tests
{
    /// <summary>One test a job, through the running host site as a user runs it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Both values have 16 characters. Stored values are compared with CryptoHelper.encrypt
        /// over this pair, so those comparisons hold only while UseKeyAndAllow has put the same
        /// pair into the settings.
        /// </summary>
        private const string Key = "0123456789abcdef", IV = "fedcba9876543210";

        /// <summary>
        /// Stores the fixed Key and IV, each passed through Utils.ReturnEncryptedSettingValue, then
        /// replaces the whole list of encrypted properties with propertyIds. With no ids the list
        /// is left empty, which is how the finally blocks reset it.
        /// </summary>
        private static void UseKeyAndAllow(params int[] propertyIds)
        {
            GlobalSettingsController.SetSettingValue(Consts._c_Sett_Crypto_Key, Utils.ReturnEncryptedSettingValue(Key));
            GlobalSettingsController.SetSettingValue(Consts._c_Sett_Crypto_IV, Utils.ReturnEncryptedSettingValue(IV));
            Site.Execute("DELETE FROM dbo.Fusion_EUP_ProfilesAllowed");
            foreach (int id in propertyIds) ProfilesAllowedController.AddProfileAllowed(new ProfilesAllowedInfo { PropertyDefinitionId = id });
        }

        /// <summary>
        /// Polls the condition up to 60 times, half a second apart (about 30 seconds), then asserts
        /// it once more, so a condition that is still false fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 60 && !condition(); i++) Thread.Sleep(500);
            Assert.True(condition());
        }

        [Fact]
        public void ModuleView_ShowsThreePanelsActionAndEvaluationMessage()
        {
            string page = Site.Get();
            Assert.Contains("module$_ctlGlobalOptions$btnSaveSettings", page);
            Assert.Contains("module$_ctlProfileConfig$_lnkUpdate", page);
            Assert.Contains("module$_ctlFEUPLicense$_btnCheck", page);
            Assert.Contains(">Module Settings</a>", page);
            Assert.Contains("Your evaluation will expire in 30 days for domain: 127.0.0.1", page);
        }

        [Fact]
        public void Generate_FillsKeyAndIVWith16Characters()
        {
            // Generated values need 16 characters from the Base64 alphabet. The DoesNotMatch
            // rejects a pair made only of lowercase hex digits, like the fixed Key and IV, and the
            // two values must differ.
            string page = Site.PostBack(Site.Get(), "_ctlGlobalOptions$btnGenerateKeyValues");
            string key = Site.InputValue(page, "_ctlGlobalOptions$_txtCrypto_Key"), iv = Site.InputValue(page, "_ctlGlobalOptions$_txtCrypto_IV");
            Assert.Matches("^[A-Za-z0-9+/]{16}$", key);
            Assert.Matches("^[A-Za-z0-9+/]{16}$", iv);
            Assert.DoesNotMatch("^[0-9a-f]*$", key + iv);
            Assert.NotEqual(key, iv);
        }

        [Fact]
        public void Save_StoresEncryptedAndShowsDecrypted()
        {
            // The pair stays saved after this test, so tests that need the fixed Key call
            // UseKeyAndAllow first.
            Site.PostBack(Site.Get(), "_ctlGlobalOptions$btnSaveSettings", "_ctlGlobalOptions$_txtCrypto_Key", "aaaabbbbccccdddd", "_ctlGlobalOptions$_txtCrypto_IV", "1111222233334444");
            string stored = Site.Scalar<string>("SELECT SettingValue FROM dbo.Fusion_EUP_GlobalOptions WHERE SettingName = @0", "Crypto_Key");
            // The Crypto_Key row must hold something other than the plain text, yet
            // Utils.ReturnDecryptedSettingValue must turn it back into it; a fresh page load must
            // then show both values decrypted.
            Assert.NotEqual("aaaabbbbccccdddd", stored);
            Assert.Equal("aaaabbbbccccdddd", Utils.ReturnDecryptedSettingValue(stored));
            string page = Site.Get();
            Assert.Equal("aaaabbbbccccdddd", Site.InputValue(page, "_ctlGlobalOptions$_txtCrypto_Key"));
            Assert.Equal("1111222233334444", Site.InputValue(page, "_ctlGlobalOptions$_txtCrypto_IV"));
        }

        [Fact]
        public void ProviderSwitch_BacksUpWebConfigAndTogglesProviderNode()
        {
            UseKeyAndAllow(3);
            // The plain phones (property 3) of users 1 to 3 are kept so finally can restore them;
            // user 2's phone is the value looked for on Users.aspx.
            string[] phones = { Site.StoredValue(1, 3), Site.StoredValue(2, 3), Site.StoredValue(3, 3) };
            string plain = phones[1], webConfig = Path.Combine(Site.Path, "web.config"), config = File.ReadAllText(webConfig);
            // Cipher texts are written straight into the table, so only a provider that decrypts
            // can show the plain phone.
            for (int user = 1; user <= 3; user++)
                Site.Execute("UPDATE dbo.UserProfile SET PropertyValue = @0 WHERE UserID = @1 AND PropertyDefinitionID = 3", CryptoHelper.encrypt(phones[user - 1], Key, IV), user);
            try
            {
                // The toggle is a single button whose caption gives the current state; each
                // postback switches it.
                string page = Site.Get();
                Assert.Contains("value=\"Encrypted profile provider is disabled: enable it\"", page);
                page = Site.PostBack(page, "_ctlGlobalOptions$_cmdEnableAudit");
                Assert.Contains("value=\"Encrypted profile provider is enabled: disable it\"", page);
                // Enabling leaves a web.config.resx backup under the module folder and sets
                // defaultProvider. Changing web.config restarts the site, so Restarted waits
                // before Users.aspx is read.
                Assert.True(File.Exists(Path.Combine(Site.Path, "DesktopModules/.Fusion.EncryptedUserProfile/Config/web.config.resx")));
                Assert.Contains("defaultProvider=\"FusionEUPProfileProvider\"", File.ReadAllText(webConfig));
                Site.Restarted();
                Assert.Contains(">" + plain + "</td>", Site.Get("Users.aspx"));

                // Disabling removes every mention of FusionEUPProfileProvider from web.config;
                // after the restart the list no longer shows the plain phone.
                page = Site.PostBack(Site.Get(), "_ctlGlobalOptions$_cmdEnableAudit");
                Assert.Contains("value=\"Encrypted profile provider is disabled: enable it\"", page);
                Assert.DoesNotContain("FusionEUPProfileProvider", File.ReadAllText(webConfig));
                Site.Restarted();
                Assert.DoesNotContain(">" + plain + "</td>", Site.Get("Users.aspx"));

                // Signing in as user 2 restarts the site, and that user's page must have no toggle
                // button.
                Site.SignIn(2);
                Assert.DoesNotContain("_cmdEnableAudit", Site.Get());
            }
            finally
            {
                // The saved text is written back before SignIn(1). The edit SignIn makes loads the
                // restored file and waits for the one restart that both changes cause.
                File.WriteAllText(webConfig, config);
                Site.SignIn(1);
                for (int user = 1; user <= 3; user++)
                    Site.Execute("UPDATE dbo.UserProfile SET PropertyValue = @0 WHERE UserID = @1 AND PropertyDefinitionID = 3", phones[user - 1], user);
                UseKeyAndAllow();
            }
        }

        [Fact]
        public void PropertiesList_ChecksTheEncryptedOnes()
        {
            // Property 2 becomes the only encrypted one. Each pattern accepts checked before or
            // after value, so either attribute order matches.
            UseKeyAndAllow(2);
            try
            {
                string page = Site.Get();
                Assert.Contains(">Telephone</label>", page);
                Assert.Matches("checked=\"checked\"[^>]*value=\"2\"|value=\"2\"[^>]*checked=\"checked\"", page);
                Assert.DoesNotMatch("checked=\"checked\"[^>]*value=\"1\"|value=\"1\"[^>]*checked=\"checked\"", page);
            }
            finally { UseKeyAndAllow(); }
        }

        [Fact]
        public void Update_EncryptsChosenDecryptsDroppedAndRefusesTwoInEvaluation()
        {
            UseKeyAndAllow(99); // a record whose property definition was deleted
            // The plain property 3 and property 1 values of users 1 and 2 are kept as the results
            // that decryption must give back.
            string[] phones = { Site.StoredValue(1, 3), Site.StoredValue(2, 3) }, firstNames = { Site.StoredValue(1, 1), Site.StoredValue(2, 1) };
            try
            {
                // Each checkbox field is named by its position in the list and carries the
                // property id as its value, so item 2 with value 3 chooses property 3. Only the
                // fields given are posted, so every other box counts as unchecked.
                string page = Site.PostBack(Site.Get(), "_ctlProfileConfig$_lnkUpdate", "_ctlProfileConfig$_chklstProfiles$2", "3");
                Assert.Contains("The settings were saved.", page);
                WaitFor(() => Site.StoredValue(2, 3) == CryptoHelper.encrypt(phones[1], Key, IV) && Site.StoredValue(1, 3) == CryptoHelper.encrypt(phones[0], Key, IV));

                // Choosing only property 1 must decrypt property 3 back to the plain phone and
                // encrypt property 1.
                Site.PostBack(Site.Get(), "_ctlProfileConfig$_lnkUpdate", "_ctlProfileConfig$_chklstProfiles$0", "1");
                WaitFor(() => Site.StoredValue(2, 3) == phones[1] && Site.StoredValue(2, 1) == CryptoHelper.encrypt(firstNames[1], Key, IV));
                // The list now holds only id 1, so earlier entries, 99 among them, were replaced
                // rather than added to.
                Assert.Equal(new[] { 1 }, ProfilesAllowedController.GetProfilesAllowed().Select(p => p.PropertyDefinitionId));

                // Two boxes are refused as a whole during the evaluation: the message says nothing
                // was saved, and the list still holds only id 1.
                page = Site.PostBack(Site.Get(), "_ctlProfileConfig$_lnkUpdate", "_ctlProfileConfig$_chklstProfiles$0", "1", "_ctlProfileConfig$_chklstProfiles$3", "4");
                Assert.Contains("During the evaluation only one profile property can be encrypted. Nothing was saved.", page);
                Assert.Equal(new[] { 1 }, ProfilesAllowedController.GetProfilesAllowed().Select(p => p.PropertyDefinitionId));
            }
            finally
            {
                // A postback with no boxes empties the list, so property 1 is decrypted back to
                // its plain values before the next test.
                Site.PostBack(Site.Get(), "_ctlProfileConfig$_lnkUpdate");
                WaitFor(() => Site.StoredValue(2, 1) == firstNames[1]);
            }
        }

        [Fact]
        public void EncryptedProvider_StoresEncryptedAndReadsPlain()
        {
            UseKeyAndAllow(4);
            // The module's provider is called directly, with no web.config change or restart.
            var provider = new FusionEUPProfileProvider();
            UserInfo user = new UserInfo { UserID = 4, PortalID = 0 };
            try
            {
                // The plain DNN provider loads user 4's profile first, because SetProfileProperty
                // only changes a property already in ProfileProperties and ignores an unknown
                // name.
                new DotNetNuke.Security.Profile.DNNProfileProvider().GetUserProfile(ref user);
                user.Profile.SetProfileProperty("City", "Milan");
                // Only property 4, the allowed one, must be stored encrypted; property 2 keeps its
                // plain stored value.
                provider.UpdateUserProfile(user);
                Assert.Equal(CryptoHelper.encrypt("Milan", Key, IV), Site.StoredValue(4, 4));
                Assert.Equal("White", Site.StoredValue(4, 2));
                provider.GetUserProfile(ref user);
                Assert.Equal("Milan", user.Profile.GetPropertyValue("City"));
            }
            finally
            {
                // The plain value is put back with SQL, since the provider would store it
                // encrypted while property 4 is allowed.
                Site.Execute("UPDATE dbo.UserProfile SET PropertyValue = 'Rome' WHERE UserID = 4 AND PropertyDefinitionID = 4");
                UseKeyAndAllow();
            }
        }

        [Fact]
        public void LicenseCheck_AsksForKeyShowsRegisterLinkAndRefusesOffline()
        {
            const string key = "_ctlFEUPLicense$_txtLicenseKey", check = "_ctlFEUPLicense$_btnCheck", offline = "_ctlFEUPLicense$_chkOffline";
            // Each check is a fresh postback with one more field filled: no key, a key for the
            // online check, then the offline box with no offline key, with no verification code
            // and with a wrong code. Each step gives its own message.
            Assert.Contains("Please Enter License Key", Site.PostBack(Site.Get(), check));
            string page = Site.PostBack(Site.Get(), check, key, "ABC-123");
            Assert.Contains("This license is not registered for the domain: 127.0.0.1", page);
            Assert.Contains("href=\"http://www.vendor.example/register?domain=127.0.0.1", page);
            Assert.Contains("Please enter the offline license key.", Site.PostBack(Site.Get(), check, key, "ABC-123", offline, "on"));
            Assert.Contains("Please enter the verification code.", Site.PostBack(Site.Get(), check, key, "ABC-123", offline, "on", "_ctlFEUPLicense$_txtLicenseOfflineKey", "OFF"));
            page = Site.PostBack(Site.Get(), check, key, "ABC-123", offline, "on", "_ctlFEUPLicense$_txtLicenseOfflineKey", "OFF", "_ctlFEUPLicense$_txtEnterVerifyKey", "V");
            Assert.Contains("Your verification code is invalid! Offline license registration process incomplete", page);
            // After all these failures the site is still in evaluation.
            Assert.Contains("Your evaluation will expire in", Site.Get());
        }

        [Fact]
        public void ExpiredEvaluation_SaysSoAndPutsBannerAfterBodyOnEveryPage()
        {
            const string start = "EvaluationStart_127.0.0.1";
            GlobalSettingsController.SetSettingValue(start, Utils.ReturnEncryptedSettingValue(DateTime.Now.AddDays(-31).ToString("o", CultureInfo.InvariantCulture)));
            try
            {
                // Saving web.config unchanged still restarts the site before the pages are read.
                Site.EditWebConfig(doc => { });
                string page = Site.Get();
                Assert.Contains("Evaluation has expired for domain: 127.0.0.1", page);
                // The banner must be the first element inside body, on the module page and on
                // Users.aspx alike.
                Assert.Matches("<body>\\s*<div id=\"FusionEUP_EvaluationBanner\"", page);
                Assert.Matches("<body>\\s*<div id=\"FusionEUP_EvaluationBanner\"", Site.Get("Users.aspx"));
            }
            finally
            {
                // Resets the start to now, which gives back a full evaluation, and restarts the
                // site again.
                GlobalSettingsController.SetSettingValue(start, Utils.ReturnEncryptedSettingValue(DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
                Site.EditWebConfig(doc => { });
            }
        }

        [Fact]
        public void HelloWorld_AnswersSignedInUserAndRefusesAnonymous()
        {
            // The path follows the DesktopModules/{module folder}/API/{url} pattern that
            // ServicesRoutingManager maps.
            const string api = "DesktopModules/Fusion.EncryptedUserProfile/API/VPEcryptedProfile/HelloWorld";
            HttpResponseMessage response = Site.Send(HttpMethod.Post, api);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Hello World", response.Content.ReadAsStringAsync().Result);
            try
            {
                // With SignedInUserId set to -1 the caller is anonymous, and the same call must be
                // refused with 401.
                Site.SignIn(-1);
                Assert.Equal(HttpStatusCode.Unauthorized, Site.Send(HttpMethod.Post, api).StatusCode);
            }
            finally { Site.SignIn(1); }
        }
    }
}
