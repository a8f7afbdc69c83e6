namespace Dratavo.HelpDesk.Framework.SelfHost.Filters
{
    using System;

    /// <summary>
    /// Marks an action whose request another service can answer: when the controller's public static method
    /// <see cref="CanPassThroughMethodName"/> says so for the bound arguments, <see cref="PassThroughFilter"/> sends
    /// the request to the end point <see cref="DestinationEndpointName"/> of the client <see cref="DestinationService"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class PassThroughAttribute : Attribute
    {
        public Type DestinationService { get; set; }

        public string DestinationEndpointName { get; set; }

        public string CanPassThroughMethodName { get; set; }
    }
}
