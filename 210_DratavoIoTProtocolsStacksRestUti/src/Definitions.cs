/*
 * Exposes OAuth-related string settings as a parser data object whose values can be looked up by
 * property name as JSON tokens. Looking values up as XML tokens or setting them by name is not
 * supported and throws NotSupportedException.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    using System;

    using Dratavo.IoT.Protocols.Utilities.PACommon;

    using Newtonsoft.Json.Linq;

    public class Definitions : IParserDataObject
    {
        //---------------------------------------------------------------------------

        #region Properties

        //---------------------------------------------------------------------------

        public string OAuthApiKey { get; set; }
        public string OAuthSecret { get; set; }
        public string OAuthRedirectUrl { get; set; }
        public string ApiIpAddress { get; set; }
        public string Code { get; set; }
        public string State { get; set; }

        //---------------------------------------------------------------------------

        #endregion

        //---------------------------------------------------------------------------

        #region Methods

        //---------------------------------------------------------------------------

        public JToken GetJsonToken(string name)
        {
            // Stays null for a null name, for any unmatched name, and for ApiIpAddress, which has
            // no case below.
            JToken value = null;
            if (name != null)
            {
                // Names must match the property names exactly as nameof yields them, so "Code"
                // matches but "code" does not.
                switch (name)
                {
                    case nameof(this.Code):
                        // The string property converts implicitly to a JToken.
                        value = this.Code;
                        break;

                    case nameof(this.OAuthApiKey):
                        value = this.OAuthApiKey;
                        break;

                    case nameof(this.OAuthSecret):
                        value = this.OAuthSecret;
                        break;

                    case nameof(this.OAuthRedirectUrl):
                        value = this.OAuthRedirectUrl;
                        break;

                    case nameof(this.State):
                        value = this.State;
                        break;
                }
            }

            return value;
        }

        //---------------------------------------------------------------------------

        public string GetXmlToken(string name)
        {
            // Any call throws NotSupportedException, so GetJsonToken is the only lookup this type
            // supports.
            throw new NotSupportedException();
        }

        //---------------------------------------------------------------------------

        public bool SetToken(string name, string value)
        {
            // Values can't be set by name here; the properties have to be assigned directly.
            throw new NotSupportedException();
        }

        //---------------------------------------------------------------------------

        #endregion

        //---------------------------------------------------------------------------
    }
}
