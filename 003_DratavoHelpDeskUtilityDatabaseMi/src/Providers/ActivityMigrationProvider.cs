/*
 * Rewrites activity, inbound e-mail and activity e-mail address rows so that a free-text user name
 * or address matching a known user is cleared and, where no id is stored yet, replaced by that
 * user's id. Each Update method builds a sparse object that holds only the row id and the changed
 * fields. It also builds a column mask that starts with every bit set, where each changed column
 * clears its bit and an unchanged mask means no write. For an inbound e-mail activity, the
 * activity row is written first and the sender on the inbound e-mail row is cleared afterwards.
 * Write failures are logged with the row id and rethrown.
 */
using System.Linq;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using System;
using System.Collections.Generic;
using System.Transactions;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration.Providers
{
    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    public interface IActivityMigrationProvider
    {
        IEnumerable<ActivityData> GetAllActivities();
        ActivityData UpdateActivityUserInfo(ActivityData activityData, IEnumerable<UserInfoModel> users);
        IEnumerable<InboundEmailActivityData> GetAllInboundEmailActivities();
        IEnumerable<ActivityEmailAddressData> GetAllActivityEmailAddresses();
        ActivityEmailAddressData UpdateActivityEmailAddressUserInfo(ActivityEmailAddressData activity, IEnumerable<UserInfoModel> userData);
    }

    internal class ActivityMigrationProvider : IActivityMigrationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivityMigrationProvider));

        private IActivityDataProvider ActivityDataProvider { get; set; }
        private IInboundEmailActivityDataProvider InboundEmailActivityDataProvider { get; set; }
        private IActivityEmailAddressDataProvider ActivityEmailAddressDataProvider { get; set; }

        public ActivityMigrationProvider(IActivityDataProvider activityDataProvider, IInboundEmailActivityDataProvider inboundEmailActivityDataProvider, IActivityEmailAddressDataProvider activityEmailAddressDataProvider)
        {
            this.ActivityDataProvider = activityDataProvider;
            this.InboundEmailActivityDataProvider = inboundEmailActivityDataProvider;
            this.ActivityEmailAddressDataProvider = activityEmailAddressDataProvider;
        }

        public IEnumerable<ActivityData> GetAllActivities()
        {
            // ToList materialises the rows once, so callers that enumerate the result several
            // times (Any, Count, foreach) do not run GetAll again.
            return this.ActivityDataProvider.GetAll().ToList();
        }

        public IEnumerable<InboundEmailActivityData> GetAllInboundEmailActivities()
        {
            return this.InboundEmailActivityDataProvider.GetAll().ToList();
        }

        public IEnumerable<ActivityEmailAddressData> GetAllActivityEmailAddresses()
        {
            return this.ActivityEmailAddressDataProvider.GetAll().ToList();
        }

        public ActivityData UpdateActivityUserInfo(ActivityData activityData, IEnumerable<UserInfoModel> users)
        {
            ActivityData updatedActivity = new ActivityData();
            updatedActivity.ActivityId = activityData.ActivityId;

            // Example: clearing the CreationUser and CreationUserId bits leaves a mask that names
            // exactly those two columns for Update.
            ActivityDataColumns updatedColumns = ~ActivityDataColumns.None;

            UserInfoModel user = null;
            InboundEmailActivityData inboundEmailActivity = null;
            //Sometimes if activity comes from the e-mail the creation user will be the authorized user.
            if (activityData.ActivityType.Equals("inboundemail"))
            {
                // For e-mail activities the sender address, not the creation user name, identifies
                // the user; a missing row or empty sender leaves user null and is logged.
                inboundEmailActivity = (InboundEmailActivityData)this.InboundEmailActivityDataProvider.Get(activityData.ActivityId, true);
                if (inboundEmailActivity != null && !inboundEmailActivity.Sender.IsNullOrEmpty())
                {
                    // A sender with no user record leaves user null, so the activity is not updated.
                    user = users.FirstOrDefault(r => string.Equals(r.Email, inboundEmailActivity.Sender, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    Log.Error("The Activity: " + activityData.ActivityId + " of type 'InboundEmail' cannot be updated as there is no Sender record in the InboundEmailActivity table");
                }

            }
            else if (!activityData.CreationUser.IsNullOrEmpty())
            {
                user = users.FirstOrDefault(r => string.Equals(r.UserName, activityData.CreationUser, StringComparison.OrdinalIgnoreCase));
            }

            // CreationUser must be non-empty even for inbound e-mail. Example: CreationUser
            // "agent1", CreationUserId null and a matched user with UserInfoId 7 give CreationUser
            // null, CreationUserId 7 and two cleared bits. If CreationUserId was already 5, it is
            // kept and only the name is cleared.
            if (user != null && !activityData.CreationUser.IsNullOrEmpty())
            {
                updatedActivity.CreationUser = null;
                updatedColumns &= ~ActivityDataColumns.CreationUser;

                if (activityData.CreationUserId == null)
                {
                    updatedActivity.CreationUserId = user.UserInfoId;
                    updatedColumns &= ~ActivityDataColumns.CreationUserId;
                }
            }

            // When no user matched, no write happens and the returned object carries only the id.
            if (!updatedColumns.Equals(~ActivityDataColumns.None))
            {
                try
                {
                    // The scope joins any ambient transaction. MigrateActivities opens none, so
                    // this update commits on Complete before the sender clear below runs in its
                    // own scope, and a failure there does not undo it.
                    using (var ts = new TransactionScope())
                    {
                        ActivityDataProvider.Update(updatedActivity, updatedColumns);
                        ts.Complete();
                    }

                    // This point is reached only after a sender matched a user and the creation
                    // user name was cleared.
                    if (inboundEmailActivity != null)
                    {
                        UpdateInboundEmailActivityUserInfo(inboundEmailActivity);
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("Problem updating activity record: " + activityData.ActivityId + " with error message: " + ex.Message);
                    // Rethrowing ends the caller's loop, so later activities are not processed.
                    throw;
                }
            }

            return updatedActivity;
        }

        /// <summary>
        /// Clears the Sender column of an inbound e-mail row and writes nothing if the sender is
        /// already empty.
        /// </summary>
        private void UpdateInboundEmailActivityUserInfo(InboundEmailActivityData activityData)
        {
            InboundEmailActivityData updatedActivity = new InboundEmailActivityData();
            updatedActivity.ActivityId = activityData.ActivityId;

            InboundEmailActivityDataColumns updatedColumns = ~InboundEmailActivityDataColumns.None;

            if (!activityData.Sender.IsNullOrEmpty())
            {
                updatedActivity.Sender = null;
                updatedColumns &= ~InboundEmailActivityDataColumns.Sender;
            }

            if (!updatedColumns.Equals(~InboundEmailActivityDataColumns.None))
            {
                try
                {
                    using (var ts = new TransactionScope())
                    {
                        InboundEmailActivityDataProvider.Update(updatedActivity, updatedColumns);
                        ts.Complete();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Problem updating inbound email activity record: " + activityData.ActivityId + " with error message: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same clear-and-link pattern as UpdateActivityUserInfo, matching the address
        /// case-insensitively against user e-mails; RecipientId is filled only when empty.
        /// </summary>
        public ActivityEmailAddressData UpdateActivityEmailAddressUserInfo(ActivityEmailAddressData activityData, IEnumerable<UserInfoModel> users)
        {
            ActivityEmailAddressData updatedActivity = new ActivityEmailAddressData();
            updatedActivity.ActivityEmailAddressId = activityData.ActivityEmailAddressId;

            ActivityEmailAddressDataColumns updatedColumns = ~ActivityEmailAddressDataColumns.None;

            // An address with no user record is left on the row as it is.
            if (!activityData.EmailAddress.IsNullOrEmpty()
                && users.FirstOrDefault(r => string.Equals(r.Email, activityData.EmailAddress, StringComparison.OrdinalIgnoreCase)) is UserInfoModel user)
            {

                updatedActivity.EmailAddress = null;
                updatedColumns &= ~ActivityEmailAddressDataColumns.EmailAddress;

                if (activityData.RecipientId == null)
                {
                    updatedActivity.RecipientId = user.UserInfoId;
                    updatedColumns &= ~ActivityEmailAddressDataColumns.RecipientId;
                }
            }

            if (!updatedColumns.Equals(~ActivityEmailAddressDataColumns.None))
            {
                try
                {
                    // No scope is opened here; MigrateActivityEmailAddress wraps each call in one,
                    // so the write commits when that scope completes.
                    ActivityEmailAddressDataProvider.Update(updatedActivity, updatedColumns);
                }
                catch (Exception ex)
                {
                    Log.Error("Problem updating activity record: " + activityData.ActivityId + " with error message: " + ex.Message);
                    throw;
                }
            }

            return updatedActivity;
        }
    }
}
