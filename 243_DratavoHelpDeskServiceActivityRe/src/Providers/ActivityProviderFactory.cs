/*
 * Builds the activity provider the REST API uses, from the ActivityDatabaseConnection connection
 * string. CreateDefaultProvider reads that setting and fails early when it is absent. It then
 * passes a general provider, plus a map from activity type name to type-specific provider, into
 * DefaultActivityProvider. Every provider gets its own new data provider objects built from the
 * same connection string, and only the ticket provider receives the caller's principal.
 */
namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Claims;

    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Service.Activity.Database.Interface;
    using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
    using Dratavo.HelpDesk.Service.Contracts.Activity;

    using log4net;

    [ExcludeFromCodeCoverage]
    internal static class ActivityProviderFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivityProviderFactory));

        internal static IActivityProvider CreateDefaultProvider(ClaimsPrincipal principal)
        {
            // Only a missing entry or a null value leads to the throw below; an empty string
            // passes on as the connection string.
            string connectionString = null;
            var connectionStringSettings = ConfigurationManager.ConnectionStrings["ActivityDatabaseConnection"];
            if (connectionStringSettings != null)
            {
                connectionString = connectionStringSettings.ConnectionString;
            }

            if (connectionString == null)
            {
                Log.Error("ActivityController connection string not found");
                throw new InvalidOperationException("Connection string not found");
            }

            // The general provider and each type provider get separate ActivityDataProvider
            // instances, so none of them shares a data provider object with another.
            return new DefaultActivityProvider(
                new GeneralActivityProvider(new ActivityDataProvider(connectionString)),
                BuildActivityTypeProviderDictionary(connectionString, principal),
                null);
        }

        /// <summary>
        /// Keys are activity type names. The default string comparer makes them case-sensitive, and
        /// Add throws on a repeated key, so each name may appear only once.
        /// </summary>
        private static IDictionary<string, IActivityTypeProvider> BuildActivityTypeProviderDictionary(string connectionString, ClaimsPrincipal principal)
        {
            var providers = new Dictionary<string, IActivityTypeProvider>();

            // Ticket is the only type provider given the principal.
            providers.Add(
                "ticket",
                new TicketActivityProvider(
                    new ActivityDataProvider(connectionString),
                    new TicketActivityDataProvider(connectionString),
                    principal));

            providers.Add(
                "attachment",
                new AttachmentActivityProvider(new ActivityDataProvider(connectionString), new AttachmentActivityDataProvider(connectionString)));

            providers.Add(
                "remotecontrol",
                new RemoteControlActivityProvider(new ActivityDataProvider(connectionString), new RemoteControlActivityDataProvider(connectionString)));

            // standalonerc reuses GeneralActivityProvider with its extra flag set to true, rather
            // than a type-specific class.
            providers.Add(
                "standalonerc",
                new GeneralActivityProvider(new ActivityDataProvider(connectionString), true));

            // The TicketHistory toggle is read once per factory call, so the note provider chosen
            // here stays in the map for the whole life of the returned provider.
            if (FeatureToggles.IsEnabled("TicketHistory"))
            {
                providers.Add(
                    "note",
                    new NoteActivityProvider(new ActivityDataProvider(connectionString), new NoteActivityDataProvider(connectionString)));
            }
            else
            {
                // Without the toggle, notes use the generic base class with lambdas that map
                // between model and data, so no note-specific overrides apply.
                providers.Add(
                    "note",
                    new ActivityTypeProvider<NoteActivityModel, NoteActivityData>(
                        new ActivityDataProvider(connectionString),
                        new NoteActivityDataProvider(connectionString),
                        (model) => model.ToData(),
                        (generalActivity, data) => data.ToModel(generalActivity)));
            }

            // Both email providers also take an ActivityEmailAddressDataProvider for the address
            // rows kept beside each activity.
            providers.Add(
               "outboundemail",
               new OutboundEmailActivityProvider(
                   new ActivityDataProvider(connectionString),
                   new OutboundEmailActivityDataProvider(connectionString),
                   new ActivityEmailAddressDataProvider(connectionString)));

            providers.Add(
                "inboundemail",
                new InboundEmailActivityProvider(
                    new ActivityDataProvider(connectionString),
                    new InboundEmailActivityDataProvider(connectionString),
                    new ActivityEmailAddressDataProvider(connectionString)));

            return providers;
        }
    }
}
