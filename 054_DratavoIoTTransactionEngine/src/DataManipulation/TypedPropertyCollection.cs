/*
 * Turns a raw string into a StateProperty through one shared StatePropertyFactory. Values of the
 * DateTimeUtc and UnixTimeStampInSeconds profile types are first normalized to round-trip ISO 8601
 * strings. Any value that cannot be normalized is handed to the factory unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Loader.State;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.TransactionEngine.DataManipulation
{
    /// <summary>
    /// Defines a state property factory that converts string values into typed properties
    /// </summary>
    public class TypedPropertyCollection
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One factory instance serves every call.
        /// </summary>
        private static readonly StatePropertyFactory StatePropertyFactory = new StatePropertyFactory();

        /// <summary>
        /// The round-trip format keeps fractional seconds and, for UTC values, ends with Z.
        /// </summary>
        public static readonly string DateTimeToStringPattern = "o";

        /// <summary>
        /// Creates a state property from string parameters and profile
        /// </summary>
        /// <param name="id">property key</param>
        /// <param name="profileProperty">the profile property instance</param>
        /// <param name="value">The property value.</param>
        public static StateProperty CreateStateProperty(
            string id,
            IProfileProperty profileProperty,
            string value)
        {
            string typedValue = null;
            if (profileProperty.Type != null)
            {
                // Only strings with no zone information parse as Unspecified, and these are taken
                // as UTC. Strings with an offset or Z parse with another Kind and pass through
                // unchanged, as do unparseable strings. Parsing follows the current culture.
                if (profileProperty.Type.Type == PropertyType.DateTimeUtc)
                {
                    if (DateTime.TryParse(value, out var parsed) && parsed.Kind == DateTimeKind.Unspecified)
                    {
                        typedValue = DateTime.SpecifyKind(parsed, DateTimeKind.Utc).ToString(DateTimeToStringPattern);
                    }
                }
                else if (profileProperty.Type.Type == PropertyType.UnixTimeStampInSeconds)
                {
                    // A null result here falls back to storing the raw value.
                    typedValue = ConvertUnixTimestampToDateTimeString(value);
                }
            }

            if(typedValue != null)
            {
                return StatePropertyFactory.Create(id, profileProperty, typedValue);
            }
            return StatePropertyFactory.Create(id, profileProperty, value);
        }

        private static string ConvertUnixTimestampToDateTimeString(string value)
        {
            string returnValue = null;

            // Fractional seconds are accepted: 1.5 gives 1970-01-01T00:00:01.5000000Z; parsing
            // uses the invariant culture.
            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var unixTimeStamp))
            {
                // The Unix epoch at offset zero, so AddSeconds counts from midnight UTC.
                DateTimeOffset dateTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);
                // Out-of-range values give null, so the raw value is stored.
                try
                {
                    dateTime = dateTime.AddSeconds(unixTimeStamp);
                    returnValue = dateTime.UtcDateTime.ToString(DateTimeToStringPattern);
                }
                catch (ArgumentOutOfRangeException)
                {
                    Log.Error("Unix time stamp out of range: {Value}.", value);
                }
            }
            else
            {
                // Non-numeric text, including null, ends here and also yields null.
                Log.Error("Invalid unix time stamp format: {Value}.", value);
            }

            return returnValue;
        }
    }
}
