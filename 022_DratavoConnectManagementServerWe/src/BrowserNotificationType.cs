/*
 * Numeric codes for notifications pushed to browser clients. The values run from 0 to 45 with no
 * gaps, and many outcomes come as success and failure pairs. Because the numbers are what gets
 * stored or sent, changing an existing value changes the meaning of that data.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

public enum BrowserNotificationType
{
    /// <summary>
    /// Because this member is zero, a field of this type that was never set reads as
    /// ProcessedNewDeviceSuccess.
    /// </summary>
    ProcessedNewDeviceSuccess = 0,
    ProcessedNewDeviceFail = 1,
    ProtocolAdapterConnected = 2,
    ProtocolAdapterInitialized = 3,
    ProtocolAdapterDisconnected = 4,
    ProtocolAdapterActionSuccess = 5,
    ProtocolAdapterActionFail = 6,
    ProtocolAdapterApiRegistered = 7,
    DeviceActionSuccess = 8,
    DeviceActionFail = 9,
    RuleHistoriesTruncationSuccess = 10,
    RuleHistoriesTruncationFailure = 11,
    HistoricalDataSizeWarning = 12,
    LogsSizeWarning = 13,
    LogoutRequestedFromIdentity = 14,
    ProtocolAdapterCustomAlert = 15,
    SimpleAlertFromMS = 16,
    UserFeedbackEmailSendSuccess = 17,
    DeviceStateUpdate = 18,
    ArchivalFailure = 19,
    GlobalActionFailure = 20,
    StateHistoryTruncationSuccess = 21,
    StateHistoryTruncationFailure = 22,
    LogTruncationSuccess = 23,
    LogTruncationFailure = 24,
    LicenseNotificationThreshold = 25,
    StoredPropertyModified = 26,
    DeviceActionStarted = 27,
    NetworkInventorySearchFinished = 28,
    ProtocolAdapterDisabled = 29,
    DeviceConnectionStatusUpdate = 30,
    ApiSessionInfo = 31,
    SlackSendMessageFailure = 32,
    SettingsCorrupted = 33,
    BulkImportDevicesFinsihed = 34,
    EmailDataFromDeviceFailed = 35,
    EmailDataFromDeviceSuccess = 36,
    DeviceCertsTruncationSuccess = 37,
    DeviceCertsStatusUpdate = 38,
    ActionConfigurationHasApplied = 39,
    WebServerStopping = 40,
    WebServerStoppingDueToFailoverSwitch = 41,
    ClusterProtocolAdapterInitializationSucceededWithFailedInstances = 42,
    ItemActive = 43,
    ItemOnHold = 44,
    LogoutUsers = 45,
}
