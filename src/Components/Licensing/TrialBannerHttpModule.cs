/*
 * An HTTP module that, on each request's ReleaseRequestState, wraps the response output in an
 * EvaluationFilterInfo when no domain is registered and the evaluation has expired for the request
 * host.
 */
using System;
using System.Web;

namespace Fusion.EncryptedUserProfile.Components.Licensing
{
    /// <summary>
    /// Render a banner for trial mode
    /// </summary>
    public class TrialBannerHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.ReleaseRequestState += (context_ReleaseRequestState);
        }

        public void Dispose()
        {
        }

        void context_ReleaseRequestState(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;

            if (!LicenseTools.IsAnyDomainRegistered() && LicenseTools.IsEvaluationExpired(application.Request.Url.Host))
            {
                // The new filter wraps the existing one, so previously installed filters still
                // run.
                application.Response.Filter = new EvaluationFilterInfo(application.Response.Filter);
            }
        }
    }
}
