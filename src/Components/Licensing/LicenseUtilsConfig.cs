/*
 * Licence helpers: they take the domain alias from the request host and build the licence client
 * for that alias and this assembly. They also locate, read and write the licence file under
 * App_Data with XmlSerializer, and decide per request whether the banner filter goes on the
 * response.
 */
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using DnnMasters.Fusion.LS.Client;

namespace Fusion.EncryptedUserProfile.Components.Licensing
{
    public class LicenseUtilsConfig
    {
        /// <summary>
        /// The domain alias a licence is checked for: the request's host in lower case
        /// </summary>
        public static string ReturnProperAlias(HttpRequest request)
        {
            return request.Url.Host.ToLower();
        }

        public static LicenseUtility ReturnLicenseInstallationStatus(HttpRequest request, string licenseKey)
        {
            return new LicenseUtility(Assembly.GetExecutingAssembly(), licenseKey, ReturnProperAlias(request));
        }

        public static string ReturnLicenseKeyFileName()
        {
            return Path.Combine(DotNetNuke.Common.Globals.ApplicationMapPath, "App_Data", "Fusion.EncryptedUserProfile.license.xml");
        }

        public static void Serialize(string fileName, object obj)
        {
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
        }

        public static object Deserialize(string fileName, object obj)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Only the runtime type of obj is used and a new object is returned; a missing
                // file makes the FileStream constructor throw.
                return new XmlSerializer(obj.GetType()).Deserialize(stream);
            }
        }

        /// <summary>
        /// Puts the evaluation banner on the response when no domain is registered and the evaluation has expired
        /// </summary>
        public static void FilterCheckLicenseIsValid(HttpApplication application, HttpRequest request)
        {
            // Registration is checked first, so a site with a valid domain never reads or records
            // an evaluation start.
            if (!LicenseTools.IsAnyDomainRegistered() && LicenseTools.IsEvaluationExpired(request.Url.Host))
            {
                // The banner filter wraps the current filter, so any filter set earlier stays in
                // the chain.
                application.Response.Filter = new EvaluationFilterInfo(application.Response.Filter);
            }
        }
    }
}
