/*
 * Keeps a registry of built-in global actions, keyed by action id, and answers questions about
 * them: whether an id counts as global, which rule types exclude it, whether users may pick it,
 * which properties it reserves and which device types may use it. Initialize must run first; it
 * reads six translated certificate action names into fields and then builds the registry, whose
 * certificate entries hold delegates that read those fields. GetAllGlobalActions runs every
 * entry's delegate and then fills the Set Device Model input's choices from the certified-devices
 * service for the given device types. The per-device variant also pre-fills the status, model,
 * name and description defaults from the device and its state. Two certificate actions can also be
 * built straight through the action-creation service, without the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 using System.Reflection;
using Quartz.Util;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
 using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global
{
    /// <summary>
    /// Needs the three injected services plus a call to Initialize before any registry-based lookup
    /// returns real answers; until then the registry is empty.
    /// </summary>
    public class GlobalActionService : IGlobalActionService
    {
        /// <summary>
        /// Tags every log event with this class as its source context, taken by reflection from the
        /// static initializer's declaring type.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ids starting with this exact prefix are treated as global by IsGlobalAction, whether or
        /// not they are in the registry.
        /// </summary>
        public const string GlobalPrefix = "Global_";

        /// <summary>
        /// Each entry carries GlobalPrefix, so IsGlobalAction accepts all of them; the array is
        /// public, static and not readonly, so any code can replace or change it.
        /// </summary>
        public static string[] GlobalActionsContactingDevice = new[]
        {
            "Global_DeployCertificate",
            "Global_GenerateAndDeployCertificate",
            "Global_DeployFilestoreRootCertificate",
            "Global_PushFilestoreRootCertificate",
            "Global_PushDratavoConnectRootCertificate"
        };

        /// <summary>
        /// Starts empty so lookups made before Initialize find nothing rather than hitting a null
        /// field; BuildKnownGlobalActionsCollection later replaces the whole dictionary.
        /// </summary>
        private Dictionary<string, GlobalActionDescriptor> knownGlobalActions = new Dictionary<string, GlobalActionDescriptor>();

        /// <summary>
        /// These six names are filled by Initialize from the translation service and passed to the
        /// certificate builders each time the registry's delegates run.
        /// </summary>
        private string deployCertificateActionName;
        private string generateAndDeployCertificateActionName;
        private string generateCertificateActionName;
        private string deployFilestoreRootCertificateActionName;
        private string pushFilestoreRootCertificateActionName;
        private string pushDratavoConnectRootCertificateActionName;

        /// <summary>
        /// Only stores the dependencies; no translation lookup or registry building happens here.
        /// </summary>
        public GlobalActionService(ICertifiedDevicesService certifiedDevicesService, ITranslationService translationService, IActionCreationService actionCreationService)
        {
            CertifiedDevicesService = certifiedDevicesService;
            TranslationService = translationService;
            ActionCreationService = actionCreationService;
        }

        private ICertifiedDevicesService CertifiedDevicesService { get; }

        private ITranslationService TranslationService { get; }

        private IActionCreationService ActionCreationService { get; }

        public void Initialize()
        {
            // The success flag is discarded, so whatever the service writes to the out field is
            // kept even when no translation is found.
            TranslationService.TryGetTranslatedValue( GlobalConstants.DeployCertificateAction, out deployCertificateActionName );
            TranslationService.TryGetTranslatedValue( GlobalConstants.GenerateAndDeployCertificateAction, out generateAndDeployCertificateActionName );
            TranslationService.TryGetTranslatedValue( GlobalConstants.GenerateCertificateAction, out generateCertificateActionName );
            TranslationService.TryGetTranslatedValue( GlobalConstants.DeployFilestoreRootCertificateAction, out deployFilestoreRootCertificateActionName );
            TranslationService.TryGetTranslatedValue( GlobalConstants.PushFileStoreRootCertificateAction, out pushFilestoreRootCertificateActionName );
            TranslationService.TryGetTranslatedValue( GlobalConstants.PushDratavoConnectRootCertificateAction, out pushDratavoConnectRootCertificateActionName );
            // The registry is built after the names are read; the certificate delegates read the
            // fields each time they run, not here, so later changes to the fields would show in
            // later builds.
            BuildKnownGlobalActionsCollection();
        }

        /// <summary>
        /// Returns one freshly built action per registry entry; deviceTypeIds only affects the Set
        /// Device Model input and must not be null, since it is enumerated.
        /// </summary>
        public List<Action> GetAllGlobalActions(int[] deviceTypeIds)
        {
            var actions = CreateAllGlobalActions();
            // Runs after creation because it looks up the Set Device Model action in the list just
            // built.
            AddDynamicInputValues( actions, deviceTypeIds );

            return actions;
        }

        public bool IsGlobalAction(Action action)
        {
            // A null action yields a null id, which the string overload answers with false.
            return IsGlobalAction( action?.Id );
        }

        public bool IsGlobalAction(string actionId)
        {
            // A case-sensitive prefix test: "Global_Foo" is global, "global_Foo" and null are not;
            // membership in the registry is not checked.
            return actionId != null && actionId.StartsWith( GlobalPrefix );
        }

        /// <summary>
        /// Unlike the lenient lookups below, an id missing from the registry is an error here
        /// rather than a default.
        /// </summary>
        public IReadOnlyList<RuleType> GetExclusionRuleTypes(string actionId)
        {
            // A null id makes the dictionary throw ArgumentNullException here, and the same holds
            // for every registry lookup in this class.
            if (!knownGlobalActions.TryGetValue( actionId, out var action ))
            {
                throw new Exception( $"Unknown global action id: {actionId}" );
            }

            // These are the rule types the descriptor was built with, for example the seven-entry
            // list for the template-id senders or an empty list for Delay.
            return action.RuleTypes;
        }

        /// <summary>
        /// Known global actions answer from their descriptor's flag; only ids absent from the
        /// registry fall through to the default.
        /// </summary>
        public bool AllowedAsUserAction(string actionId)
        {
            if (!knownGlobalActions.TryGetValue( actionId, out var action ))
            {
                return true; // in case of a custom action, it is always allowed
            }

            return action.AllowedAsUserAction;
        }

        /// <summary>
        /// Builds the list for the single device type of the given device and then overwrites
        /// selected defaults with the device's current values; the device's DeviceTypeId must have
        /// a value, because .Value throws InvalidOperationException otherwise.
        /// </summary>
        public List<Action> GetGlobalActionsWithDefaultOrCurrentDeviceValues(StateLite state, IDevice device)
        {
            var actions = GetAllGlobalActions( new[] {device.DeviceTypeId.Value} );

            foreach (var action in actions)
            {
                // Actions are matched by id and each one takes at most one branch; all other
                // actions keep the defaults their builders gave them.
                if (action.Id == GlobalActions.SetStatus)
                {
                    SetSetStatusActionWithCurrentValue( device, action );
                }
                else if (action.Id == GlobalActions.SetDeviceModel)
                {
                    // Here the model default already holds the first supported model; it is
                    // replaced only when the state carries a model id.
                    SetDeviceModelActionWithCurrentValue( state, action );
                }
                else if (action.Id == GlobalActions.RenameDevice)
                {
                    SetRenameDeviceActionWithCurrentValue( device, action );
                }
            }

            return actions;
        }

        /// <summary>
        /// Exposes the concrete descriptor only through its interface; on a miss the out value is
        /// null and the result false.
        /// </summary>
        public bool TryGetDescriptorByActionId(string actionId, out IGlobalActionDescriptor descriptor)
        {
            if (!knownGlobalActions.TryGetValue( actionId, out var concreteDescriptor ))
            {
                descriptor = null;
                return false;
            }

            descriptor = concreteDescriptor;
            return true;
        }

        /// <summary>
        /// Goes straight to the action-creation service with a fixed action id and the builder's
        /// name, so it does not depend on the registry or on Initialize.
        /// </summary>
        public Action BuildGenerateAndDeployCertificateAction(string certificateTemplateId, Common.ProcessingPriorities.Priorities? priority = null)
        {
            // The only input is the certificate template id under its shared key; a null id is
            // passed on as a null value.
            var inputs = new Dictionary<string, string>
            {
                {GlobalConstants.CertificateTemplateId, certificateTemplateId}
            };

            // A null priority is forwarded as is, leaving its handling to the action-creation
            // service.
            return ActionCreationService.CreateAction( GlobalActions.GenerateAndDeployCertificate, GenerateAndDeployCertificateActionBuilder.Name, inputs, priority );
        }

        /// <summary>
        /// Same shape as the method above but with the generate-only action id and builder name.
        /// </summary>
        public Action BuildGenerateCertificateAction(string certificateTemplateId, Common.ProcessingPriorities.Priorities? priority = null)
        {
            var inputs = new Dictionary<string, string>
            {
                {GlobalConstants.CertificateTemplateId, certificateTemplateId}
            };

            return ActionCreationService.CreateAction( GlobalActions.GenerateCertificate, GenerateCertificateActionBuilder.Name, inputs, priority );
        }

        /// <summary>
        /// Unknown ids yield null rather than an empty list, so callers must check for null; of the
        /// registry entries, only the Pub/Sub one passes reservations explicitly.
        /// </summary>
        public IList<string> GetActionPropertyReservations(string actionId)
        {
            if (!knownGlobalActions.TryGetValue( actionId, out var action ))
            {
                return null;
            }

            return action.PropertyReservations;
        }

        /// <summary>
        /// Unknown ids and entries without a whitelist, or with an empty one, are allowed
        /// everywhere; only a non-empty whitelist restricts. Example: with a whitelist of ["4"],
        /// the type "4" gives true and "5" gives false.
        /// </summary>
        public bool IsGlobalActionAllowedForDeviceType(string actionId, string deviceTypeId)
        {
            if (!knownGlobalActions.TryGetValue(actionId, out var action)
                || action.DeviceTypeWhitelist == null
                || action.DeviceTypeWhitelist.Count == 0)
            {
                return true;
            }

            return action.DeviceTypeWhitelist.Contains(deviceTypeId);
        }

        /// <summary>
        /// The seven-entry exclusion list used by the template-id senders and Set Compliance
        /// Status; a new list is made on each call, so descriptors never share one instance.
        /// </summary>
        private static List<RuleType> CreateAllRuleTypeExclusionList()
        {
            return new List<RuleType>
            {
                RuleType.ExternalSending,
                RuleType.EnrolledDevice,
                RuleType.Enrollment,
                RuleType.InternalSending,
                RuleType.CreateDeviceJsonSchemaDefinition,
                RuleType.InMemoryRule,
                RuleType.ApplyNotification
            };
        }

        /// <summary>
        /// Same as the full list minus Enrollment, six entries, used by Enroll, Auto Name Device
        /// and Set Device Model.
        /// </summary>
        private static List<RuleType> CreateAllButEnrollmentRuleTypeExclusionList()
        {
            return new List<RuleType>
            {
                RuleType.ExternalSending,
                RuleType.EnrolledDevice,
                RuleType.InternalSending,
                RuleType.CreateDeviceJsonSchemaDefinition,
                RuleType.InMemoryRule,
                RuleType.ApplyNotification
            };
        }

        /// <summary>
        /// Sets the model input's default to the device's current model id when the state reports
        /// one; otherwise it leaves the default unchanged.
        /// </summary>
        private void SetDeviceModelActionWithCurrentValue(StateLite state, IAction globalAction)
        {
            // A null state gives a null bool, which is not equal to true, so the model id becomes
            // null; the ?. covers only a null state, not a null Properties.
            var currentModelId = state?.Properties.TryGetValue( "base-module#model-id", out var modelId ) == true ? modelId : null;
            var deviceModelInput = globalAction.Inputs[GlobalActionInputs.Model];
            // Either a missing input or an unknown current model leaves the default chosen earlier
            // in AddDynamicInputForSetDeviceModelAction in place.
            if (deviceModelInput == null || currentModelId == null)
            {
                return;
            }

            deviceModelInput.Type.DefaultValue = new List<string>
            {
                currentModelId
            };
        }

        /// <summary>
        /// Unlike the other two setters there is no null check, so a null name or description
        /// becomes a one-element list holding null.
        /// </summary>
        private void SetRenameDeviceActionWithCurrentValue(IDevice device, IAction globalAction)
        {
            globalAction.Inputs[GlobalActionInputs.Device.Name].Type.DefaultValue = new List<string>
            {
                device.Name
            };
            globalAction.Inputs[GlobalActionInputs.Device.Description].Type.DefaultValue = new List<string>
            {
                device.Description
            };
        }

        /// <summary>
        /// Uses the device status's string form as the single default value of the status input.
        /// </summary>
        private void SetSetStatusActionWithCurrentValue(IDevice device, IAction globalAction)
        {
            var currentStatus = device.Status.ToString();
            var deviceStatusInput = globalAction.Inputs[GlobalActionInputs.Device.Status];
            // IsNullOrWhiteSpace here is the string extension from Quartz.Util.
            if (deviceStatusInput == null || currentStatus.IsNullOrWhiteSpace())
            {
                return;
            }

            deviceStatusInput.Type.DefaultValue = new List<string>
            {
                currentStatus
            };
        }

        /// <summary>
        /// Set Device Model is currently the only action whose input values depend on the requested
        /// device types.
        /// </summary>
        private void AddDynamicInputValues(List<Action> actions, int[] deviceTypeIds)
        {
            AddDynamicInputForSetDeviceModelAction( actions, deviceTypeIds );
        }

        /// <summary>
        /// Rebuilds the model input's choices from the supported models of each requested device
        /// type and sets its default to the first of them.
        /// </summary>
        private void AddDynamicInputForSetDeviceModelAction(List<Action> actions, int[] deviceTypeIds)
        {
            var setDeviceModelAction = actions.FirstOrDefault( action => action.Id.Equals( GlobalActions.SetDeviceModel ) );
            // This happens when the registry is empty, for example before Initialize, or lacks the
            // model entry; the list is then returned unchanged.
            if (setDeviceModelAction == null)
            {
                Log.Error( "Can't set input values for SetDeviceModelAction because it is not included in actions list" );
                return;
            }

            // Replaces any existing enum values, so the choices hold only models for the device
            // types in this call.
            setDeviceModelAction.Inputs[GlobalActionInputs.Model].Type.EnumValues = new Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum();
            var actionIndex = actions.IndexOf( setDeviceModelAction );

            foreach (var deviceTypeId in deviceTypeIds)
            {
                // Models are appended in the order of deviceTypeIds with no de-duplication; for
                // types 3 and 7 returning [A, B] and [B, C] the values become [A, B, B, C].
                setDeviceModelAction.Inputs[GlobalActionInputs.Model].Type.EnumValues.Values.AddRange( CertifiedDevicesService.GetSupportedModels( deviceTypeId ) );
            }

            // The default is the first collected model, A in the example above; with no device
            // types or no models it is a one-element list holding null.
            setDeviceModelAction.Inputs[GlobalActionInputs.Model].Type.DefaultValue = new List<string>
            {
                setDeviceModelAction.Inputs[GlobalActionInputs.Model].Type.EnumValues.Values.FirstOrDefault()
            };

            actions[actionIndex] = setDeviceModelAction;
        }

        private List<Action> CreateAllGlobalActions()
        {
            // Invokes every descriptor's build delegate on each call, producing one action per
            // registry entry.
            return knownGlobalActions.Values.Select( x => x.ActionBuildHander() ).ToList();
        }


        /// <summary>
        /// Replaces the registry wholesale, so calling it again rebuilds every descriptor; it is
        /// protected, so a subclass can call it too.
        /// </summary>
        protected void BuildKnownGlobalActionsCollection()
        {
            // The collection initializer adds entries one by one, so two entries with the same id
            // would throw ArgumentException. The certificate entries use the builder's Name, the
            // CertificateRelated notification logic and the translated names; Generate and
            // GenerateAndDeploy subscribe to the renewal and action-firing use cases instead of
            // the global one. Only the last entry passes reservations and a device-type whitelist,
            // and its whitelist is fetched once, here.
            knownGlobalActions = new Dictionary<string, GlobalActionDescriptor>
            {
                {
                    GlobalActions.CreateXsightIncident, new GlobalActionDescriptor( "Create DRATAVO XSight Incident",
                        true,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => CreateXsightIncidentActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SetStatus, new GlobalActionDescriptor( "Set State",
                        true,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => SetStatusActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SendEmail, new GlobalActionDescriptor( "Send Email",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>
                        {
                            RuleType.InternalSending,
                            RuleType.InMemoryRule
                        },
                        () => SendEmailActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SendEmailByTemplateId, new GlobalActionDescriptor( "Send Email By TemplateId",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllRuleTypeExclusionList(),
                        () => SendEmailByTemplateIdBuilder.CreateAction() )
                },
                {
                    GlobalActions.SendSMS, new GlobalActionDescriptor( "Send SMS",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>
                        {
                            RuleType.InMemoryRule
                        },
                        () => SendSMSActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SendSMSByTemplateId, new GlobalActionDescriptor( "Send SMS By TemplateId",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllRuleTypeExclusionList(),
                        () => SendSMSByTemplateIdBuilder.CreateAction() )
                },
                {
                    GlobalActions.Enroll, new GlobalActionDescriptor( "Enroll",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllButEnrollmentRuleTypeExclusionList(),
                        () => EnrollActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.AddDeviceToGroup, new GlobalActionDescriptor( "Add Device to Group",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => AddDeviceToGroupActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.AutoName, new GlobalActionDescriptor( "Auto Name Device",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllButEnrollmentRuleTypeExclusionList(),
                        () => AutoNameActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SetDeviceModel, new GlobalActionDescriptor( "Set Device Model",
                        true,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllButEnrollmentRuleTypeExclusionList(),
                        () => SetDeviceModelActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.ApplyConfiguration, new GlobalActionDescriptor( "Apply Configuration",
                        true,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => ApplyConfigurationActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.DeployCertificate, new GlobalActionDescriptor( DeployCertificateActionBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>
                        {
                            RuleType.Enrollment
                        },
                        () => DeployCertificateActionBuilder.CreateAction(deployCertificateActionName) )
                },
                {
                    GlobalActions.GenerateAndDeployCertificate, new GlobalActionDescriptor( GenerateAndDeployCertificateActionBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.DeviceCertificateRenewalService,
                            SubscriptionUseCases.ActionFiringService
                        },
                        new List<RuleType>(),
                        () => GenerateAndDeployCertificateActionBuilder.CreateAction(generateAndDeployCertificateActionName) )
                },
                {
                    GlobalActions.GenerateCertificate, new GlobalActionDescriptor( GenerateCertificateActionBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.DeviceCertificateRenewalService,
                            SubscriptionUseCases.ActionFiringService
                        },
                        new List<RuleType>(),
                        () => GenerateCertificateActionBuilder.CreateAction(generateCertificateActionName) )
                },
                {
                    GlobalActions.DeployFilestoreRootCertificate, new GlobalActionDescriptor( DeployFilestoreRootCertificateActionBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => DeployFilestoreRootCertificateActionBuilder.CreateAction(deployFilestoreRootCertificateActionName) )
                },
                {
                    GlobalActions.PushFilestoreRootCertificate, new GlobalActionDescriptor( PushFilestoreRootCertificateActionBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => PushFilestoreRootCertificateActionBuilder.CreateAction(pushFilestoreRootCertificateActionName) )
                },
                {
                    GlobalActions.PushDratavoConnectRootCertificate, new GlobalActionDescriptor( PushDratavoConnectRootCertificateBuilder.Name,
                        true,
                        GlobalActionNotificationLogic.CertificateRelated,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => PushDratavoConnectRootCertificateBuilder.CreateAction(pushDratavoConnectRootCertificateActionName) )
                },
                {
                    GlobalActions.PostSlackMessage, new GlobalActionDescriptor( "Post Slack Message",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>
                        {
                            RuleType.InternalSending,
                            RuleType.InMemoryRule
                        },
                        () => PostSlackMessageActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.PostSlackMessageByTemplateId, new GlobalActionDescriptor( "Post Message on Slack By TemplateId",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllRuleTypeExclusionList(),
                        () => PostSlackMessageByTemplateIdActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.SetComplianceStatus, new GlobalActionDescriptor( "Set Compliance Status",
                        false,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        CreateAllRuleTypeExclusionList(),
                        () => SetComplianceStatusActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.RenameDevice, new GlobalActionDescriptor("Rename",
                        true,
                        GlobalActionNotificationLogic.Common, new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>
                        {
                            RuleType.Enrollment
                        },
                        () => RenameDeviceActionBuilder.CreateAction() )
                },
                {
                    GlobalActions.Delay, new GlobalActionDescriptor("Delay",
                        false,
                        GlobalActionNotificationLogic.Common,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => DelayActionBuilder.CreateAction() ) },
                {
                    GlobalActions.SendEventInfoToGoogleCloudPubSub, new GlobalActionDescriptor("Send Event Info To Google Cloud Pub/Sub",
                        true,
                        GlobalActionNotificationLogic.Common,
                        new HashSet<SubscriptionUseCases>
                        {
                            SubscriptionUseCases.GlobalActionFiringService
                        },
                        new List<RuleType>(),
                        () => SendEventInfoToGoogleCloudPubSubActionBuilder.CreateAction(),
                        PropertyReservations: SendEventInfoToGoogleCloudPubSubActionBuilder.ActionPropertyReservations,
                        DeviceTypeWhitelist: SendEventInfoToGoogleCloudPubSubActionBuilder.GetDeviceTypeWhitelist())}
            };
        }
    }
}
