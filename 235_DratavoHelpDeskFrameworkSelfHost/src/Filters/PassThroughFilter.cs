namespace Dratavo.HelpDesk.Framework.SelfHost.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using global::Unity;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Framework.SelfHost.Unity;

    /// <summary>
    /// Answers an action marked <see cref="PassThroughAttribute"/> with the other service's response when the
    /// action's check allows it; the check gets the action context and the bound arguments by parameter name.
    /// </summary>
    public class PassThroughFilter : IInjectableActionFilter
    {
        public PassThroughFilter(IUnityContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public FilterScope FilterScope => FilterScope.Action;

        public bool AllowMultiple => false;

        private IUnityContainer Container { get; }

        public async Task<HttpResponseMessage> ExecuteActionFilterAsync(HttpActionContext actionContext, CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> continuation)
        {
            if (actionContext == null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            var passThrough = actionContext.ActionDescriptor.GetCustomAttributes<PassThroughAttribute>().FirstOrDefault();
            // The check is found by name on the controller type, and an overloaded name makes
            // GetMethod throw AmbiguousMatchException. Without the attribute or the method, the
            // action runs as usual.
            var check = passThrough == null ? null : actionContext.ControllerContext.ControllerDescriptor.ControllerType.GetMethod(passThrough.CanPassThroughMethodName);
            if (check == null)
            {
                return await continuation();
            }

            // A parameter typed HttpActionContext gets the context. Any other gets the bound
            // argument of the same name, or null.
            var arguments = check.GetParameters()
                .Select(parameter => parameter.ParameterType == typeof(HttpActionContext)
                    ? actionContext
                    : (actionContext.ActionArguments.TryGetValue(parameter.Name, out var value) ? value : null))
                .ToArray();
            // Invoked with no target, so the check must be static and return bool.
            if (!(bool)check.Invoke(null, arguments))
            {
                return await continuation();
            }

            // The destination is resolved from the container by type and must implement
            // IBasicConnection.
            var client = (IBasicConnection)Container.Resolve(passThrough.DestinationService);
            client.Connection.ApplyToken(actionContext.Request);
            // Repeated keys are joined with commas and escaped once, as BuildRequestUri adds
            // values unescaped. For example, id=1&id=2 gives id=1%2C2.
            var parms = actionContext.Request.GetQueryNameValuePairs()
                .GroupBy(pair => pair.Key)
                .ToDictionary(group => group.Key, group => (object)Uri.EscapeDataString(string.Join(",", group.Select(pair => pair.Value))));
            // The other service's response is returned as it is, status included, and the action
            // never runs.
            return await client.Connection.HttpGetAsync(passThrough.DestinationEndpointName, parms);
        }
    }
}
