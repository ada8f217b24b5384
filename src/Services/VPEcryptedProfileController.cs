/*
 * Exposes the module's Web API endpoints under the route that the route mapper registers. The host
 * and module controllers are resolved once per controller instance in the constructor, and the one
 * action here answers authenticated POST requests with a fixed greeting.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Web.Api;
using Fusion.EncryptedUserProfile.Components;
using Fusion.EncryptedUserProfile.Domain;
using Fusion.EncryptedUserProfile.Components.Licensing;
using Newtonsoft.Json;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Entities.Portals;



namespace Fusion.EncryptedUserProfile.Services
{
    public class VPEcryptedProfileController : DnnApiController
    {
        /// <summary>
        /// Client base path: the DNN API prefix, the module name used in the route mapper, and this
        /// controller's class name without the Controller suffix.
        /// </summary>
        public const string ServicePath = "/DesktopModules/Fusion.EncryptedUserProfile/API/VPEcryptedProfile";
        private readonly IHostController hostController;
        private readonly IModuleController moduleController;


        public VPEcryptedProfileController()
        {
            // Both dependencies come from DNN's static locators rather than constructor
            // parameters, so the controller keeps a parameterless constructor.
            hostController = DotNetNuke.ComponentModel.ComponentBase<IHostController, HostController>.Instance;
            moduleController = DotNetNuke.Framework.ServiceLocator<IModuleController, DotNetNuke.Entities.Modules.ModuleController>.Instance;
            
        }


        #region "Regular APIs"
        /// <summary>
        /// DnnAuthorize turns away anonymous callers; the payload is already a JSON string before
        /// the response formatter serializes it again.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage HelloWorld()
        {
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject("Hello World"));
        }
        #endregion
    }
}
