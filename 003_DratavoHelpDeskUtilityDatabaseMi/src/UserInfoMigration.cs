/*
 * Runs the user-info migration in three phases: tickets, then activity e-mail addresses, then
 * activities. Each phase loads its rows, collects the distinct non-empty user names or addresses
 * they hold, and resolves those in one bulk lookup. It then passes every row, together with the
 * resolved users, to a provider that rewrites the row. A phase with nothing to resolve logs and
 * returns without stopping the later phases, while an exception from any row ends the whole run.
 * Progress is logged every thousand rows.
 */
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Utility.DatabaseMigration.Providers;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    internal class UserInfoMigration
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserInfoMigration));

        private IActivityMigrationProvider ActivityMigrationProvider { get; set; }

        private ITicketMigrationProvider TicketMigrationProvider { get; set; }

        private IUserInfoMigrationProvider UserInfoMigrationProvider { get; set; }

        public UserInfoMigration(ITicketMigrationProvider ticketMigrationProvider,
            IUserInfoMigrationProvider userInfoMigrationProvider,
            IActivityMigrationProvider activityMigrationProvider)
        {
            this.TicketMigrationProvider = ticketMigrationProvider;
            this.UserInfoMigrationProvider = userInfoMigrationProvider;
            this.ActivityMigrationProvider = activityMigrationProvider;
        }

        public void Execute()
        {
            this.MigrateTickets();
            this.MigrateActivityEmailAddress();
            this.MigrateActivities();
        }

        private void MigrateTickets()
        {
            Log.Info("Starting the migration of ticket user data in the ValraNixTicket DB");

            IEnumerable<IncidentTicketData> tickets = this.TicketMigrationProvider.GetAllTickets();

            // These Where/Select chains are deferred, so each use of distinctUserNames walks the
            // ticket sequence again.
            IEnumerable<string> assignees = tickets.Where(u => !u.Assignee.IsNullOrEmpty()).Select(u => u.Assignee);
            IEnumerable<string> creationUsers = tickets.Where(u => !u.CreationUser.IsNullOrEmpty()).Select(u => u.CreationUser);
            IEnumerable<string> resolutionUsers = tickets.Where(u => !u.ResolutionUser.IsNullOrEmpty()).Select(u => u.ResolutionUser);

            // Union uses default string equality, so names that differ only in case, such as
            // "Agent1" and "agent1", are both sent to the lookup.
            IEnumerable<string> distinctUserNames = assignees.Union(creationUsers).Union(resolutionUsers).Distinct();
            if (!distinctUserNames.Any())
            {
                Log.Info("No ticket user records required migration, exiting ticket migration....");
                return;
            }

            IEnumerable<UserInfoModel> userData = this.UserInfoMigrationProvider.GetUserInfoByUserName(distinctUserNames);
            // Unlike the e-mail address phase, an empty lookup result here stops ticket migration
            // before any ticket is touched.
            if (!userData.Any())
            {
                Log.Error("No user records were returned from the provider to update the tickets, please investigate, exiting");
                return;
            }


            int rowCount = 0;
            foreach (IncidentTicketData ticket in tickets)
            {
                // There is one scope per ticket, so each ticket commits on its own and a later
                // failure leaves earlier tickets committed.
                using (var ts = new TransactionScope())
                {
                    Log.Debug("Updating user info fields on the ticket table for the ticket: " + ticket.IncidentTicketId);
                    this.TicketMigrationProvider.UpdateIncidentTicketUserInfo(ticket, userData);
                    ts.Complete();
                }

                // rowCount is checked before it is incremented, so the first message comes while
                // the 1001st ticket is processed and reports 1000. Count() walks the ticket
                // sequence again for each message.
                if (rowCount % 1000 == 0 && rowCount != 0)
                {
                    Log.Info("Successfully migrated " + rowCount + " ticket records of " + tickets.Count() + " total records...");
                }

                rowCount++;

            }
            Log.Info("Finished the migration of ticket user data in the ValraNixTicket DB");
        }

        private void MigrateActivityEmailAddress()
        {
            Log.Info("Starting the migration of activity email address user data in the ValraNixActivity DB");

            IEnumerable<ActivityEmailAddressData> activityEmailAddresses = this.ActivityMigrationProvider.GetAllActivityEmailAddresses();

            // Distinct compares strings exactly, so differently cased copies of one address are
            // all sent to the lookup.
            IEnumerable<string> emails = activityEmailAddresses.Where(u => !u.EmailAddress.IsNullOrEmpty()).Select(u => u.EmailAddress).Distinct();

            if (!emails.Any())
            {
                Log.Info("No activity email address records required migration, exiting migration...");
                return;
            }

            // No empty check here: an address with no user record is left on its row.
            var usersByEmail = this.UserInfoMigrationProvider.GetUserInfoByEmail(emails);

            int rowCount = 0;
            foreach (ActivityEmailAddressData activityEmailAddress in activityEmailAddresses)
            {
                // This scope is the only transaction around each address row, because the
                // provider's Update opens none itself.
                using (var ts = new TransactionScope())
                {
                    Log.Debug("Updating user info fields on the activity table for the activity email addresses: " + activityEmailAddress.ActivityId);
                    this.ActivityMigrationProvider.UpdateActivityEmailAddressUserInfo(activityEmailAddress, usersByEmail);
                    ts.Complete();
                }

                if (rowCount % 1000 == 0 && rowCount != 0)
                {
                    Log.Info("Successfully migrated " + rowCount + " ticket records of " + activityEmailAddresses.Count() + " total records...");
                }

                rowCount++;

            }
            Log.Info("Finished the migration of activity email address user data in the ValraNixActivity DB");

        }

        private void MigrateActivities()
        {
            Log.Info("Starting the migration of activity user data in the ValraNixActivity DB");

            // Only activities with a creation user are loaded for update, since the provider
            // changes nothing without one, even for inbound e-mail.
            IEnumerable<ActivityData> activities = this.ActivityMigrationProvider.GetAllActivities()
                .Where(u => !u.CreationUser.IsNullOrEmpty());

            // Inbound e-mail rows are read here only to gather sender addresses for the lookup;
            // their Sender is cleared through UpdateActivityUserInfo.
            var inboundEmailActivities = this.ActivityMigrationProvider.GetAllInboundEmailActivities()
                .Where(u => !u.Sender.IsNullOrEmpty());

            IEnumerable<string> creationUsers = activities.Select(u => u.CreationUser).Distinct();
            IEnumerable<string> inboundEmails = inboundEmailActivities.Select(u => u.Sender).Distinct();

            // The phase goes on when either list has entries, so one of the two lookups may
            // receive an empty sequence.
            if (!creationUsers.Any() && !inboundEmails.Any())
            {
                Log.Info("No activity user records required migration, exiting...");
                return;
            }

            var usersByUserName = this.UserInfoMigrationProvider.GetUserInfoByUserName(creationUsers);
            var usersByEmail = this.UserInfoMigrationProvider.GetUserInfoByEmail(inboundEmails);

            // The lookups are merged because the provider matches inbound e-mail activities by
            // Email and all other activities by UserName against this one sequence. The merged
            // sequence is deferred and is enumerated again for each row.
            var users = usersByUserName.Union(usersByEmail).Distinct();

            int rowCount = 0;
            foreach (ActivityData activity in activities)
            {
                // No scope is opened here because UpdateActivityUserInfo opens its own around each
                // write.
                Log.Debug("Updating user info fields on the activity table for the activity: " + activity.ActivityId);

                this.ActivityMigrationProvider.UpdateActivityUserInfo(activity, users);

                if (rowCount % 1000 == 0 && rowCount != 0)
                {
                    Log.Info("Successfully migrated " + rowCount + " ticket records of " + activities.Count() + " total records...");
                }

                rowCount++;
            }

            Log.Info("Finished the migration of activity user data in the ValraNixActivity DB");

        }
    }
}
