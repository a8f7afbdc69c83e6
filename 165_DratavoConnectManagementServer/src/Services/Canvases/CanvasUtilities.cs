/*
 * Extracts content ids from canvas JSON, choosing the visual board or dashboard layout by canvas
 * type, and keeps only strings that parse as GUIDs.
 */
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.ManagementServer.Services.Canvases
{
    public static class CanvasUtilities
    {
        public static string[] GetCanvasContentIds(string canvasJson, CanvasType canvasType)
        {
            var jObject = JsonNode.Parse(canvasJson);
            // Example: a slides array holding an empty string and a valid GUID yields only the
            // GUID.
            return (canvasType == CanvasType.VisualBoard ? SelectVisualBoardContentIds(jObject) : SelectDashboardContentIds(jObject))
                .Where(v => Guid.TryParse(v, out _)) // Remove empty strings.
                .ToArray();
        }

        private static IEnumerable<string> SelectVisualBoardContentIds(JsonNode jObject)
        {
            // Looks up the items array under imageDisplayData through a JSON path. A missing path
            // yields no ids, and items without a slides property are skipped.
            var visualBoardToken = jObject.SelectToken("imageDisplayData.items");
            if (visualBoardToken == null)
            {
                return [];
            }

            return visualBoardToken.GetChildren()
                .Where(i => i["slides"] != null)
                .SelectMany(i => i["slides"].AsArray())
                .Where(contentId => contentId != null)
                .Select(contentId => (string)contentId);
        }

        private static IEnumerable<string> SelectDashboardContentIds(JsonNode jObject)
        {
            // Tabs are not filtered for an items array, so each tab is expected to carry one. Null
            // items and items lacking contentId are skipped.
            var dashboardToken = jObject["tabs"];
            if (dashboardToken == null)
            {
                return [];
            }

            return dashboardToken.GetChildren()
                .SelectMany(t => t["items"].AsArray())
                .Where(i => i != null && i["contentId"] != null)
                .Select(i => (string)i["contentId"])
                .Where(contentId => Guid.TryParse(contentId, out _))
                .ToList();
        }
    }
}
