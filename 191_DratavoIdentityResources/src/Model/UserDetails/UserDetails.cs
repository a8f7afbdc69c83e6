/*
 * UserDetailsV2 plus an integer Id, which serialization leaves out when it is 0.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.UserDetails
{
    public class UserDetails: UserDetailsV2
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; private set; }
    }
}
