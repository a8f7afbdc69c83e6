namespace Dratavo.CloudLink.Abstractions.LegacyContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates a request specific to be used for service locator and routing purposes.
    /// </summary>
    [DataContract]
    public class RoutableRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoutableRequest"/> class.
        /// </summary>
        public RoutableRequest()
        {
        }

        /// <summary>
        /// Gets or sets the id associated with the routable request.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the nested groups for a specific directory principal as well get fetched.
        /// </summary>
        [DataMember]
        public bool RequiredNestedGroups { get; set; } = true;
    }
}
