using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Common.Definitions
{
  /// <summary>
  /// Connection status event. These are limited and basic, meant to
  /// encapsulate the common events in a multi-protocol environment.
  /// </summary>
  public enum ConnectionStatusEvent
  {
    /// <summary>
    /// None. Most likely will not be used.
    /// </summary>
    None = 0,

    /// <summary>
    /// A device has been discovered. If using discovery feature,
    /// this event denotes the status of a device that was acquired through discovery.
    /// Look at device properties like ip address, device name, ping status, etc.
    /// Should add the device into the DB.
    /// </summary>
    DeviceDiscovered = 1,

    /// <summary>
    /// Indicates that the service has received information that the device was deleted permanently.
    /// </summary>
    PaDeleted = 2,

    /// <summary>
    /// The management server has lost communication with protocol adapter.
    /// </summary>
    PaDisconnected = 3,

    /// <summary>
    /// The management server re-established communication with protocol adapter.
    /// </summary>
    PaReconnected = 4,

    /// <summary>
    /// Command waiting or acknowledgement timed out.
    /// </summary>
    Timeout = 5,

    /// <summary>
    /// Device has responded to an action.
    /// </summary>
    DeviceActionSuccess = 6,

    /// <summary>
    /// A protocol instance has been "connected". Device has checked in. Put in connected state in the API service.
    /// </summary>
    ProtocolInstanceConnected = 7,

    /// <summary>
    /// A protocol instance has been "disconnected". Device has not checked in. Put in disconnected state in the API service.
    /// </summary>
    ProtocolInstanceDisconnected = 8,

    /// <summary>
    /// The PA should report that the device is connected.
    /// </summary>
    ConnectedMessage = 9,

    /// <summary>
    /// The PA should report that the device is disconnected.
    /// </summary>
    DisconnectedMessage = 10,

    /// <summary>
    /// Protocol instance has determined that the device is disconnected.
    /// </summary>
    DevicePropertyDisconnected = 11,

    /// <summary>
    /// Protocol instance has determined that the device is connected.
    /// </summary>
    DevicePropertyConnected = 12,

    /// <summary>
    /// The device responded to a ping.
    /// </summary>
    PingSuccess = 13,

    /// <summary>
    /// The device did NOT respond to a ping.
    /// </summary>
    PingFail = 14,

    /// <summary>
    /// PA Service reported a problem.
    /// </summary>
    ProtocolLevelError = 15,

    /// <summary>
    /// Device has responded to an action.
    /// Sent only from standalone mode
    /// </summary>
    DeviceActionSuccessStandalone = 16,

    /// <summary>
    /// The transport to the device is up.
    /// </summary>
    TransportUp = 17,

    /// <summary>
    /// The secure channel to the device is up.
    /// </summary>
    SecureChannelUp = 18,

    /// <summary>
    /// The device is connected but its state could not be determined.
    /// </summary>
    ConnectedUnknown = 19,

    // REST adapter: the API server failed (internal) or could not be reached in time (external).
    DisconnectedInternal = 20,

    DisconnectedExternal = 21,

    // REST adapter: the state of the API's subscriptions and data pushes/pulls.
    InitialSubscriptionSent = 22,

    LastRestSubscriptionRequestSuccess = 23,

    LastRestPushDataSuccess = 24,

    LastRestPullDataSuccess = 25,

    LastRestPullDataError = 26,

    LastRestPullDataTimedOut = 27,
    Activity = 28,
    AgentConnectionPingedByManagementServer = 29,
    ControlConnectionFailure = 30,
    ControlConnectionSuccess = 31,
    ControlLost = 32,
    ControlPingFailure = 33,
    DEVICE_LOST_REQUEST = 34,
    DeviceDisconnectedByControlClient = 35,
    DeviceDisconnectedByHelperApp = 36,
    HelperAppSessionConnectionSuccess = 37,
    PendingConnectionRequestResponse = 38,
    SessionConnectionFailure = 39,
    SessionConnectionSuccess = 40,
    SessionLost = 41,
    SessionPingFailure = 42,
    SessionPingSuccess = 43,
  }
}
