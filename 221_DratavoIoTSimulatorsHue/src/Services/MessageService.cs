/*
 * Builds Hue-style error results, each pairing a numeric error type with the requested address and
 * a description. The named methods fix the codes 1 to 8, 11, 12 and 901. CreateMessage turns one
 * parameter update outcome into a TResult. It matches the entry's value against those method names
 * and produces either an Error or a Success map.
 */
using System.Collections.Generic;
using Dratavo.IoT.Simulators.Hue.Models;
using Dratavo.IoT.Simulators.Hue.Models.Huelight;

namespace Dratavo.IoT.Simulators.Hue.Services
{
    public class MessageService
    {
        public ErrorContent UnauthorizedUser(string address, string description = "unauthorized user.")
        {
            return new ErrorContent(1, address, description);
        }

        public ErrorContent InvalidJson(string address, string description = "Invalid Json.")
        {
            return new ErrorContent(2, address, description);
        }

        public ErrorContent NonAvailableResource(string address, string description = "Non-available resource")
        {
            return new ErrorContent(3, address, description);
        }

        public ErrorContent NonAvailableMethod(string address, string description = "Non-available method.")
        {
            return new ErrorContent(4, address, description);
        }

        public ErrorContent MissingParameter(string address, string description = "Missing parameter.")
        {
            return new ErrorContent(5, address, description);
        }

        /// <summary>
        /// The description names the parameter: paraName 'bri' gives 'Parameter, bri, not
        /// available.' with type 6.
        /// </summary>
        public ErrorContent NonAvailableParameter(string address, string paraName)
        {
            string description = "Parameter, " + paraName + ", not available.";
            return new ErrorContent(6, address, description);
        }

        /// <summary>
        /// Example: value 'abc' for parameter 'hue' gives 'invalid value, abc, for parameter hue.'
        /// with type 7.
        /// </summary>
        public ErrorContent InvalidValue(string address, string paraName, string value)
        {
            string description = "invalid value, " + value + ", for parameter " + paraName +".";
            return new ErrorContent(7, address, description);
        }

        public ErrorContent NonModifiableParameter(string address, string paraName)
        {
            string description = "Parameter " + paraName + ", not modifiable.";
            return new ErrorContent(8, address, description);
        }

        public ErrorContent TooManyItemInList(string address, string description = "Too many item in list.")
        {
            return new ErrorContent(11, address, description);
        }

        public ErrorContent PortalConnectionRequired(string address, string description = "Portal Connection Required.")
        {
            return new ErrorContent(12, address, description);
        }

        public ErrorContent InternalError(string address, string description = "Internal error.")
        {
            return new ErrorContent(901, address, description);
        }

        /// <summary>
        /// updateEntry.Key is the parameter name. updateEntry.Value is either one of the outcome
        /// names handled below or, if it matches none, the text reported as success. The value
        /// argument is used only by the InvalidValue case.
        /// </summary>
        public TResult CreateMessage(string address, KeyValuePair<string, string> updateEntry, string value = "")
        {
            TResult tResult = new();
            // Matching is exact and case-sensitive, so a real value equal to one of these names,
            // such as the text 'InvalidJson', is reported as that error.
            switch (updateEntry.Value)
            {
                case "UnauthorizedUser":
                    // The cases with a fixed description pass the same text as their method
                    // defaults.
                    tResult.Error = UnauthorizedUser(address, "unauthorized user.");
                    break;
                
                case "InvalidJson":
                    tResult.Error = InvalidJson(address, "Invalid Json.");
                    break;
                
                case "NonAvailableResource":
                    tResult.Error = NonAvailableResource(address, "Non-available resource");
                    break;

                case "NonAvailableMethod":
                    tResult.Error = NonAvailableMethod(address, "Non-available method.");
                    break;

                case "MissingParameter":
                    tResult.Error = MissingParameter(address, "Missing parameter.");
                    break;

                case "NonAvailableParameter":
                    // This case and the next two put updateEntry.Key into the description instead
                    // of a fixed text.
                    tResult.Error = NonAvailableParameter(address, updateEntry.Key);
                    break;

                case "InvalidValue":
                    tResult.Error = InvalidValue(address,  updateEntry.Key, value);
                    break;

                case "NonModifiableParameter":
                    tResult.Error = NonModifiableParameter(address, updateEntry.Key);
                    break;

                case "TooManyItemInList":
                    tResult.Error = TooManyItemInList(address, "Too many item in list.");
                    break;

                case "PortalConnectionRequired":
                    tResult.Error = PortalConnectionRequired(address, "Portal Connection Required.");
                    break;

                case "InternalError":
                    tResult.Error = InternalError(address, "Internal error.");
                    break;

                default:
                    // Example: address '/lights/1/state/bri' with entry ('bri', '200') gives
                    // Success {'/lights/1/state/bri': '200'}, and Error is not set.
                    tResult.Success = new Dictionary<string, string>() { { address, updateEntry.Value } };
                    break;
            }
            return tResult;
        }
    }
}
