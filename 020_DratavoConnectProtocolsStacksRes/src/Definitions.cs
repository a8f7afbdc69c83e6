/*
 * Exposes six string settings through BaseParserObject's string-keyed get and set hooks, so code
 * that only knows a field name can read or write them. GetObjectValue and TrySetValue match the
 * same exact, case-sensitive names and hand any other name to the base class.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class Definitions : BaseParserObject
    {
        public override string ParserObjectName
        {
            get { return "Definitions"; }
        }
        public string OAuthApiKey { get; set; }
        public string OAuthSecret { get; set; }
        public string OAuthRedirectUrl { get; set; }
        public string ApiIpAddress { get; set; }
        public string Code { get; set; }
        public string State { get; set; }

        /// <summary>
        /// Returns the matching property for a known name, even when that property is null. A null
        /// key returns null without asking the base class.
        /// </summary>
        public override object GetObjectValue(string key)
        {
            if (key == null)
                return null;

            switch (key)
            {
                case "OAuthApiKey":
                    return OAuthApiKey;
                case "OAuthSecret":
                    return OAuthSecret;
                case "OAuthRedirectUrl":
                    return OAuthRedirectUrl;
                case "ApiIpAddress":
                    return ApiIpAddress;
                case "Code":
                    return Code;
                case "State":
                    return State;
                default:
                    return base.GetObjectValue(key);
            }
        }

        /// <summary>
        /// Known names are assigned unconditionally, so canAddNewItem only matters for names passed
        /// on to the base class. A null value is stored as it is and still reports success.
        /// </summary>
        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            // A null key is rejected here rather than reaching the base implementation.
            if (key == null)
                return false;

            switch (key)
            {
                case "OAuthApiKey":
                    OAuthApiKey = value;
                    break;

                case "OAuthSecret":
                    OAuthSecret = value;
                    break;

                case "OAuthRedirectUrl":
                    OAuthRedirectUrl = value;
                    break;

                case "ApiIpAddress":
                    ApiIpAddress = value;
                    break;
                case "Code":
                    Code = value;
                    break;
                case "State":
                    State = value;
                    break;
                default:
                    return base.TrySetValue(key, value, canAddNewItem);
            }
            return true;

        }
    }
}
