using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which hold basic attributes. 
    /// </summary>
    /// <remarks>https://tools.ietf.org/html/rfc7644#section-4</remarks>
    public sealed class ServiceProviderConfiguration : Schema, IResource
    {
        /// <summary>
        /// Constructor with Schema Identifier and schema identifier for service provider. 
        /// </summary>
        public ServiceProviderConfiguration() : base("urn:ietf:params:scim:schemas:core:2.0:ServiceProviderConfig")
        {
            // The fixed identifier sets the "id" value written for this configuration.
            Identifier = "ServiceProviderConfig";
            // The configuration schema must be added to "schemas"; the base constructor does not
            // add it.
            AddSchema("urn:ietf:params:scim:schemas:core:2.0:ServiceProviderConfig");
        }

        /// <summary>
        /// Creates, Updates and Deletes - Describes the configuration of Bulk Feature. 
        /// </summary>
        [JsonProperty(PropertyName = "bulk")]
        public BulkFeature BulkRequests { get; set; }

        /// <summary>
        /// PATCH - Describes the configuration of Patch Feature.
        /// </summary>
        [JsonProperty(PropertyName = "patch")]
        public Feature Patch { get; set; }

        /// <summary>
        /// Sort - Describes the configuration of sort Feature. 
        /// </summary>
        [JsonProperty(PropertyName = "sort")]
        public Feature Sort { get; set; }

        /// <summary>
        /// Query - Describes the configurations of Filter Feature. 
        /// </summary>
        [JsonProperty(PropertyName = "filter")]
        public FilterFeature Filter { get; set; }

        /// <summary>
        /// ChangePassword - supports changepassword operation. 
        /// </summary>
        [JsonProperty(PropertyName = "changePassword")]
        public Feature ChangePassword { get; set; }

        /// <summary>
        /// Provider - supported authentication scheme.
        /// </summary>
        [JsonProperty(PropertyName = "authenticationSchemes")]
        public IList<AuthenticationScheme> AuthenticationSchemes { get; set; }

        /// <summary>
        /// Provider - documentation of the provider.
        /// </summary>
        [JsonProperty(PropertyName = "documentation")]
        public Uri DocumentationResource { get; set; }

        /// <summary>
        /// Identifier.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Identifier { get; set; }

        /// <summary>
        /// Metadata of the resource.
        /// </summary>
        [JsonProperty(PropertyName = "meta")]
        public Metadata Metadata { get; } = new Metadata { ResourceType = "ServiceProviderConfig" };
    }
}
