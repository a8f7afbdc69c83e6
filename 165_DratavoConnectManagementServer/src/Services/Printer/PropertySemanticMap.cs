/*
 * Finds which property keys of a device profile carry known semantic meanings, such as serial
 * number, address or alert data, and then reads those keys' values from a device state.
 * FromProfile scans the profile's properties and records the key for each recognised semantic
 * type. The private constructor stores those keys and collects every non-null key into a set for
 * HasProperty. Each getter looks up its stored key in the state's property dictionary. It returns
 * null when the profile had no property of that type or when the state lacks that key.
 */
using System.Collections.Generic;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Printer;

public class PropertySemanticMap
{
  /// <summary>
  /// Every mapped property key. Keys whose semantic type was absent from the profile are null and
  /// never enter the set.
  /// </summary>
  private readonly IReadOnlyCollection<string> props;

  /// <summary>
  /// Each of these fields holds a property key, not a value. It is null when the profile declared
  /// no property with the matching semantic type.
  /// </summary>
  private readonly string? serialNumber;
  private readonly string? fqdn;
  private readonly string? ip4;
  private readonly string? ip6;
  private readonly string? macAddress;
  private readonly string? model;
  private readonly string? manufacturer;
  private readonly string? alertId;
  private readonly string? alertDescription;
  private readonly string? alertType;
  private readonly string? alertTimestamp;
  private readonly string? firmwareVersion;
  private readonly string? linkedPrinterId;
  private readonly string? linkedAgentId;
  private readonly string? printLanguage;
  private readonly string? dpi;
  private readonly string? activeEncodingForLabels;
  private readonly string? labelWidth;
  private readonly string? labelHeight;
  private readonly string? connectionStatus;
  private readonly string? location;
  private readonly string? mediaType;
  private readonly string? darkness;
  private readonly string? printSpeed;

  private readonly string? deviceName;
  private readonly string? tcpPort;


  /// <summary>
  /// Reached only through FromProfile. All parameters are strings, so the order of arguments in
  /// FromProfile must match this list exactly. Swapping two of them still compiles but maps the
  /// wrong keys.
  /// </summary>
  private PropertySemanticMap(
    string? serialNumber,
    string? fqdn,
    string? ip4,
    string? ip6,
    string? macAddress,
    string? model,
    string? manufacturer,
    string? alertId,
    string? alertDescription,
    string? alertType,
    string? alertTimestamp,
    string? firmwareVersion,
    string? linkedPrinterId,
    string? linkedAgentId,
    string? printLanguage,
    string? dpi,
    string? activeEncodingForLabels,
    string? labelWidth,
    string? labelHeight,
    string? connectionStatus,
    string? location,
    string? mediaType,
    string? darkness,
    string? printSpeed,
    string? deviceName,
    string? tcpPort)
  {
    // Each assignment goes through TrackProperty, so a key both lands in its field and joins the
    // set in one step.
    var set = new HashSet<string>();
    this.serialNumber = TrackProperty(serialNumber, set);
    this.fqdn = TrackProperty(fqdn, set);
    this.ip4 = TrackProperty(ip4, set);
    this.ip6 = TrackProperty(ip6, set);
    this.macAddress = TrackProperty(macAddress, set);
    this.model = TrackProperty(model, set);
    this.manufacturer = TrackProperty(manufacturer, set);
    this.alertId = TrackProperty(alertId, set);
    this.alertDescription = TrackProperty(alertDescription, set);
    this.alertType = TrackProperty(alertType, set);
    this.alertTimestamp = TrackProperty(alertTimestamp, set);
    this.firmwareVersion = TrackProperty(firmwareVersion, set);
    this.linkedPrinterId = TrackProperty(linkedPrinterId, set);
    this.linkedAgentId = TrackProperty(linkedAgentId, set);
    this.printLanguage = TrackProperty(printLanguage, set);
    this.dpi = TrackProperty(dpi, set);
    this.activeEncodingForLabels = TrackProperty(activeEncodingForLabels, set);
    this.labelWidth = TrackProperty(labelWidth, set);
    this.labelHeight = TrackProperty(labelHeight, set);
    this.connectionStatus = TrackProperty(connectionStatus, set);
    this.location = TrackProperty(location, set);
    this.mediaType = TrackProperty(mediaType, set);
    this.darkness = TrackProperty(darkness, set);
    this.printSpeed = TrackProperty(printSpeed, set);
    this.deviceName = TrackProperty(deviceName, set);
    this.tcpPort = TrackProperty(tcpPort, set);
    // Kept behind a read-only interface, so the set cannot change after construction.
    props = set;
  }


