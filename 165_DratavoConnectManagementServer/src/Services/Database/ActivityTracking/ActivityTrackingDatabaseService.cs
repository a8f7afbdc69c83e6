/*
 * Writes activity-tracking data to SQL Server by bulk-inserting new records, applying update
 * states and adjusting counter columns across a set of activity tables, each described by a table
 * descriptor object. Init must run first: it stores the connection string and creates the
 * descriptors that every later call reads. GetDatabaseConnectionContextAsync opens the connection
 * that the insert, update and counter methods share. Each of those methods runs in a single
 * transaction: it takes the partition synchronization step, performs its page operations in a
 * fixed order, then commits. Any failure is logged and rethrown, and the transaction is left
 * uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        private const bool writeDetailedLog = false;

        /// <summary>
        /// Each descriptor supplies the table-specific query text or metadata that the shared page
        /// helpers receive. Every descriptor is null until Init assigns it.
        /// </summary>
        private ActivityActionTableDescriptor activityActionTableDescriptor;
        private ActivityArtefactTableDescriptor activityArtefactTableDescriptor;
        private ActivityInitiatorTableDescriptor activityInitiatorTableDescriptor;
        private ActivityTableDescriptor activityTableDescriptor;
        private ActivityTargetTableDescriptor activityTargetTableDescriptor;
        private ActivityExecutionTableDescriptor activityExecutionTableDescriptor;

        private UpdateStateTableDescriptor updateStateTableDescriptor;
        private UpdateStateCountersTableDescriptor updateStateCountersTableDescriptor;

        /// <summary>
        /// Read when a connection is opened. It is null until Init runs.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Must be called before any other member. Calling it again replaces the connection string
        /// and every descriptor with new instances.
        /// </summary>
        public void Init(string connectionString)
        {
            this.connectionString = connectionString;

            activityActionTableDescriptor = new ActivityActionTableDescriptor();
            activityArtefactTableDescriptor = new ActivityArtefactTableDescriptor();
            activityInitiatorTableDescriptor = new ActivityInitiatorTableDescriptor();
            activityTableDescriptor = new ActivityTableDescriptor();
            activityTargetTableDescriptor = new ActivityTargetTableDescriptor();

            updateStateTableDescriptor = new UpdateStateTableDescriptor();
            updateStateCountersTableDescriptor = new UpdateStateCountersTableDescriptor();

            activityExecutionTableDescriptor = new ActivityExecutionTableDescriptor();
        }

        /// <summary>
        /// Builds expression with using the other expression and parameters.
        /// This is used to join two tables on non-linear conditions, where
        /// direct transition between entities is not possible.
        /// </summary>
        /// <param name="parent">is a captured entity of type TParent</param>
        /// <param name="child">is a captured entity of type TChild</param>
        /// <param name="condition">is an expression to express the condition on a captured entity</param>
        /// <typeparam name="TParent">a type of a source entity in the query</typeparam>
        /// <typeparam name="TChild">an arbitrary type of an entity we are going to use to join with the source entity</typeparam>
        /// <returns>an instance of an expression that can be used inside of the "Where" call of Entity Framework builder</returns>
        private Expression<Func<TParent, bool>> BuildExpression<TParent, TChild>(TParent parent, TChild child, Func<TParent, TChild, bool> condition)
        {
            // The typed parameter is needed to give the lambda the Func<TParent, bool> signature
            // that Where expects.
            var joiningParameter = Expression.Parameter(typeof(TParent), "y");

            return Expression.Lambda<Func<TParent, bool>>(
                            Expression.Invoke(Expression.Constant(condition), Expression.Constant(parent, typeof(TParent)), Expression.Constant(child, typeof(TChild))),
                            joiningParameter);
        }

        /// <summary>
        /// Each call opens a new SqlConnection. The returned context keeps it open, and the insert,
        /// update and counter methods begin their transactions on dbContext.Connection.
        /// </summary>
        public async Task<DatabaseConnectionContext> GetDatabaseConnectionContextAsync()
        {
            var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();

            return new DatabaseConnectionContext(connection);
        }

        /// <summary>
        /// Inserts a set of trackable entities into the database.
        /// Please, note that the function may throw an exception in case of a failure.
        /// </summary>
        /// <param name="dbContext">a database context for the operations to use during the call</param>
        /// <returns>a task to complete</returns>
        public async Task InsertTrackableObjectsAsync(DatabaseConnectionContext dbContext,
            DbSyncPacksContainer container)
        {
            var activities = container.Activities;
            var initiators = container.Initiators;
            var actions = container.Actions;
            var targets = container.Targets;
            var executions = container.Executions;
            var artifacts = container.Artefacts;

            try
            {
                var countersSet = new CountersSet();
                // The cast to SqlTransaction is needed because the page helpers take the SqlClient
                // type, while BeginTransactionAsync returns the base DbTransaction. If anything
                // throws before CommitAsync, disposing the uncommitted transaction at the end of
                // the using block rolls it back, so no partial page is kept.
                using (var transaction = (SqlTransaction)await dbContext.Connection.BeginTransactionAsync())
                {
                    // Runs with PartitionSyncLockId inside this transaction, before any row is
                    // written, so the synchronization is part of the same unit of work as the
                    // inserts that follow.
                    await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationInTransactionAsync(PartitionSyncLockId, dbContext.Connection, transaction);

                    // A null or empty list in the container skips that table entirely; an empty
                    // container therefore only takes the synchronization step and commits.
                    if (activities != null && activities.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction, activityTableDescriptor, activities);
                    }

                    if (initiators != null && initiators.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction,
                            activityInitiatorTableDescriptor, initiators);
                    }

                    // The inserts run in this order: activities, initiators, actions, targets,
                    // executions, artefacts. Counter effects are recorded only for actions,
                    // targets, executions and artefacts, and only after each insert succeeds.
                    if (actions != null && actions.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction,
                        activityActionTableDescriptor, actions);

                        countersSet.ActionsCreated(actions);
                    }

                    if (targets != null && targets.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction,
                        activityTargetTableDescriptor, targets);

                        countersSet.TargetsCreated(targets);
                    }

                    if (executions != null && executions.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction,
                        activityExecutionTableDescriptor, executions);

                        countersSet.ExecutionsCreated(executions);
                    }

                    if (artifacts != null && artifacts.Count > 0)
                    {
                        await InsertPageOfDataAsync(dbContext.Connection, transaction,
                            activityArtefactTableDescriptor, artifacts);

                        countersSet.ArtefactsCreated(artifacts);
                    }

                    // Counter updates come after all inserts because CountersSet is filled only by
                    // the ...Created calls above. Only the activity, action and target counter
                    // maps are written back here.
                    if (countersSet.ActivitiesCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                                                        countersSet.ActivitiesCounters.Values,
                                                        activityTableDescriptor.UpdateCountersQuery);
                    }

                    if (countersSet.ActionsCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.ActionsCounters.Values, activityActionTableDescriptor.UpdateCountersQuery);
                    }

                    if (countersSet.TargetsCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.TargetsCounters.Values, activityTargetTableDescriptor.UpdateCountersQuery);
                    }

                    await transaction.CommitAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to insert a set of trackable objects");
                // A bare throw rethrows the original exception with its stack trace after logging.
                // Callers therefore still see the SqlException or other failure.
                throw;
            }
        }

        /// <summary>
        /// Updates a set of trackable entities in the database with ability to process aggregated activities for external handling after commit is done.
        /// Please, note that the function may throw an exception in case of a failure.
        /// </summary>
        /// <param name="dbContext">a database context for the operations to use during the call</param>
        /// <param name="aggregatedActivitiesHandler">an external handler to be called to process aggregated activities</param>
        /// <returns>a task to complete</returns>
        public async Task UpdateTrackableObjectsAsync(DatabaseConnectionContext dbContext, 
            DbSyncPacksContainer container, Action<List<UpdateStateDto>> aggregatedActivitiesHandler)
        {
            try
            {
                // Aggregation happens before the transaction opens, so an error here reaches the
                // outer catch without any database work having been done.
                var activities = AggregateUpdateStates(container.ActivitiesUpdates);

                // The handler gets the aggregated list before the database writes and before
                // commit. If the later update fails and rolls back, the handler has still run. The
                // list is passed by reference, so any change the handler makes to it is what gets
                // written below.
                if (aggregatedActivitiesHandler != null)
                {
                    try
                    {
                        aggregatedActivitiesHandler(activities);
                    }
                    catch (Exception ex)
                    {
                        // A failing handler is only logged; the database update still goes ahead.
                        Log.Error(ex, "Failed to call external aggregated activities handler");
                    }
                }

                // Only activities are offered to the external handler; action and execution
                // updates are aggregated here and go straight to the database.
                var actions = AggregateUpdateStates(container.ActionsUpdates);
                var executions = AggregateUpdateStates(container.ExecutionUpdates);

                var countersSet = new CountersSet();
                using (var transaction = (SqlTransaction)await dbContext.Connection.BeginTransactionAsync())
                {
                    await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationInTransactionAsync(PartitionSyncLockId, dbContext.Connection, transaction);

                    // Each update page runs only if its aggregated list is non-null and non-empty.
                    // Completion counters are recorded for actions and executions but not for
                    // activities.
                    if (activities != null && activities.Count > 0)
                    {
                        await UpdatePageOfDataAsync(dbContext.Connection, transaction, activities, activityTableDescriptor.UpdateQuery);
                    }

                    if (actions != null && actions.Count > 0)
                    {
                        await UpdatePageOfDataAsync(dbContext.Connection, transaction, actions,
                            activityActionTableDescriptor.UpdateQuery);

                        countersSet.ActionsCompleted(actions);
                    }

                    if (executions != null && executions.Count > 0)
                    {
                        await UpdatePageOfDataAsync(dbContext.Connection, transaction, executions,
                            activityExecutionTableDescriptor.UpdateQuery);

                        countersSet.ExecutionsCompleted(executions);
                    }

                    // Unlike the insert path, this also writes execution counters. The maps are
                    // filled only by the ActionsCompleted and ExecutionsCompleted calls above.
                    if (countersSet.ActivitiesCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.ActivitiesCounters.Values, activityTableDescriptor.UpdateCountersQuery);
                    }

                    if (countersSet.ActionsCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.ActionsCounters.Values, activityActionTableDescriptor.UpdateCountersQuery);
                    }

                    if (countersSet.TargetsCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.TargetsCounters.Values, activityTargetTableDescriptor.UpdateCountersQuery);
                    }

                    if (countersSet.ExecutionsCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            countersSet.ExecutionsCounters.Values, activityExecutionTableDescriptor.UpdateCountersQuery);
                    }

                    // Commit covers the synchronization step, all data updates and all counter
                    // updates together.
                    await transaction.CommitAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to update a set of trackable objects");
                throw;
            }
        }

        /// <summary>
        /// Writes counter values already prepared in the container, with no CountersSet
        /// aggregation. Only activity and action counters are written, in that order, within one
        /// transaction.
        /// </summary>
        public async Task UpdateTrackableObjectCountersAsync(
            DatabaseConnectionContext dbContext, DbSyncPacksContainer container)
        {
            var activityCounters = container.ActivityCounters;
            var actionCounters = container.ActionCounters;

            try
            {
                using (var transaction = (SqlTransaction)await dbContext.Connection.BeginTransactionAsync())
                {
                    await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationInTransactionAsync(PartitionSyncLockId, dbContext.Connection, transaction);

                    // A null or empty counter collection skips its query. With both empty, the
                    // method only takes the synchronization step and commits.
                    if (activityCounters != null && activityCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            activityCounters, activityTableDescriptor.UpdateCountersQuery);
                    }

                    if (actionCounters != null && actionCounters.Any())
                    {
                        await UpdatePageOfCountersAsync(dbContext.Connection, transaction,
                            actionCounters, activityActionTableDescriptor.UpdateCountersQuery);
                    }

                    await transaction.CommitAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to update a set of trackable object counters");
                throw;
            }
        }

        /// <summary>
        /// Delegates to MarkAsStoppedAsync with the execution table's name and its
        /// ResetOnStartupQuery. pageSize, olderThan, endTime and reasonDescription are passed
        /// through unchanged, and the count that MarkAsStoppedAsync produces is returned as is.
        /// </summary>
        public async Task<int> StopPageOfExecutionsAsync(DatabaseConnectionContext dbContext, 
            int pageSize, DateTimeOffset olderThan, DateTimeOffset endTime, string reasonDescription)
        {
            return await MarkAsStoppedAsync(dbContext,
                                            activityExecutionTableDescriptor.TableName, 
                                            pageSize, 
                                            olderThan, 
                                            activityExecutionTableDescriptor.ResetOnStartupQuery,
                                            endTime,
                                            reasonDescription);
        }

        /// <summary>
        /// Same delegation as StopPageOfExecutionsAsync, but with the action table's name and
        /// ResetOnStartupQuery. The two methods differ only in which descriptor they use.
        /// </summary>
        public async Task<int> StopPageOfActionsAsync(DatabaseConnectionContext dbContext, 
            int pageSize, DateTimeOffset olderThan, DateTimeOffset endTime, string reasonDescription)
        {
            return await MarkAsStoppedAsync(dbContext,
                                            activityActionTableDescriptor.TableName, 
                                            pageSize, 
                                            olderThan, 
                                            activityActionTableDescriptor.ResetOnStartupQuery,
                                            endTime,
                                            reasonDescription);
        }
    }
}
