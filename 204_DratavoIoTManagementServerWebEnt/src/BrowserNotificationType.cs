namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Types of SignalR messages sent to the browser
/// IMPORTANT - IF YOU ADD/RENAME TYPES HERE, YOU MUST ALSO ADD/RENAME THEM IN ManagementServerDefinitions.cs, BrowserNotification DEFS
/// </summary>
public enum BrowserNotificationType
{
    /// <summary>
    /// Processed new device success
    /// </summary>
    ProcessedNewDeviceSuccess,
    /// <summary>
    /// Processed new device fail
    /// </summary>
    ProcessedNewDeviceFail,
    /// <summary>
    /// Protocol adapter connected
    /// </summary>
    ProtocolAdapterConnected,
    /// <summary>
    /// Protocol adapter initialized
    /// </summary>
    ProtocolAdapterInitialized,
    /// <summary>
    /// Protocol adapter disconnected
    /// </summary>
    ProtocolAdapterDisconnected,
    /// <summary>
    /// Protocol adapter action success
    /// </summary>
    ProtocolAdapterActionSuccess,
    /// <summary>
    /// Protocol adapter action fail
    /// </summary>
    ProtocolAdapterActionFail,
    /// <summary>
    /// Protocol adapter Api registered
    /// </summary>
    ProtocolAdapterApiRegistered,
    /// <summary>
    /// Device action success
    /// </summary>
    DeviceActionSuccess,
    /// <summary>
    /// Device action fail
    /// </summary>
    DeviceActionFail,
    /// <summary>
    /// Rule histories truncation success
    /// </summary>
    RuleHistoriesTruncationSuccess,
    /// <summary>
    /// Rule histories truncation failure
    /// </summary>
    RuleHistoriesTruncationFailure,
    /// <summary>
    /// Historical data size warning
    /// </summary>
    HistoricalDataSizeWarning,
    /// <summary>
    /// Logs size warning
    /// </summary>
    LogsSizeWarning,
    /// <summary>
    /// Logout requested from identity
    /// </summary>
    LogoutRequestedFromIdentity,
    /// <summary>
    /// Protocol adapter custom alert
    /// </summary>
    ProtocolAdapterCustomAlert,

    /// <summary>
    /// SimpleAlertFromMS
    /// </summary>
    SimpleAlertFromMS,

    /// <summary>
    /// User feedback email send success
    /// </summary>
    UserFeedbackEmailSendSuccess,

    /// <summary>
    /// Device State Update
    /// </summary>
    DeviceStateUpdate,

    /// <summary>
    /// Archival Failure
    /// </summary>

    ArchivalFailure,

    /// <summary>
    /// Global Actions Failure
    /// </summary>
    GlobalActionFailure,

    /// <summary>
    /// State history truncation success
    /// </summary>
    StateHistoryTruncationSuccess,

    /// <summary>
    /// State history truncation failure
    /// </summary>
    StateHistoryTruncationFailure,

    /// <summary>
    /// Log truncation success
    /// </summary>
    LogTruncationSuccess,

    /// <summary>
    /// Log truncation failure
    /// </summary>
    LogTruncationFailure,

    /// <summary>
    /// License Notification Threshold
    /// </summary>
    LicenseNotificationThreshold,

    /// <summary>
    /// Stored Property Modified
    /// </summary>
    StoredPropertyModified,

    /// <summary>
    /// Device Action Started
    /// </summary>
    DeviceActionStarted,

    /// <summary>
    /// Device NetworkInventory Search Finished
    /// </summary>
    NetworkInventorySearchFinished,

    /// <summary>
    /// Protocol Adapter Disabled
    /// </summary>
    ProtocolAdapterDisabled,

    /// <summary>
    /// For Device Connection Status Update
    /// </summary>
    DeviceConnectionStatusUpdate,

    /// <summary>
    /// Api SessionInfo
    /// </summary>
    ApiSessionInfo,

    /// <summary>
    /// Slack message send failure
    /// </summary>
    SlackSendMessageFailure,

    /// <summary>
    /// A Settings Object Corrupt Notification
    /// </summary>
    SettingsCorrupted,

    /// <summary>
    /// A Device Bulk Import completed.
    /// </summary>
    BulkImportDevicesFinsihed,

    /// <summary>
    /// Email data from device failed
    /// </summary>
    EmailDataFromDeviceFailed,

    /// <summary>
    /// Email data from device sucess
    /// </summary>
    EmailDataFromDeviceSuccess,

    /// <summary>
    /// Device certificates truncation success
    /// </summary>
    DeviceCertsTruncationSuccess,

    /// <summary>
    /// Device certificate updates.
    /// </summary>
    DeviceCertsStatusUpdate,

    /// <summary>
    /// Action Configuration has been applied.
    /// </summary>
    ActionConfigurationHasApplied,

    /// <summary>
    /// Web server is about to stop.
    /// </summary>
    WebServerStopping,

    /// <summary>
    /// Web server is about to stop because of a failover switch.
    /// </summary>
    WebServerStoppingDueToFailoverSwitch
}