  /// <summary>
  /// Tests a property key, not a semantic type. It matches exact strings with the set's default
  /// comparer, so letter case matters.
  /// </summary>
  public bool HasProperty(string propertyId) => props.Contains(propertyId);

  /// <summary>
  /// For example, if the profile mapped "sn" to SerialNumber and the state holds "sn" = "A17", this
  /// returns "A17". A state without "sn" gives null.
  /// </summary>
  public string? GetSerialNumber(StateLite state) => TryGetValue(state, serialNumber);
  public string? GetFqdn(StateLite state) => TryGetValue(state, fqdn);
  public string? GetIPv4(StateLite state) => TryGetValue(state, ip4);
  public string? GetIPv6(StateLite state) => TryGetValue(state, ip6);
  public string? GetMacAddress(StateLite state) => TryGetValue(state, macAddress);
  public string? GetModel(StateLite state) => TryGetValue(state, model);
  public string? GetManufacturer(StateLite state) => TryGetValue(state, manufacturer);
  public string? GetAlertId(StateLite state) => TryGetValue(state, alertId);
  public string? GetAlertDescription(StateLite state) => TryGetValue(state, alertDescription);
  public string? GetAlertType(StateLite state) => TryGetValue(state, alertType);
  public string? GetAlertTimestamp(StateLite state) => TryGetValue(state, alertTimestamp);
  public string? GetFirmwareVersion(StateLite state) => TryGetValue(state, firmwareVersion);
  public string? GetLinkedPrinterId(StateLite state) => TryGetValue(state, linkedPrinterId);
  public string? GetLinkedAgentId(StateLite state) => TryGetValue(state, linkedAgentId);
  public string? GetPrintLanguage(StateLite state) => TryGetValue(state, printLanguage);
  public string? GetDpi(StateLite state) => TryGetValue(state, dpi);
  public string? GetActiveEncodingForLabels(StateLite state) => TryGetValue(state, activeEncodingForLabels);
  public string? GetLabelWidth(StateLite state) => TryGetValue(state, labelWidth);
  public string? GetLabelHeight(StateLite state) => TryGetValue(state, labelHeight);
  public string? GetConnectionStatus(StateLite state) => TryGetValue(state, connectionStatus);
  public string? GetLocation(StateLite state) => TryGetValue(state, location);
  public string? GetMediaType(StateLite state) => TryGetValue(state, mediaType);
  public string? GetDarkness(StateLite state) => TryGetValue(state, darkness);
  public string? GetPrintSpeed(StateLite state) => TryGetValue(state, printSpeed);
  public string? GetDeviceName(StateLite state) => TryGetValue(state, deviceName);
  public string? GetTcpPort(StateLite state) => TryGetValue(state, tcpPort);

  /// <summary>
  /// A null key returns null at once without touching the state's properties. This is how unmapped
  /// semantic types come back as null.
  /// </summary>
  private static string? TryGetValue(StateLite state, string? key) =>
    key != null && state.Properties.TryGetValue(key, out var value) ? value : null;


