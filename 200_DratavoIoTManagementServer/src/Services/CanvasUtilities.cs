/*
 * Collects the content ids that a stored canvas JSON references, reading either visual-board
 * slides or dashboard tab items depending on the canvas type, and keeps only the values that parse
 * as GUIDs.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.ManagementServer.Services;

public static class CanvasUtilities
{
    /// <summary>
    /// Every canvas type other than VisualBoard takes the dashboard path.
    /// </summary>
    public static string[] GetCanvasContentIds(string canvasJson, CanvasType canvasType)
    {
        var canvasJObject = JsonNode.Parse(canvasJson);

        return (canvasType == CanvasType.VisualBoard ? SelectVisualBoardContentIds(canvasJObject) : SelectDashboardContentIds(canvasJObject))
            .Where(v => Guid.TryParse(v, out _)).ToArray();
    }

    private static IEnumerable<string> SelectVisualBoardContentIds(JsonNode jObject)
    {
        // A missing path gives an empty sequence; items without "slides" and null slide entries
        // are skipped.
        var parentBlocks = jObject.SelectToken("imageDisplayData.items");
        return (parentBlocks is null) ? []
           : parentBlocks.GetChildren().Where(i => i["slides"] != null).SelectMany(i => i["slides"].AsArray()).Where(contentId => contentId != null)
               .Select(contentId => (string)contentId);
    }

    private static IEnumerable<string> SelectDashboardContentIds(JsonNode jObject)
    {
        var tabs = jObject["tabs"];
        if (tabs == null)
            return [];

        // Items lacking "contentId" are skipped, and non-GUID ids are already dropped here before
        // the caller filters again.
        return tabs.GetChildren()
                   .SelectMany(t => t["items"].AsArray())
                   .Where(i => i != null && i["contentId"] != null)
                   .Select(i => (string)i["contentId"])
                   .Where(contentId => Guid.TryParse(contentId, out _))
                   .ToList();
    }
}
