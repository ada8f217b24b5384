// Stand-in of the DNN platform: module controls (PortalModuleBase, MVP views), actions, localization, exceptions and module messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int PortalID { get; set; }
    }

    public interface IModuleController { }

    public class ModuleController : Framework.ServiceLocator<IModuleController, ModuleController>, IModuleController { }

    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }

    public class ModuleInstanceContext
    {
        private int _nextActionId;

        public ModuleInfo Configuration { get; set; }

        public int GetNextActionID() { return ++_nextActionId; }

        /// <summary>
        /// Returns a fixed Default.aspx link in this stub, whereas DNN builds the edit URL through
        /// its navigation from the active tab, the control key and the module id.
        /// </summary>
        public string EditUrl(string controlKey)
        {
            return "Default.aspx?ctl=" + controlKey + "&mid=" + Configuration.ModuleID;
        }
    }

    public class PortalModuleBase : UserControl
    {
        public ModuleInfo ModuleConfiguration { get; set; }

        public int PortalId { get { return ModuleConfiguration.PortalID; } }

        public PortalSettings PortalSettings { get { return new PortalSettings(); } }

        /// <summary>App_LocalResources/&lt;file&gt;.ascx.resx beside the control.</summary>
        public string LocalResourceFile
        {
            get { return TemplateSourceDirectory + "/App_LocalResources/" + VirtualPathUtility.GetFileName(AppRelativeVirtualPath) + ".resx"; }
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleAction
    {
        /// <summary>
        /// Keeps only the id, title, url and visibility. DNN's ModuleAction also keeps the command
        /// name and argument, icon, client script, security level and new-window flag, which this
        /// stub drops.
        /// </summary>
        public ModuleAction(int id, string title, string cmdName, string cmdArg, string icon, string url, string clientScript,
            bool useActionEvent, Security.SecurityAccessLevel secure, bool visible, bool newWindow)
        {
            ID = id;
            Title = title;
            Url = url;
            Visible = visible;
        }

        public int ID { get; private set; }
        public string Title { get; private set; }
        public string Url { get; private set; }
        public bool Visible { get; private set; }
    }

    public class ModuleActionCollection : List<ModuleAction> { }
}

namespace WebFormsMvp
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PresenterBindingAttribute : Attribute
    {
        public PresenterBindingAttribute(Type presenterType) { PresenterType = presenterType; }
        public Type PresenterType { get; private set; }
    }
}

namespace DotNetNuke.Web.Mvp
{
    using DotNetNuke.Entities.Modules;

    public interface IModuleView<TModel> where TModel : class, new() { }

    public abstract class ModulePresenter<TView, TModel> where TView : class, IModuleView<TModel> where TModel : class, new()
    {
        protected ModulePresenter(TView view) { View = view; }
        public TView View { get; private set; }
        protected virtual void OnInit() { }
    }

    public class ModuleView<TModel> : PortalModuleBase, IModuleView<TModel> where TModel : class, new()
    {
        private ModuleInstanceContext _moduleContext;

        public ModuleInstanceContext ModuleContext
        {
            get { return _moduleContext ?? (_moduleContext = new ModuleInstanceContext { Configuration = ModuleConfiguration }); }
        }

        /// <summary>Creates the presenter that the view's PresenterBinding names and runs its OnInit.</summary>
        protected override void OnInit(EventArgs e)
        {
            foreach (WebFormsMvp.PresenterBindingAttribute binding in GetType().GetCustomAttributes(typeof(WebFormsMvp.PresenterBindingAttribute), true))
            {
                object presenter = Activator.CreateInstance(binding.PresenterType, this);
                binding.PresenterType.GetMethod("OnInit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(presenter, null);
            }
            base.OnInit(e);
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        /// <summary>Looks the key up in the .resx file; a key without a "." is looked up with ".Text".</summary>
        public static string GetString(string key, string resourceFileRoot)
        {
            // Reads the neutral .resx on every call in this stub, with no culture-specific file
            // and no caching, unlike DNN's Localization.
            if (!key.Contains(".")) key += ".Text";
            var resources = new XmlDocument();
            resources.Load(HostingEnvironment.MapPath(resourceFileRoot));
            XmlNode value = resources.SelectSingleNode("/root/data[@name='" + key + "']/value");
            return value == null ? null : value.InnerText;
        }
    }
}

namespace DotNetNuke.Services.Exceptions
{
    public class Exceptions
    {
        /// <summary>Appends the exception to the site's App_Data/Exceptions.log (outside a site: to standard error).</summary>
        public static void LogException(Exception exc)
        {
            // Writes a text line in this stub, whereas DNN records the exception in its event log.
            string line = DateTime.Now.ToString("s") + " " + exc + Environment.NewLine;
            if (HttpRuntime.AppDomainAppPath == null) Console.Error.Write(line);
            else System.IO.File.AppendAllText(System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Exceptions.log"), line);
        }

        public static void ProcessModuleLoadException(Control control, Exception exc)
        {
            LogException(exc);
            UI.Skins.Skin.AddModuleMessage(control, exc.Message, UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
        }
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    public class ModuleMessage
    {
        public enum ModuleMessageType { GreenSuccess, YellowWarning, RedError }
    }
}

namespace DotNetNuke.UI.Skins
{
    using DotNetNuke.UI.Skins.Controls;

    public class Skin
    {
        /// <summary>Shows the message in the host page's "ModuleMessages" area.</summary>
        public static void AddModuleMessage(Control control, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            control.Page.FindControl("ModuleMessages").Controls.Add(
                new LiteralControl("<div class=\"dnnFormMessage " + moduleMessageType + "\">" + message + "</div>"));
        }
    }
}