  /// <summary>
  /// Each profile entry's key is the property id, and its value carries the semantic type. When two
  /// properties share a semantic type, the later one in enumeration order overwrites the earlier.
  /// For example, with "ipA" then "ipB" both IPv4, GetIPv4 reads "ipB".
  /// </summary>
  public static PropertySemanticMap FromProfile(ProfileRepresentation profile)
  {
    string? serialNumber = null;
    string? fqdn = null;
    string? ip4 = null;
    string? ip6 = null;
    string? macAddress = null;
    string? model = null;
    string? manufacturer = null;
    string? alertId = null;
    string? alertDescription = null;
    string? alertType = null;
    string? alertTimestamp = null;
    string? firmwareVersion = null;
    string? linkedPrinterId = null;
    string? linkedAgentId = null;
    string? printLanguage = null;
    string? dpi = null;
    string? activeEncodingForLabels = null;
    string? labelWidth = null;
    string? labelHeight = null;
    string? connectionStatus = null;
    string? location = null;
    string? mediaType = null;
    string? darkness = null;
    string? printSpeed = null;
    string? deviceName = null;
    string? tcpPort = null;

    // Later entries overwrite earlier keys for the same semantic type, so the result depends on
    // the order the profile's properties enumerate in.
    foreach (var prop in profile.Properties)
    {
      switch (prop.Value.SemanticType)
      {
        case DataPointSemanticType.SerialNumber:
          serialNumber = prop.Key;
          break;
        case DataPointSemanticType.Fqdn:
          fqdn = prop.Key;
          break;
        case DataPointSemanticType.IPv4:
          ip4 = prop.Key;
          break;
        case DataPointSemanticType.IPv6:
          ip6 = prop.Key;
          break;
        case DataPointSemanticType.MacAddress:
          macAddress = prop.Key;
          break;
        case DataPointSemanticType.HardwareModel:
          model = prop.Key;
          break;
        case DataPointSemanticType.Manufacturer:
          manufacturer = prop.Key;
          break;
        case DataPointSemanticType.AlertId:
          alertId = prop.Key;
          break;
        case DataPointSemanticType.AlertDescription:
          alertDescription = prop.Key;
          break;
        case DataPointSemanticType.AlertType:
          alertType = prop.Key;
          break;
        case DataPointSemanticType.AlertTimeStamp:
          alertTimestamp = prop.Key;
          break;
        case DataPointSemanticType.FirmwareVersion:
          firmwareVersion = prop.Key;
          break;
        case DataPointSemanticType.PrintLanguage:
          printLanguage = prop.Key;
          break;
        case DataPointSemanticType.DotsPerInch:
          dpi = prop.Key;
          break;
        case DataPointSemanticType.ActiveEncodingForLabels:
          activeEncodingForLabels = prop.Key;
          break;
        case DataPointSemanticType.LabelWidth:
          labelWidth = prop.Key;
          break;
        case DataPointSemanticType.LabelHeight:
          labelHeight = prop.Key;
          break;
        case DataPointSemanticType.ConnectionStatus:
          connectionStatus = prop.Key;
          break;
        case DataPointSemanticType.Location:
          location = prop.Key;
          break;
        case DataPointSemanticType.MediaType:
          mediaType = prop.Key;
          break;
        case DataPointSemanticType.Darkness:
          darkness = prop.Key;
          break;
        case DataPointSemanticType.PrintSpeed:
          printSpeed = prop.Key;
          break;
        case DataPointSemanticType.DeviceName:
          deviceName = prop.Key;
          break;
        case DataPointSemanticType.TcpPort:
          tcpPort = prop.Key;
          break;
        case DataPointSemanticType.LinkedPrinterId:
          linkedPrinterId = prop.Key;
          break;
        case DataPointSemanticType.LinkedAgentId:
          linkedAgentId = prop.Key;
          break;
        // Semantic types outside this switch leave every key unchanged and add nothing to
        // HasProperty.
        default:
          break;
      }
    }

    // The linked printer and agent ids come right after firmwareVersion here, matching the
    // constructor's order, although the switch handles them last.
    return new PropertySemanticMap(
      serialNumber, fqdn, ip4, ip6, macAddress,
      model, manufacturer, alertId, alertDescription,
      alertType, alertTimestamp, firmwareVersion,
      linkedPrinterId, linkedAgentId, printLanguage, dpi, activeEncodingForLabels,
      labelWidth, labelHeight, connectionStatus, location, mediaType, darkness,
      printSpeed, deviceName, tcpPort);
  }


  /// <summary>
  /// Adds a non-null id to the set and returns it unchanged, so the caller can store and track the
  /// key in one expression. A null id passes through and is not added.
  /// </summary>
  internal static string? TrackProperty(string? propId, HashSet<string> set)
  {
    if (propId is not null)
      set.Add(propId);
    return propId;
  }

}
