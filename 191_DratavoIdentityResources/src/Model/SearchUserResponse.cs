/*
 * User extended with a dictionary that maps string keys to string arrays.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model
{
    public class SearchUserResponse : User
    {
        [JsonProperty]
        public Dictionary<string, string[]> UserAttributes { get; set; }
    }
}
