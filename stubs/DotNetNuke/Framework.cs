// Stand-in of the DNN platform: provider configuration, service locators, host and portal settings, globals.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Web;
using System.Xml;
using DotNetNuke.Data;

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        public Provider(XmlAttributeCollection attributes)
        {
            Attributes = new NameValueCollection();
            foreach (XmlAttribute attribute in attributes) Attributes.Add(attribute.Name, attribute.Value);
            Name = Attributes["name"];
            Type = Attributes["type"];
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public NameValueCollection Attributes { get; private set; }
    }

    public class ProviderConfiguration
    {
        public string DefaultProvider { get; private set; }
        public Hashtable Providers { get; private set; }

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }

        internal static ProviderConfiguration Load(XmlNode section)
        {
            var config = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"].Value, Providers = new Hashtable() };
            foreach (XmlNode node in section.SelectNodes("providers/add"))
            {
                var provider = new Provider(node.Attributes);
                config.Providers[provider.Name] = provider;
            }
            return config;
        }
    }

    /// <summary>The handler that web.config's dotnetnuke section group names for its provider sections.</summary>
    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object context, XmlNode section) { return ProviderConfiguration.Load(section); }
    }
}

namespace DotNetNuke.Framework
{
    /// <summary>
    /// Only Instance exists in this stub, unlike DNN's ServiceLocator, which also offers
    /// SetTestableInstance and ClearInstance to replace the instance.
    /// </summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : TContract, new()
    {
        private static readonly Lazy<TContract> _instance = new Lazy<TContract>(() => new TSelf());
        public static TContract Instance { get { return _instance.Value; } }
    }
}

namespace DotNetNuke.ComponentModel
{
    /// <summary>
    /// Always creates TType with new here, unlike DNN's ComponentBase, which resolves the instance
    /// through its component factory and can have one registered.
    /// </summary>
    public abstract class ComponentBase<TContract, TType> where TType : TContract, new()
    {
        private static readonly Lazy<TContract> _instance = new Lazy<TContract>(() => new TType());
        public static TContract Instance { get { return _instance.Value; } }
    }
}

namespace DotNetNuke.Entities.Controllers
{
    public interface IHostController { }

    public class HostController : ComponentModel.ComponentBase<IHostController, HostController>, IHostController { }
}

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        /// <summary>The installation's GUID, kept by the host site in dbo.HostSettings.</summary>
        public static string GUID
        {
            get
            {
                using (IDataContext context = DataContext.Instance())
                {
                    return context.ExecuteScalar<string>(CommandType.Text,
                        "SELECT SettingValue FROM " + DataProvider.Instance().QualifiedName("HostSettings") + " WHERE SettingName = @0", "GUID");
                }
            }
        }
    }
}

namespace DotNetNuke.Entities.Portals
{
    /// <summary>The one portal of the host site, as its web.config describes it.</summary>
    public class PortalSettings
    {
        public int PortalId { get { return int.Parse(ConfigurationManager.AppSettings["PortalId"]); } }
        public string AdministratorRoleName { get { return ConfigurationManager.AppSettings["AdministratorRoleName"]; } }
    }
}

namespace DotNetNuke.Common
{
    public class Globals
    {
        public static string ApplicationMapPath { get { return HttpRuntime.AppDomainAppPath.TrimEnd('/', '\\'); } }
    }
}

namespace DotNetNuke.Security
{
    /// <summary>
    /// Only Admin is defined here, unlike DNN, whose enum also has View, Edit, Host and other
    /// levels.
    /// </summary>
    public enum SecurityAccessLevel { Admin }
}
