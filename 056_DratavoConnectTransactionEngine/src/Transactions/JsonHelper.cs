using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.TransactionEngine.Transactions;

/// <summary>
/// Encapsulates the logic for working with JSON data using the JToken API
/// </summary>
public static class JsonHelper
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Gets a child element of an object by a path
    /// </summary>
    /// <param name="path">The path to a child element</param>
    /// <param name="token">The object which children we want to get</param>
    /// <param name="value">The value of the element</param>
    /// <returns></returns>
    public static bool TryGetTokenValue(string path, System.Text.Json.Nodes.JsonObject token, out string value)
    {
        value = default;
        if (string.IsNullOrEmpty(path))
        {
            Log.Error("Invalid path");
            return false;
        }

        string[] ids = path.Split('/');
        for (int i = 0; i < ids.Length - 1; i++)
        {
            token = token?[ids[i]] as System.Text.Json.Nodes.JsonObject;
            if (token == null)
            {
                Log.Error("Failed to find token id:{Split} in path:{Path}", ids[i], path);
                return false;
            }
        }

        // The loop handles only intermediate segments, so for a one-segment path this indexes the
        // original object directly.
        if (token[ids[^1]] is not System.Text.Json.Nodes.JsonValue jsonValue)
        {
            Log.Error("Failed to find token id:{Split} in path:{Path}", ids[^1], path);
            return false;
        }

        // A JSON string gives its text; numbers and booleans give their JSON text (42, true), which
        // the numeric and boolean switches parse.
        value = jsonValue.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)jsonValue : jsonValue.ToJsonString();
        return true;
    }

    /// <summary>
    /// Sets a child element of an object by a path
    /// </summary>
    /// <param name="path">The path to a child element</param>
    /// <param name="token">The object which children we want to set</param>
    /// <param name="value">The value of the element</param>
    public static bool TryAssignTokenValue(string path, System.Text.Json.Nodes.JsonObject token, string value)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        string[] ids = path.Split('/');
        for (int i = 0; i < ids.Length - 1; i++)
        {
            token = token?[ids[i]] as System.Text.Json.Nodes.JsonObject;
            if (token == null)
            {
                Log.Warning("Failed to find token id:{Split} in path:{Path}", ids[i], path);
                return false;
            }
        }

        if (token[ids[^1]] is not System.Text.Json.Nodes.JsonValue)
        {
            Log.Warning("Failed to find token id:{Split} in path:{Path}", ids[^1], path);
            return false;
        }

        // override with the new value
        token[ids[^1]] = System.Text.Json.Nodes.JsonValue.Create(value);
        return true;
    }

    /// <summary>
    /// Removes node with empty value (child)
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public static System.Text.Json.Nodes.JsonNode RemoveEmptyChildren(this System.Text.Json.Nodes.JsonNode token)
    {
        if (token is System.Text.Json.Nodes.JsonObject jsonObject)
        {
            System.Text.Json.Nodes.JsonObject container = new();

            foreach (KeyValuePair<string, System.Text.Json.Nodes.JsonNode> jProperty in jsonObject)
            {
                // The child is cloned before being added, because a node cannot be attached to two
                // parents.
                System.Text.Json.Nodes.JsonNode child = jProperty.Value?.DeepClone();
                if (!child.IsNull())
                {
                    child = RemoveEmptyChildren(child);
                }

                if (!IsEmpty(child))
                {
                    container.Add(jProperty.Key, child);
                }
            }

            return container;
        }

        if (token is System.Text.Json.Nodes.JsonArray)
        {
            var container = new System.Text.Json.Nodes.JsonArray();

            foreach (System.Text.Json.Nodes.JsonNode jChild in token.GetChildren())
            {
                System.Text.Json.Nodes.JsonNode child = jChild.DeepClone();
                if (!child.IsNull())
                {
                    child = RemoveEmptyChildren(child);
                }

                if (!IsEmpty(child))
                {
                    container.Add(child);
                }
            }

            return container;
        }

        // Scalars come back as the same instance, not a copy.
        return token;
    }

    private static bool IsEmpty(System.Text.Json.Nodes.JsonNode token)
    {
        return token.IsNull()
               || token is System.Text.Json.Nodes.JsonArray jsonArray && jsonArray.IsNullOrEmpty()
               || token is System.Text.Json.Nodes.JsonObject jsonObject && jsonObject.Count() == 0;
    }
}
