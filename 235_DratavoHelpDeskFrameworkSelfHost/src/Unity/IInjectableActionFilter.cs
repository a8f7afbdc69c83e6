namespace Dratavo.HelpDesk.Framework.SelfHost.Unity
{
    using System.Web.Http.Filters;

    /// <summary>
    /// An action filter registered (by name) in the service's container; <see cref="UnityFilterProvider"/> applies it
    /// to every action in the given scope.
    /// </summary>
    public interface IInjectableActionFilter : IActionFilter
    {
        FilterScope FilterScope { get; }
    }

    /// <summary>
    /// An authorization filter registered (by name) in the service's container; <see cref="UnityFilterProvider"/>
    /// applies it to every action in the given scope.
    /// </summary>
    public interface IInjectableAuthorizationFilter : IAuthorizationFilter
    {
        FilterScope FilterScope { get; }
    }
}
