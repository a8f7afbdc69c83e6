/*
 * Turns a device panel's card layout into info card views filled with the device's current
 * property values. The flat property map is first wrapped into PropertyLiteView objects keyed by
 * property id. Each card then looks up its listed property ids in that map, cutting off any
 * bracket or colon suffix so only the base id is matched. Unknown ids are logged and skipped, and
 * cards left with no items are dropped from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Cards;
using Dratavo.IoT.SemanticEngine.DeviceViews.Models;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Builders
{
    public static class InfoCardBuilder
    {
        public static IEnumerable<InfoCardView> CreateInfoCards(DevicePanel devicePanel, Dictionary<string, string> properties, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            // Each card is checked separately in CreateInfoCard, which throws if the card itself
            // or its Properties is null.
            if (properties == null || devicePanel?.Cards == null)
            {
                throw new ArgumentNullException();
            }

            var infoCards = new List<InfoCardView>();
            var propertiesLite = GetPropertyLiteViews(properties);

            foreach (var card in devicePanel.Cards)
            {
                var infoCard = CreateInfoCard(card, propertiesLite, deviceTypesInMemoryService);
                infoCards.Add(infoCard);
            }

            // Filtering is deferred: every card is already built here, but empty ones are removed
            // only when the caller enumerates the result.
            return infoCards.Where(x => x.InfoCardItems.Count > 0);
        }

        private static InfoCardView CreateInfoCard(Card card, Dictionary<string, PropertyLiteView> properties, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            if (properties == null || card?.Properties == null)
            {
                throw new ArgumentNullException();
            }

            var infoCard = new InfoCardView
            {
                Title = card.Title,
                InfoCardItems = [],
            };

            foreach (var viewProperty in card.Properties)
            {
                var propertyIdWithFilter = viewProperty.Id;
                // Everything from the first '[' or ':' on is cut off, so "battery:level" and
                // "battery[0]" both resolve to "battery", and each adds that same item again.
                var mapEntryStart = propertyIdWithFilter.IndexOfAny(['[', ':']);
                if (mapEntryStart != -1)
                {
                    propertyIdWithFilter = propertyIdWithFilter.Substring(0, mapEntryStart);
                }

                // The lookup is case-sensitive because the map uses the default string comparer.
                if (!properties.TryGetValue(propertyIdWithFilter, out var propertyLiteView))
                {
                    Log.Debug("could not find property {BasePropertyId}", propertyIdWithFilter);
                    continue;
                }

                infoCard.InfoCardItems.Add(propertyLiteView);
            }

            return infoCard;
        }

        private static Dictionary<string, PropertyLiteView> GetPropertyLiteViews(Dictionary<string, string> properties)
        {
            var propertyLiteViews = new Dictionary<string, PropertyLiteView>();
            foreach (var entry in properties)
            {
                propertyLiteViews[entry.Key] = new PropertyLiteView(entry.Key, entry.Value);
            }

            return propertyLiteViews;
        }

        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
    }
}
