/*
 * Builds the info cards of a device panel from a device's flat property name/value map.
 * CreateInfoCards wraps every property once in a PropertyLiteView keyed by name. It then has
 * CreateInfoCard resolve each card's property ids against that shared lookup. Cards that match
 * nothing are dropped from the result.
 */
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards;
using Dratavo.Connect.SemanticEngine.DeviceViews.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Dratavo.Connect.ManagementServer.Services.DeviceViews.Builders
{
    public static class InfoCardBuilder
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IEnumerable<InfoCardView> CreateInfoCards(DevicePanel devicePanel, Dictionary<string, string> properties, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            // The exception carries no parameter name, so it does not say which argument was null.
            if (properties is null || devicePanel?.Cards is null)
            {
                throw new ArgumentNullException();
            }

            var result = new List<InfoCardView>();
            // The lookup is built once and shared by all cards. The same PropertyLiteView instance
            // can therefore appear on several cards.
            var propertyViews = GetPropertyLiteViews(properties);

            foreach (var card in devicePanel.Cards)
            {
                var infoCardView = CreateInfoCard(card, propertyViews, deviceTypesInMemoryService);

                result.Add(infoCardView);
            }

            // Filtering is deferred, but the list behind it is already fully built. Cards with no
            // resolved properties, including cards that list none, never reach the caller.
            return result.Where(x => x.InfoCardItems.Count > 0);
        }

        private static InfoCardView CreateInfoCard(Card card, Dictionary<string, PropertyLiteView> properties, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            if (properties is null || card?.Properties is null)
            {
                throw new ArgumentNullException();
            }

            var infoCardView = new InfoCardView
            {
                Title = card.Title,
                InfoCardItems = new List<PropertyLiteView>()
            };

            foreach (var cardProperty in card.Properties)
            {
                var portionOfParameterName = cardProperty.Id;

                // A card id is reduced to its base name before lookup: "temp[2]" becomes "temp"
                // and "mode:x" becomes "mode". Ids such as "temp[0]" and "temp[1]" on one card
                // both add the same "temp" view.
                var subscriptNameBorderIndex = portionOfParameterName.IndexOfAny(new[] { '[', ':' });
                if (subscriptNameBorderIndex != -1)
                {
                    portionOfParameterName = portionOfParameterName.Substring(0, subscriptNameBorderIndex);
                }

                // Properties the device doesn't report are skipped with a debug log rather than
                // failing the card.
                if (!properties.TryGetValue(portionOfParameterName, out var foundProperty))
                {
                    Log.Debug("could not find property {BasePropertyId}", portionOfParameterName);
                    continue;
                }

                infoCardView.InfoCardItems.Add(foundProperty);
            }
            return infoCardView;
        }

        private static Dictionary<string, PropertyLiteView> GetPropertyLiteViews(Dictionary<string, string> properties)
        {
            // This dictionary uses the default string comparer, so later lookups are
            // case-sensitive whatever comparer the input map had.
            var result = new Dictionary<string, PropertyLiteView>();
            foreach (var kpv in properties)
            {
                result[kpv.Key] = new PropertyLiteView(kpv.Key, kpv.Value);
            }

            return result;
        }
    }
}
