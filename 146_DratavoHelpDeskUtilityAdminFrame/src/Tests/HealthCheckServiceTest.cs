/*
 * Checks whether a self-hosted REST service is up by calling its health-check endpoint and turning
 * any unhealthy result into exceptions. The constructor finds the REST API config through the
 * service config's name. If that lookup fails, it only logs the failure, and RunTest then throws
 * when it runs. RunTest sends the requested types to the client's HealthCheck and collects
 * messages from the top-level result and from unhealthy checks or their sub-checks. It throws them
 * together as one AggregateException. A web failure that still returns 401 or 405 counts as a
 * pass, because the service answered; any other web failure is wrapped with the API name.
 */
namespace Dratavo.HelpDesk.Utility.Admin.Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.HelpDesk.Framework.Client;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Framework.Security.Models;
    using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Config;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Properties;
    
    /// <summary>
    /// Runs a health check on a given self hosted service.
    /// </summary>
    public class HealthCheckServiceTest : BaseTest
    {
        /// <summary>
        /// Passed unchanged to the client's HealthCheck call; because the parameter uses params, it
        /// is an empty array when the caller gives no types.
        /// </summary>
        private readonly string[] _types;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HealthCheckServiceTest" /> class.
        /// </summary>
        /// <param name="config">
        /// The Helpdesk config.
        /// </param>
        /// <param name="serviceConfig">
        /// The service config for the given service.
        /// </param>
        /// <param name="types">
        /// The service types to test. If none are specified the Health check is run with no parameters.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="config"/> is null.
        /// Thrown if <paramref name="serviceConfig"/> is null.
        /// </exception>
        public HealthCheckServiceTest(IHelpDeskConfigModel config, ServiceConfigSection serviceConfig, params string[] types)
            : base(LogManager.GetLogger(typeof(HealthCheckServiceTest)))
        {
            // The config is needed below, where its RestApis collection resolves the API settings.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (serviceConfig == null)
            {
                throw new ArgumentNullException("serviceConfig");
            }

            // Kept so RunTest can name the service section in its error when no REST API config
            // was resolved.
            ServiceConfig = serviceConfig;

            _types = types;

            string apiName;

            // The service section name maps to an API name, which then keys config.RestApis; a
            // name missing from the map leaves RestApiConfig null.
            if (Config.HelpDeskConfigModel.ServiceNameToRestApiNameMap.TryGetValue(serviceConfig.Name, out apiName))
            {
                RestApiConfig = config.RestApis.GetConfig(apiName);
            }
            else
            {
                // The failure is logged rather than thrown, so construction still succeeds and the
                // missing config is reported later by RunTest.
                Log.Error("Failed to lookup REST API config for service config section: " + serviceConfig.Name);
            }
        }

        /// <summary>
        /// Gets the describing string about the test being performed.
        /// </summary>
        public override string TestDescription
        {
            get
            {
                return string.Format(
                    CultureInfo.CurrentCulture, 
                    "HelpDesk service '{0}' test. Uri: {1}.",
                    RestApiConfig.Name,
                    RestApiConfig.BaseUri);
            }
        }

        /// <summary>
        /// Gets the ServiceConfigSection for this test.
        /// </summary>
        private ServiceConfigSection ServiceConfig { get; set; }

        /// <summary>
        /// Gets the RestApiConfig.
        /// </summary>
        private IRestApiConfig RestApiConfig { get; set; }

        /// <inheritdoc />
        protected override async Task RunTest()
        {
            // This handles the lookup failure from the constructor; the message uses the service
            // section name because there is no REST API name to show.
            if (RestApiConfig == null)
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Error_HealthCheck_RestApi_Not_Found,
                        ServiceConfig.Name));
            }

            try
            {
                var client = new BasicConnection(RestApiConfig);
                // Gathers one exception per unhealthy message, so that every failure reaches the
                // caller in one AggregateException.
                var errorList = new List<Exception>();

                HealthCheckResult result = await client.HealthCheck(_types);

                // Nested results are read only when the overall status is not Healthy; a Healthy
                // top-level result ends the test at once.
                if (result.Status != HealthStatus.Healthy)
                {
                    if (!string.IsNullOrEmpty(result.Message))
                    {
                        errorList.Add(new InvalidOperationException(result.Message));
                    }

                    if (result.Results != null)
                    {
                        foreach (var check in result.Results)
                        {
                            if (check.Status != HealthStatus.Healthy)
                            {
                                // A check's own message takes precedence. Only a check with an
                                // empty message is expanded into its sub-checks. For example, an
                                // unhealthy check with a message adds one exception, while one
                                // with an empty message and two unhealthy sub-checks adds two.
                                if (string.IsNullOrEmpty(check.Message))
                                {
                                    foreach (var subCheck in check.Results)
                                    {
                                        if (subCheck.Status != HealthStatus.Healthy)
                                        {
                                            errorList.Add(new InvalidOperationException(subCheck.Message));
                                        }
                                    }
                                }
                                else
                                {
                                    errorList.Add(new InvalidOperationException(check.Message));
                                }
                            }
                        }
                    }

                    // An unhealthy result that yields no messages adds nothing to the list, so the
                    // test completes without throwing.
                    if (errorList.Count > 0)
                    {
                        throw new AggregateException(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.Error_HealthCheck_Failed_Rest_Service,
                                RestApiConfig.Name),
                            errorList);
                    }
                }
            }
            catch (WebException we)
            {
                // Response is null when no HTTP reply arrived, for example when the connection was
                // refused; that case falls through to the wrapped error below.
                var response = we.Response as HttpWebResponse;

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // If the service returns unauthorized, it means the REST service is running.
                        return;
                    }

                    // A 405 is treated like a 401: the service is listening and answering, so the
                    // test passes.
                    if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
                    {
                        return;
                    }
                }

                // Any other web failure is rethrown with the API name, and the original
                // WebException is kept as the inner exception.
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Error_HealthCheck_Failed_Rest_Service,
                        RestApiConfig.Name),
                    we);
            }
        }
    }
}
