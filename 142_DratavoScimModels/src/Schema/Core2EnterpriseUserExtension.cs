/*
 * Defines the enterprise user extension as a ResourceExtension holding flat string attributes and
 * a nested manager object, each bound to its JSON key by Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
  [ScimType(Id = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User", Name = "User extension", Description = "Enterprise User extension Schema")]
  public class Core2EnterpriseUserExtension : ResourceExtension
  {
    /// <summary>
    /// The base constructor, the AddSchema call and the ScimType Id above all carry the same
    /// literal URN, so a change to one must be made to all three.
    /// </summary>
    public Core2EnterpriseUserExtension()
      : base("urn:ietf:params:scim:schemas:extension:enterprise:2.0:User")
    {
      this.AddSchema("urn:ietf:params:scim:schemas:extension:enterprise:2.0:User");
    }

    [JsonProperty(PropertyName = "employeeNumber")]
    public string EmployeeNumber { get; set; }

    [JsonProperty(PropertyName = "costCenter")]
    public string CostCenter { get; set; }

    [JsonProperty(PropertyName = "organization")]
    public string Organization { get; set; }

    [JsonProperty(PropertyName = "division")]
    public string Division { get; set; }

    [JsonProperty(PropertyName = "department")]
    public string Department { get; set; }

    [JsonProperty(PropertyName = "manager")]
    public UserManager Manager { get; set; }
  }
}
