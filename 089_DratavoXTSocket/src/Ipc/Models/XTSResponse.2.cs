/*
 * Carries the result of one keyed call as a JSON-encoded value string plus an optional
 * XTSException, with the status taken from that error. GetValue decodes the string back into an
 * object. The extension methods fold a dictionary of responses into JObjects in three shapes:
 * values and errors together, values only with null for failures, or errors only with null for
 * successes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Error;

namespace Dratavo.XTSocket.Ipc.models
{
    public class XTSResponse
    {
        public readonly XTSException? error;
        public readonly string key;
        public readonly long status;
        public readonly string? value;

        [JsonConstructor]
        public XTSResponse(string key, string? value, XTSException? error = null)
        {
            this.key = key;
            this.value = value;
            this.error = error;
            // Without an error the status is 1; with an error it copies error.status, so a failed
            // call keeps its own code.
            status = error?.status ?? 1L;
        }

        public object? GetValue()
        {
            // A null value is parsed as the JSON literal null, so GetValue then returns null.
            var deserialized = JsonConvert.DeserializeObject(value ?? "null");
            // Untyped Json.NET parsing gives integers as long, and values inside the int range are
            // narrowed. For example, "42" yields int 42, while "3000000000" stays a long.
            if (deserialized is long dlong && dlong <= int.MaxValue && dlong >= int.MinValue)
            {
                return (int)dlong;
            }

            return deserialized;
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static XTSResponse? FromJSON(string json)
        {
            return JsonConvert.DeserializeObject<XTSResponse>(json);
        }
    }

    public static class XTSResponseExtensions
    {
        public static JObject ToJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, object?> val = new();
            Dictionary<string, XTSException?> errors = new();

            foreach (var pair in response)
            {
                if (pair.Value.status.Is(XTSStatus.SUCCESS))
                {
                    val[pair.Key] = JsonConvert.DeserializeObject(pair.Value.value);
                }
                else
                {
                    errors[pair.Key] = pair.Value.error;
                }
            }

            return JObject.FromObject(new { values = val, errors });
        }

        public static JObject ToValueJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, object?> val = new();

            foreach (var pair in response)
            {
                if (pair.Value.status.Is(XTSStatus.SUCCESS))
                {
                    val[pair.Key] = JsonConvert.DeserializeObject(pair.Value.value);
                }
                else
                {
                    // Failed keys stay in the result with a null value, so every key of the input
                    // dictionary appears in the output.
                    val[pair.Key] = null;
                }
            }

            return JObject.FromObject(val);
        }

        public static JObject ToErrorJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, XTSException?> errors = new();

            foreach (var pair in response)
            {
                if (!pair.Value.status.Is(XTSStatus.SUCCESS))
                {
                    errors[pair.Key] = pair.Value.error;
                }
                else
                {
                    errors[pair.Key] = null;
                }
            }

            return JObject.FromObject(errors);
        }
    }
}
