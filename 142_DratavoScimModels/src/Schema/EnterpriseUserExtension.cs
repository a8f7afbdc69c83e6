using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// <see cref="User"/> Class with Enterprise User extensions and <see cref="ResourceExtension"/>.
    /// </summary>
    [ScimType(Id = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User", Name = "User extension", Description = "Enterprise User extension Schema")]
    public class EnterpriseUserExtension : ResourceExtension
    {
        /// <summary>
        /// Constructor for enterprise user extension.
        /// </summary>
        public EnterpriseUserExtension() : base("urn:ietf:params:scim:schemas:extension:enterprise:2.0:User")
        {
            // The base constructor only records the identifier, so the schema must also be added
            // here to appear in the serialized "schemas" list.
            AddSchema("urn:ietf:params:scim:schemas:extension:enterprise:2.0:User");
        }

        /// <summary>
        /// Unique Identifier of the employee in the organization.
        /// </summary>
        [JsonProperty(PropertyName = "employeeNumber")]
        public string EmployeeNumber { get; set; }

        /// <summary>
        /// Name of the cost center.
        /// </summary>
        [JsonProperty(PropertyName = "costCenter")]
        public string CostCenter { get; set; }

        /// <summary>
        /// Name of the organization
        /// </summary>
        [JsonProperty(PropertyName = "organization")]
        public string Organization { get; set; }

        /// <summary>
        /// Name of the division.
        /// </summary>
        [JsonProperty(PropertyName = "division")]
        public string Division { get; set; }

        /// <summary>
        /// Name of the department.
        /// </summary>
        [JsonProperty(PropertyName = "department")]
        public string Department { get; set; }

        /// <summary>
        /// Manager of the user.
        /// </summary>
        [JsonProperty(PropertyName = "manager")]
        public UserManager Manager { get; set; }
    }
}
