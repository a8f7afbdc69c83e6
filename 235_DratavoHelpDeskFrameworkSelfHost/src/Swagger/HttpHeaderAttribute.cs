namespace Dratavo.HelpDesk.Framework.SelfHost.Swagger
{
    using System;

    /// <summary>
    /// Documents a request header an action reads: its name, whether it is required, and the feature toggle
    /// without which the header is not read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class HttpHeaderAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Required { get; set; }

        public string ValidWithFeatureToggleId { get; set; }
    }
}
