namespace Dratavo.HelpDesk.Framework.RestApi.Security
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using Dratavo.HelpDesk.Framework.Configuration.Providers;
    using Dratavo.HelpDesk.Framework.Security;

    /// <summary>
    /// Lets a request through only while the license status (<see cref="LicenseInfo"/>, from the
    /// <see cref="IConfigurationProvider"/> of the service's container) is at least the required one; otherwise 403.
    /// An attribute on the action replaces the one on the controller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class LicenseAuthorizeAttribute : AuthorizationFilterAttribute
    {
        public LicenseAuthorizeAttribute()
            : this(LicenseStatus.Active)
        {
        }

        public LicenseAuthorizeAttribute(LicenseStatus requiredStatus)
        {
            RequiredStatus = requiredStatus;
        }

        public LicenseStatus RequiredStatus { get; private set; }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // A service without a configuration provider has no license details, which reads as Inactive.
            var configurationProvider = actionContext.Request.GetDependencyScope().GetService(typeof(IConfigurationProvider)) as IConfigurationProvider;
            var status = configurationProvider == null ? LicenseStatus.Inactive : LicenseInfo.Create(configurationProvider).LicenseStatus;
            if (status < RequiredStatus)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, "License is " + status);
            }
        }
    }
}
