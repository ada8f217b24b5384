/*
 * ASP.NET module that, after each request's state is released, passes the request to
 * LicenseUtilsConfig.FilterCheckLicenseIsValid. The BeginRequest handler is attached but empty.
 */
using System;
using System.Web.UI;
using System.Web;
using Fusion.EncryptedUserProfile.Components.Licensing;

namespace Fusion.EncryptedUserProfile.Components
{
    public class HttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
            context.PostReleaseRequestState +=new EventHandler(context_ReleaseRequestState);
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
        }

        void context_ReleaseRequestState(object sender, EventArgs e)
        {
            // sender is the HttpApplication this handler was attached to in Init.
            HttpApplication app = (HttpApplication)sender;
            HttpRequest req = app.Request;

            LicenseUtilsConfig.FilterCheckLicenseIsValid(app, req);


        }
    }
}
