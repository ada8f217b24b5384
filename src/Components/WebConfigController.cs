/*
 * Rewrites the site's web.config to add or remove the encrypted profile provider and to set the
 * profiles section's default provider to it or back to DNNProfileProvider.
 */
using System.Xml;

namespace Fusion.EncryptedUserProfile.Components
{
    public class WebConfigController
    {
        private const string _c_ProviderName = "FusionEUPProfileProvider";

        /// <summary>
        /// Makes the encrypted profile provider the site's default profile provider, or puts DNNProfileProvider back
        /// </summary>
        public void SaveConfig(bool enable)
        {
            string filepath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            XmlDocument doc = new XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(filepath);

            XmlElement profiles = (XmlElement)doc.SelectSingleNode("//configuration/dotnetnuke/profiles");
            XmlNode providers = profiles.SelectSingleNode("providers");
            // Any existing entry is removed first, so enabling twice leaves a single entry.
            XmlNode fusionNode = providers.SelectSingleNode("add[@name='" + _c_ProviderName + "']");
            if (fusionNode != null)
                providers.RemoveChild(fusionNode);

            if (enable)
            {
                XmlElement add = doc.CreateElement("add");
                add.SetAttribute("name", _c_ProviderName);
                add.SetAttribute("type", "Fusion.EncryptedUserProfile.Components.FusionEUPProfileProvider, Fusion.EncryptedUserProfile");
                providers.AppendChild(add);
            }
            profiles.SetAttribute("defaultProvider", enable ? _c_ProviderName : "DNNProfileProvider");
            // Changing web.config makes ASP.NET restart the application.
            doc.Save(filepath);
        }
    }
}
