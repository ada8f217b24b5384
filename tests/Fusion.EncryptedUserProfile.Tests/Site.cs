/*
 * Gives the tests one way into the running host site and its database. It sends plain HTTP
 * requests, builds WebForms postbacks from a fetched page, reads an input's value, edits
 * web.config and waits out the restart this causes, and switches the signed-in user through the
 * SignedInUserId appSetting. It also runs direct SQL through DataContext. All tests share this
 * site, database and web.config, so the assembly turns off test parallelization. Module field
 * names are passed without the "module$" prefix, which the helpers add.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using DotNetNuke.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fusion.EncryptedUserProfile.Tests
{
    /// <summary>The running host site (stubs/Site/start.sh) and its database.</summary>
    public static class Site
    {
        public const string Module = "module$";
        /// <summary>
        /// Climbs five folders from the test output folder to the site's folder under .run, where
        /// its web.config is edited.
        /// </summary>
        public static readonly string Path = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../.run/site"));
        /// <summary>
        /// One client serves all tests; its base address comes from the SiteUrl appSetting, and
        /// each request may take up to three minutes.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["SiteUrl"]), Timeout = TimeSpan.FromMinutes(3) };

        public static HttpResponseMessage Send(HttpMethod method, string path, IEnumerable<KeyValuePair<string, string>> form = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (form != null) request.Content = new FormUrlEncodedContent(form);
            // Blocks on the task, so every helper here is synchronous.
            return Client.SendAsync(request).Result;
        }

        public static string Get(string path = "Default.aspx")
        {
            return Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page back with its hidden fields, the given fields and the control that caused it.</summary>
        public static string PostBack(string page, string eventTarget, params string[] fields)
        {
            // Hidden fields are found only when written as type, name, id and value in that order.
            // Any __EVENTTARGET is dropped so that it is sent once, with the chosen value.
            var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)))
                .Where(f => f.Key != "__EVENTTARGET").ToList();
            // A name ending in _lnkUpdate goes into __EVENTTARGET, as a link button posts; any
            // other name is posted as a field with value x, as a submit button sends its name.
            // Example: "_ctlGlobalOptions$btnSaveSettings" gives an empty __EVENTTARGET and
            // module$_ctlGlobalOptions$btnSaveSettings=x.
            form.Add(new KeyValuePair<string, string>("__EVENTTARGET", eventTarget.EndsWith("_lnkUpdate") ? Module + eventTarget : ""));
            if (!eventTarget.EndsWith("_lnkUpdate")) form.Add(new KeyValuePair<string, string>(Module + eventTarget, "x"));
            // The fields come as name, value pairs. Only these and the hidden fields are posted,
            // so a checkbox not named here counts as unchecked.
            for (int i = 0; i < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(Module + fields[i], fields[i + 1]));
            return Send(HttpMethod.Post, "Default.aspx", form).Content.ReadAsStringAsync().Result;
        }

        public static string InputValue(string page, string id)
        {
            // Takes the first input tag whose name is the prefixed id and returns its decoded
            // value. With no such tag or no value attribute the result is an empty string.
            string input = Regex.Match(page, "<input[^>]*name=\"" + Regex.Escape(Module + id) + "\"[^>]*>").Value;
            return WebUtility.HtmlDecode(Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>Changes the site's web.config and waits for the site to restart on it.</summary>
        public static void EditWebConfig(Action<XmlDocument> edit)
        {
            string file = System.IO.Path.Combine(Path, "web.config");
            var doc = new XmlDocument();
            doc.Load(file);
            edit(doc);
            doc.Save(file);
            Restarted();
        }

        public static void Restarted()
        {
            Thread.Sleep(3000);
            // while the site restarts, an answer may be something else than the page
            for (int i = 0; i < 60 && !Get("Users.aspx").Contains("<title>Users</title>"); i++) Thread.Sleep(1000);
        }

        public static void SignIn(int userId)
        {
            // The UserController in the stubs reads this appSetting as the current user id, and -1
            // makes the caller anonymous. The add element must already exist, and the edit
            // restarts the site.
            EditWebConfig(doc => ((XmlElement)doc.SelectSingleNode("//appSettings/add[@key='SignedInUserId']")).SetAttribute("value", userId.ToString()));
        }

        public static T Scalar<T>(string sql, params object[] args)
        {
            // Each call opens and disposes its own DataContext; args fill @0, @1 and so on in
            // order.
            using (IDataContext context = DataContext.Instance()) return context.ExecuteScalar<T>(CommandType.Text, sql, args);
        }

        public static void Execute(string sql, params object[] args)
        {
            using (IDataContext context = DataContext.Instance()) context.Execute(CommandType.Text, sql, args);
        }

        public static string StoredValue(int userId, int propertyId)
        {
            // Reads the raw stored value, cipher text included, going round every profile
            // provider.
            return Scalar<string>("SELECT PropertyValue FROM dbo.UserProfile WHERE UserID = @0 AND PropertyDefinitionID = @1", userId, propertyId);
        }
    }
}
