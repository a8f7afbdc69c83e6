/*
 * Checks that a successful certificate-related global action still produces a browser notification
 * when its result holds no certificate node. A notification helper is built on a fake notification
 * service that records method names, a fake device cache that serves one device, and a real global
 * action service. The helper subscribes a callback for the deploy-filestore-root-certificate
 * action, and the test fires one result through that callback. It then expects exactly one
 * certificate-update notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ActionBrowserNotificationHelperTests
{
    /// <summary>
    /// A successful certificate-related result that carries no device certificate node still
    /// tells the user who started the action that the device certificates were updated.
    /// </summary>
    [Fact]
    public async Task SuccessWithoutCertificateNodeStillNotifiesUser()
    {
        var globalActionService = new GlobalActionService(null!, new TranslationService(), null!);
        globalActionService.Initialize();
        var sent = new List<string>();
        // Only the name of each notification method called is recorded, so the assertion checks
        // both which notification went out and that no other one did.
        var notifications = Fake<IBrowserNotificationService>.Create((method, args) => { sent.Add(method.Name); return null; });
        // Any cache call other than GetDeviceById throws, so the test fails if the helper asks the
        // cache for anything else; the device id is taken from the call's first argument.
        var devices = Fake<ICacheManagerDevice>.Create((method, args) => method.Name == nameof(ICacheManagerDevice.GetDeviceById)
            ? new Device { Id = (int)args[0]!, Name = "Printer" }
            : throw new NotSupportedException(method.Name));
        var helper = new ActionBrowserNotificationHelper(notifications, devices, globalActionService);

        // The result fired below carries id 5, matching the single id in the list given here; the
        // null-forgiving operator expects a subscription to be returned for this use case.
        var callback = helper.SubscribeForResultsIfRequired(SubscriptionUseCases.GlobalActionFiringService,
            new Action { Id = GlobalActions.DeployFilestoreRootCertificate }, null, [5], 7)!;
        var result = new ActionResultContext(true, true, 5, string.Empty);
        // A response item built with null stands for a result that carries no device certificate
        // node.
        result.Results.Add(new GlobalActionResponseBagItem(null));
        await callback.TriggerCallbackHandlersAsync(result);

        Assert.Equal([nameof(IBrowserNotificationService.SendDeviceCertsUpdateNotification)], sent);
    }
}
