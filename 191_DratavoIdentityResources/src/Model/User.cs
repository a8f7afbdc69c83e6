/*
 * User record exchanged as JSON. Most properties have private setters marked JsonProperty, so
 * Json.NET fills them during deserialization while other code can only read them. The three
 * connection fields and ObjectId can be set publicly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    public class User
    {
        [JsonConstructor]
        public User()
        {

        }

        [JsonProperty]
        public int Id { get; private set; }
        [JsonProperty]
        public string ReferenceId { get; private set; }
        [JsonProperty]
        public UserTypeEnum UserType { get; private set; }

        [JsonProperty]
        public string UserName { get; private set; }

        [JsonProperty]
        public string FirstName { get; private set; }
        
        [JsonProperty]
        public string LastName { get; private set; }

        [JsonProperty]
        public string Email { get; private set; }
       
        /// <summary>
        /// Ignore default value handling drops a null Department or Designation from serialized
        /// output.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Department { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Designation { get; private set; }
        [JsonProperty]
        public string ConnectionName { get; set; }
        [JsonProperty]
        public string ConnectionType { get; set; }
        [JsonProperty]
        public string ConnectionReferenceId { get; set; }

        /// <summary>
        /// An external connection user's ID.
        /// </summary>
        [JsonProperty]
        public string ObjectId { get; set; }
    }
}
