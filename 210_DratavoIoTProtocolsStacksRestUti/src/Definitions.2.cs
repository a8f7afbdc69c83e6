using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Helper class bag of generic values that would not fit in a dedicated class
    /// </summary>
    public class Definitions : BaseParserObject
    {
        /// <summary>
        /// Property name for parsing Json/Xml.
        /// </summary>
        public override string ParserObjectName => "Definitions";

        /// <summary>
        /// Api key for OAuth.
        /// </summary>
        public string OAuthApiKey { get; set; }

        /// <summary>
        /// secret key for OAuth.
        /// </summary>
        public string OAuthSecret { get; set; }

        /// <summary>
        /// Redirect URL for OAuth.
        /// </summary>
        public string OAuthRedirectUrl { get; set; }

        /// <summary>
        /// traffic source ip address if present will be accepted
        /// </summary>
        public string ApiIpAddress{ get; set; }

        /// <summary>
        /// Authorization code for OAuth.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// State used for verification
        /// </summary>
        public string State { get; set; }

        /// <inheritdoc />
        public override object GetObjectValue(string key)
        {
            // Keys match property names exactly and case-sensitively; any other key falls through
            // to the base lookup, and a null key yields null without reaching the base.
            return key switch
            {
                null => null,
                nameof(OAuthApiKey) => OAuthApiKey,
                nameof(OAuthSecret) => OAuthSecret,
                nameof(OAuthRedirectUrl) => OAuthRedirectUrl,
                nameof(ApiIpAddress) => ApiIpAddress,
                nameof(Code) => Code,
                nameof(State) => State,
                _ => base.GetObjectValue(key)
            };
        }

        /// <inheritdoc />
        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            switch (key)
            {
                // A null key is rejected here so the base is never asked to store it.
                case null:
                    return false;
                case nameof(OAuthApiKey):
                    OAuthApiKey = value;
                    break;
                case nameof(OAuthSecret):
                    OAuthSecret = value;
                    break;
                case nameof(OAuthRedirectUrl):
                    OAuthRedirectUrl = value;
                    break;
                case nameof(ApiIpAddress):
                    ApiIpAddress = value;
                    break;
                case nameof(Code):
                    Code = value;
                    break;
                case nameof(State):
                    State = value;
                    break;
                default:
                    // Unknown keys are delegated, so the result and whether a new item may be
                    // added depend on the base and on canAddNewItem.
                    return base.TrySetValue(key, value, canAddNewItem);
            }

            // Every named property accepts any value, including null or empty, and reports
            // success.
            return true;
        }

    }
}
