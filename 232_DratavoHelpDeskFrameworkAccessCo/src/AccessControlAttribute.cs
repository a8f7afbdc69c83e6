namespace Dratavo.HelpDesk.Framework.AccessControl
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    ///     Access control attribute class to be used to define resource and user actions
    /// </summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AccessControlAttribute : Attribute
    {
        /// <summary>
        ///     Gets or sets the user action.
        /// </summary>
        /// <value>
        ///     The user action.
        /// </value>
        public string UserAction { get; set; }

        /// <summary>
        ///     Gets or sets the name of the resource.
        /// </summary>
        /// <value>
        ///     The name of the resource.
        /// </value>
        public string ResourceName { get; set; }
    }
}
