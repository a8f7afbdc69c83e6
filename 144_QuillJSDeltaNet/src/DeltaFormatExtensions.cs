/*
 * Parses delta JSON into a DeltaFormat and returns null when deserialization reports an error.
 */
using Newtonsoft.Json;

namespace QuillJS.Delta.Net
{
    public static class DeltaFormatExtensions
	{
        public static DeltaFormat ToDeltaFormat(this string deltaJson)
		{			
			deltaJson = deltaJson ?? string.Empty;			
			var success = true;

			// The Error callback marks each error handled so Json.NET keeps going, and it records
			// the failure so the partly built result is discarded.
			var ret = JsonConvert.DeserializeObject<DeltaFormat>(deltaJson, new JsonSerializerSettings {
                Error = (sender, args) =>
                {
                    success = false;
                    args.ErrorContext.Handled = true;
                },
                Converters = { new DeltaFormatConverter() }
            });

			if (!success) { return null; }
			return ret;
		}
	}
}
