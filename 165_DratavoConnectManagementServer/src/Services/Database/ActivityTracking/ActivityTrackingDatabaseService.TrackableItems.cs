/*
 * Reads activity-tracking records for paged listings. Each method starts from the filtered
 * activity targets and inner-joins them with initiators and activities, and, depending on the
 * variant, with executions, actions, artefacts and devices. The whole chain is composed as one
 * query on the given ApplicationDbContext. GetItems then pages the joined rows by the activity's
 * start time and returns them as pages of TrackableItemsJoinedSet. The methods keep no shared
 * state and do not call each other, and since every join is inner, each added join can only drop
 * or multiply rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        /// <summary>
        /// Builds one row per matching combination of target, initiator, activity and action, then
        /// pages the rows by the activity's start time. Every step is an inner join, so a target
        /// whose activity has no initiator, activity row or action is left out entirely. Targets
        /// carry no action, so each pairs with every action of its activity. If an activity has
        /// several initiators, each target repeats once per initiator, and the page size counts
        /// these joined rows rather than distinct targets.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItems(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            // The action join keys on ActivityTarget.ActivityId, which equals Activity.Id after
            // the previous join. For example, one activity with 2 targets, 1 initiator and 3
            // actions gives 2 × 1 × 3 = 6 rows. All six share the activity's StartTime as their
            // sort key, so that key alone does not order them against each other.
            var activities= await context.ActivityTargets
                .Filter(pageFiltersCollection)
                .Join(context.ActivityInitiators,
                    at => at.ActivityId,
                    ai => ai.ActivityId,
                    (at, ai) => new { ActivityTarget = at, ActivityInitiator = ai })
                .Join(context.Activities,
                    ati => ati.ActivityTarget.ActivityId,
                    atiAct => atiAct.Id,
                    (ati, atiAct) => new { ati.ActivityTarget, ati.ActivityInitiator, Activity = atiAct })
                .Join(context.ActivityActions,
                    atiAct => atiAct.ActivityTarget.ActivityId,
                    atiAcAct => atiAcAct.ActivityId,
                    (atiAct, atiAcAct) => new
                        {
                            atiAct.ActivityInitiator,
                            atiAct.Activity,
                            ActivityAction = atiAcAct,
                            atiAct.ActivityTarget,
                        }
                    )
                .GetItems(pageOptions, tji=>tji.Activity.StartTime);
            return activities;
        }
        
        /// <summary>
        /// Like TrackableItems, but driven by executions: each target pairs with every execution of
        /// its activity. The action comes from the execution's ActivityActionId instead of from
        /// every action of the activity. A target whose activity has no executions is dropped, and
        /// so is an execution whose ActivityActionId matches no action.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsWithExecutions(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            // Rows multiply as targets × executions × initiators for the same activity. For
            // example, 2 targets, 3 executions and 1 initiator give 6 rows, and each row carries
            // exactly the one action its execution names. The page size counts these rows, not
            // distinct targets.
            var activities= await context.ActivityTargets
                .Filter(pageFiltersCollection)
                .Join(context.ActivityExecutions,
                    at => at.ActivityId,
                    ae => ae.ActivityId,
                    (at, ae) => new {ActivityTarget = at, ActivityExecution = ae})
                .Join(context.ActivityInitiators,
                    ate => ate.ActivityTarget.ActivityId,
                    ai => ai.ActivityId,
                    (ate, ai) => new { ate.ActivityTarget, ate.ActivityExecution, ActivityInitiator = ai })
                .Join(context.Activities,
                    ater => ater.ActivityTarget.ActivityId,
                    atR => atR.Id,
                    (ater, atr) => new { ater.ActivityTarget, ater.ActivityExecution, ater.ActivityInitiator, Activity = atr })
                .Join(context.ActivityActions,
                    ater=> ater.ActivityExecution.ActivityActionId,
                    aterActionId => aterActionId.Id,
                    (ater, aterAc) => new
                        {
                            ater.ActivityInitiator,
                            ater.Activity,
                            ActivityAction = aterAc,
                            ater.ActivityTarget,
                            ater.ActivityExecution
                        }
                    )
                .GetItems(pageOptions, tji => tji.Activity.StartTime);
            return activities;
        }
        
        /// <summary>
        /// Extends the execution rows with artefacts that belong to the same activity and to that
        /// specific execution. A target, execution, initiator, activity and action appear only
        /// where at least one such artefact exists.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsWithExecutionArtefacts(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            // The artefact key is an anonymous type whose property names and types must match on
            // both sides. That is why the execution Id is renamed to ActivityExecutionId and cast
            // to int?. An artefact whose ActivityExecutionId is null never equals a non-null
            // execution Id, so it never appears here. The same pageFiltersCollection is applied to
            // the artefacts as well as to the targets. For example, one execution with 2 artefacts
            // gives 2 rows per target and initiator.
            var activities= await context.ActivityTargets
                .Filter(pageFiltersCollection)
                .Join(context.ActivityExecutions,
                    at => at.ActivityId,
                    ae => ae.ActivityId,
                    (at, ae) => new {ActivityTarget = at, ActivityExecution = ae})
                .Join(context.ActivityArtefacts.Filter(pageFiltersCollection),
                    ater=> new {ater.ActivityTarget.ActivityId, ActivityExecutionId = (int?)ater.ActivityExecution.Id},
                    arte => new {arte.ActivityId, arte.ActivityExecutionId},
                    (ater, arte) => new
                        {
                            ater.ActivityTarget,
                            ater.ActivityExecution,
                            ActivityArtefact = arte
                        }
                    )
                .Join(context.ActivityInitiators,
                    ater => ater.ActivityTarget.ActivityId,
                    ai => ai.ActivityId,
                    (ater, ai) => new
                        {
                            ater.ActivityArtefact,
                            ater.ActivityTarget,
                            ater.ActivityExecution,
                            ActivityInitiator = ai
                        }
                    )
                .Join(context.Activities,
                    ater => ater.ActivityTarget.ActivityId,
                    atR => atR.Id,
                    (ater, atr) => new
                        {
                            ater.ActivityArtefact,
                            ater.ActivityTarget,
                            ater.ActivityExecution,
                            ater.ActivityInitiator,
                            Activity = atr
                        }
                    )
                .Join(context.ActivityActions,
                    ater => ater.ActivityExecution.ActivityActionId,
                    aterActionId => aterActionId.Id,
                    (ater, aterAc) => new
                        {
                            ater.ActivityInitiator,
                            ater.Activity,
                            ActivityAction = aterAc,
                            ater.ActivityTarget,
                            ater.ActivityExecution,
                            ater.ActivityArtefact
                        }
                    )
                .GetItems(pageOptions,
                    tji => tji.Activity.StartTime);
            return activities;
        }
        /// <summary>
        /// Adds the device each execution ran on (its external object). An execution that names no
        /// existing device drops out of the result along with its target and initiator.
        /// Executions bring their own action, so the action is joined through the execution.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsWithDevices(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            // The device key pairs the execution's ExternalId and ExternalType with the device's
            // Id cast to long? and the constant ExternalObjectTypes.Device. The property names Id
            // and ExternalType must match for the anonymous keys to compare. An execution whose
            // ExternalType is anything other than Device, or whose ExternalId is null, finds no
            // device and is dropped. Because device Ids are unique keys only if the table makes
            // them so, each execution normally adds at most one device per row.
            var activities= await context.ActivityTargets
                .Filter(pageFiltersCollection)
                .Join(context.ActivityExecutions,
                    at => at.ActivityId,
                    ae => ae.ActivityId,
                    (at, ae) => new {ActivityTarget = at, ActivityExecution = ae})
                .Join(context.ActivityInitiators,
                    ate => ate.ActivityTarget.ActivityId,
                    ai => ai.ActivityId,
                    (ate, ai) => new { ate.ActivityTarget, ate.ActivityExecution, ActivityInitiator=ai})
                .Join(context.Activities,
                    ate => ate.ActivityTarget.ActivityId,
                    atr => atr.Id,
                    (ate, atr) => new { ate.ActivityTarget, ate.ActivityExecution, ate.ActivityInitiator, Activity = atr })
                .Join(context.ActivityActions,
                    ate => ate.ActivityExecution.ActivityActionId,
                    aa => aa.Id,
                    (ate, aa) => new
                        {
                            ate.ActivityInitiator,
                            ate.Activity,
                            ActivityAction = aa,
                            ate.ActivityTarget,
                            ate.ActivityExecution
                        }
                    )
                .Join(context.Devices,
                    te => new { Id = te.ActivityExecution.ExternalId, te.ActivityExecution.ExternalType },
                    d => new { Id = (long?)d.Id, ExternalType = ExternalObjectTypes.Device },
                    (tje, d) => new
                        {
                            tje.ActivityInitiator,
                            tje.Activity,
                            tje.ActivityAction,
                            tje.ActivityTarget,
                            tje.ActivityExecution,
                            Device = d
                        }
                    )
                .GetItems(pageOptions,
                    tji => tji.Activity.StartTime);
            return activities;
        }

        
       /// <summary>
       /// Uses the same joins as TrackableItems.
       /// </summary>
       public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsByTargetsWithRuleIdentifier(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
       {
           // Actions are matched on the target's ActivityId, not through executions. Every action
           // of the activity therefore appears with each target and initiator, whether or not any
           // execution used it, and the rows carry no execution, device or artefact.
           var activities = await context.ActivityTargets
               .Filter(pageFiltersCollection)
               .Join(context.ActivityInitiators,
                   at => at.ActivityId,
                   ai => ai.ActivityId,
                   (at, ai) => new { ActivityTarget = at, ActivityInitiator = ai })
               .Join(context.Activities,
                   ati => ati.ActivityTarget.ActivityId,
                   atr => atr.Id,
                   (ati, atr) => new { ati.ActivityTarget, ati.ActivityInitiator, Activity = atr })
               .Join(context.ActivityActions,
                   ate => ate.ActivityTarget.ActivityId,
                   aa => aa.ActivityId,
                   (ate, aa) => new
                   {
                       ate.ActivityInitiator,
                       ate.Activity,
                       ActivityAction=aa,
                       ate.ActivityTarget
                   }
               )
               .GetItems(pageOptions, tji => tji.Activity.StartTime);
           return activities;
       }
       
       /// <summary>
       /// Joins executions straight to devices, with no action join. Unlike
       /// TrackableItemsWithDevices, an execution whose ActivityActionId matches no action still
       /// appears, and the rows carry no action. A target is kept only if its activity has an
       /// execution that points at an existing device through the Device external type.
       /// </summary>
       public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsByTargetsWithDevices(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
       {
           // The device key uses the same renamed Id, the long? cast and the constant
           // ExternalObjectTypes.Device as the other device joins. Executions of other external
           // types or with a null ExternalId drop out. For example, 1 target, 2 device executions
           // and 1 initiator give 2 rows, one per execution and its device.
           var activities = await context.ActivityTargets
               .Filter(pageFiltersCollection)
               .Join(context.ActivityExecutions,
                   at=>at.ActivityId,
                   ae=>ae.ActivityId,
                   (at,ae) => new {ActivityTarget = at, ActivityExecution = ae})
               .Join(context.ActivityInitiators,
                   ate => ate.ActivityTarget.ActivityId,
                   ai => ai.ActivityId,
                   (ate,ai) => new {ate.ActivityTarget,ate.ActivityExecution, ActivityInitiator =ai})
               .Join(context.Activities,
                   ater=>ater.ActivityTarget.ActivityId,
                   atr=>atr.Id,
                   (ater,atr) => new {ater.ActivityTarget,ater.ActivityExecution, ater.ActivityInitiator, Activity = atr})
               .Join(context.Devices,
                   te=>new { Id = te.ActivityExecution.ExternalId, te.ActivityExecution.ExternalType },
                   d=>new { Id = (long?)d.Id, ExternalType = ExternalObjectTypes.Device },
                   (tatER,d) => new
                   {
                       tatER.ActivityInitiator,
                       tatER.Activity,
                       tatER.ActivityTarget,
                       tatER.ActivityExecution,
                       Device=d
                   }
               )
               
               .GetItems(pageOptions, tji => tji.Activity.StartTime);
           return activities;
       }
       
        /// <summary>
        /// Combines the per-execution artefact join with the device join, and still joins no
        /// action. A row needs an execution that has at least one matching artefact and also points
        /// at a device.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsByTargetsWithDevicesAndArtefacts(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
       {
           // Artefacts are joined before devices, so an execution with 3 artefacts and one device
           // yields 3 rows per target and initiator, all with the same device. Artefacts with a
           // null ActivityExecutionId are never matched. Both the targets and the artefacts are
           // narrowed by the same pageFiltersCollection.
           var activities = await context.ActivityTargets
               .Filter(pageFiltersCollection)
               .Join(context.ActivityExecutions,
                   at=>at.ActivityId,
                   ae=>ae.ActivityId,
                   (at,ae) => new {ActivityTarget = at, ActivityExecution = ae})
               .Join(context.ActivityArtefacts.Filter(pageFiltersCollection),
                   ater=> new {ater.ActivityTarget.ActivityId, ActivityExecutionId = (int?)ater.ActivityExecution.Id},
                   arte=> new {arte.ActivityId,arte.ActivityExecutionId},
                   (ater,arte) => new{ater.ActivityTarget, ater.ActivityExecution,ActivityArtefact = arte})
               .Join(context.ActivityInitiators,
                   ate => ate.ActivityTarget.ActivityId,
                   ai => ai.ActivityId,
                   (ate,ai) => new{ate.ActivityArtefact,ate.ActivityTarget,ate.ActivityExecution,ActivityInitiator = ai})
               .Join(context.Activities,
                   ater=>ater.ActivityTarget.ActivityId,
                   atr=>atr.Id,
                   (ater,atr) => new{ater.ActivityArtefact,ater.ActivityTarget,ater.ActivityExecution, ater.ActivityInitiator, Activity = atr})
               .Join(context.Devices,
                   te=>new { Id = te.ActivityExecution.ExternalId, te.ActivityExecution.ExternalType },
                   d=>new { Id = (long?)d.Id, ExternalType = ExternalObjectTypes.Device },
                   (tatER,d) => new
                   {
                       tatER.ActivityInitiator,
                       tatER.Activity,
                       tatER.ActivityTarget,
                       tatER.ActivityExecution,
                       tatER.ActivityArtefact,
                       Device=d
                   }
               )
               
               .GetItems(pageOptions, tji => tji.Activity.StartTime);
           return activities;
       }

        /// <summary>
        /// Pairs targets with artefacts by activity alone, with no execution, action or device
        /// join. Unlike the execution-based artefact methods, an artefact is included whether or
        /// not it names an execution, and every artefact of the activity appears with every target
        /// of it.
        /// </summary>
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> TrackableItemsByTargetsWithRuleIdentifierAndArtefacts(
            ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            // For example, 2 targets and 3 artefacts on one activity with 1 initiator give 2 × 3 ×
            // 1 = 6 rows, even if the artefacts come from different executions. The
            // pageFiltersCollection is applied to both the targets and the artefacts, so a filter
            // that excludes all artefacts also removes every target.
            var activities = await context.ActivityTargets
                .Filter(pageFiltersCollection)
                .Join(context.ActivityArtefacts.Filter(pageFiltersCollection),
                    at => at.ActivityId,
                    atr => atr.ActivityId,
                    (at, atr) => new { ActivityTarget = at, ActivityArtefact = atr })
                .Join(
                    context.ActivityInitiators,
                    tatr => tatr.ActivityTarget.ActivityId,
                    ai => ai.ActivityId,
                    (tatr, ai) => new 
                    { 
                        tatr.ActivityTarget, 
                        tatr.ActivityArtefact, 
                        ActivityInitiator = ai 
                    })
                .Join(
                    context.Activities,
                    ati => ati.ActivityTarget.ActivityId,
                    atr => atr.Id,
                    (ati, atr) => new 
                    { 
                        ati.ActivityTarget, 
                        ati.ActivityArtefact, 
                        ati.ActivityInitiator, 
                        Activity = atr 
                    })
                .GetItems(pageOptions,tji => tji.Activity.StartTime);

            // The page returned here holds only targets that have at least one artefact, one
            // initiator and an activity row.
            return activities;
        }
    }
}
