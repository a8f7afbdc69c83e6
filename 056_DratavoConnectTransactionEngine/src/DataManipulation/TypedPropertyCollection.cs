/*
 * Turns a raw string into a StateProperty through StatePropertyFactory, first rewriting the value
 * when the profile type is datetime or unixtimestamp. Both conversions produce round-trip ISO text
 * in UTC; when a conversion does not apply or fails, the raw string is passed on unchanged.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Loader.State;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.TransactionEngine.DataManipulation
{
    public class TypedPropertyCollection
    {
        /// <summary>
        /// Round-trip format, so converted times carry seven fractional digits and a Z suffix.
        /// </summary>
        public static readonly string DateTimeToStringPattern = "o";
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly StatePropertyFactory StatePropertyFactory = new StatePropertyFactory();
        
        public static StateProperty CreateStateProperty(string id, IProfileProperty profileProperty, string value)
        {
            string resultValue = null;
            if (profileProperty.Type != null)
            {
                // Only text that parses without any zone information has Kind Unspecified, and it
                // is labelled UTC without shifting the clock time. Text with Z or an offset parses
                // to a Local kind and so keeps its raw form.
                if (profileProperty.Type.Type == PropertyType.datetime)
                {
                    if (DateTime.TryParse(value, out DateTime dateTime) && dateTime.Kind == DateTimeKind.Unspecified) 
                    {
                        dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                        resultValue = dateTime.ToString(DateTimeToStringPattern);
                    }
                }
                else if (profileProperty.Type.Type == PropertyType.unixtimestamp)
                {
                    resultValue = ConvertUnixTimestampToDateTimeString(value);
                }
            }

            // A null result, from an unparseable value or a type that is not converted, falls back
            // to the original string, which may itself be null.
            return resultValue != null ?
                StatePropertyFactory.Create(id, profileProperty, resultValue) :
                StatePropertyFactory.Create(id, profileProperty, value);
        }

        /// <summary>
        /// Parses seconds with the invariant culture and AllowThousands, so "1,000" counts as 1000
        /// seconds on any host; a value of 60 gives one minute past the Unix epoch in UTC.
        /// </summary>
        private static string ConvertUnixTimestampToDateTimeString(string value)
        {
            string resultValue = null;
            // Fractional seconds are accepted, for example 1.5 gives 1970-01-01T00:00:01.5000000Z.
            // Values beyond the DateTimeOffset range give null, so the raw value is stored.
            if (double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
            {
                var utcUnixTimeOrigin = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);
                try
                {
                    utcUnixTimeOrigin = utcUnixTimeOrigin.AddSeconds(seconds);
                    resultValue = utcUnixTimeOrigin.UtcDateTime.ToString(DateTimeToStringPattern);
                }
                catch (ArgumentOutOfRangeException)
                {
                    Log.Error("Unix time stamp out of range: {Value}.", value);
                }
            }
            else
            {
                Log.Error("Invalid unix time stamp format: {Value}.", value);
            }
            
            return resultValue;
        }
    }
}
