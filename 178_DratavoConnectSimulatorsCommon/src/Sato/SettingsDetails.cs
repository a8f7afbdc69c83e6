/*
 * Holds one flat set of device settings as mutable properties, each given a starting value so that
 * a newly constructed instance already serializes to a complete default document. System.Text.Json
 * reads and writes it through the JsonPropertyName attributes, which take precedence over any
 * naming policy set on the serializer options. On deserialization the parameterless constructor
 * runs first, so any key missing from the input keeps the default shown here, and unknown keys are
 * skipped by default. No property reads another and nothing validates values, so callers may
 * assign them in any order. A JSON value of the wrong type makes the serializer throw rather than
 * fall back to the default.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato;

/// <summary>
/// Represents the settings details of a device.
/// </summary>
public class SettingsDetails
{
    /// <summary>
    /// JSON names are mostly camelCase but a few use hyphens or underscores; each attribute fixes
    /// the exact wire name, so renaming a property never changes the JSON, but editing an attribute
    /// string does.
    /// </summary>
    [JsonPropertyName("netStatusModeLan")]
    public string NetStatusModeLan { get; set; } = "STATUS4_ENQ";

    /// <summary>
    /// The NTP server address is a string, like every address field here. Nothing parses or
    /// validates it, so any text, including an invalid address, is serialized back unchanged.
    /// </summary>
    [JsonPropertyName("netNtpServer")]
    public string NetNtpServer { get; set; } = "0.0.0.0";

    [JsonPropertyName("netLanGateway")]
    public string NetLanGateway { get; set; } = "10.0.0.1";

    /// <summary>
    /// Independent of NetWlanActive, which defaults to false. Nothing here relates the two flags,
    /// so both can be true at once.
    /// </summary>
    [JsonPropertyName("netActive")]
    public bool NetActive { get; set; } = true;

    [JsonPropertyName("netSosUpdateScreen")]
    public int NetSosUpdateScreen { get; set; } = 1;

    /// <summary>
    /// The NetSos* integers are plain Int32 values with no range checks. A JSON number outside
    /// Int32, such as 3000000000, makes deserialization throw instead of being clamped.
    /// </summary>
    [JsonPropertyName("netSosCounter")]
    public int NetSosCounter { get; set; } = 2;

    [JsonPropertyName("labelNearEnd")]
    public bool LabelNearEnd { get; set; } = false;

    [JsonPropertyName("netLanIp")]
    public string NetLanIp { get; set; } = "10.0.0.1";

    [JsonPropertyName("netSosCuts")]
    public int NetSosCuts { get; set; } = 10000;

    [JsonPropertyName("netRestPushNot")]
    public bool NetRestPushNot { get; set; } = false;

    /// <summary>
    /// Kept as a separate integer rather than as a suffix on NetLan6Ip, so the input must supply a
    /// JSON number. The string "64" throws unless the options allow reading numbers from strings.
    /// </summary>
    [JsonPropertyName("netLan6Prefix")]
    public int NetLan6Prefix { get; set; } = 64;

    /// <summary>
    /// Kept as an opaque string default; nothing in this class parses or checks it.
    /// </summary>
    [JsonPropertyName("netSnmpTrapengid")]
    public string NetSnmpTrapengid { get; set; } = "8000A5A603FC6947963432";

    /// <summary>
    /// No initializer, so this starts at 0, as do the other numeric properties without one.
    /// </summary>
    [JsonPropertyName("netStatus5DelayEnq")]
    public int NetStatus5DelayEnq { get; set; }

    [JsonPropertyName("netNtpEnable")]
    public bool NetNtpEnable { get; set; } = false;

    [JsonPropertyName("netSosMeters")]
    public int NetSosMeters { get; set; } = 1000;

    [JsonPropertyName("netLanPortQueue")]
    public bool NetLanPortQueue { get; set; } = false;

    /// <summary>
    /// A bool without an initializer starts at false, so this property and those written "= false"
    /// serialize identically on a new instance.
    /// </summary>
    [JsonPropertyName("netNtpError")]
    public bool NetNtpError { get; set; }

    /// <summary>
    /// Free text rather than an enum. Any string in any letter case is accepted and written back,
    /// and no list of allowed values is enforced.
    /// </summary>
    [JsonPropertyName("headCheck")]
    public string HeadCheck { get; set; } = "ALL";

    [JsonPropertyName("netLpdDns")]
    public bool NetLpdDns { get; set; } = false;

    [JsonPropertyName("netSosQrVertical")]
    public int NetSosQrVertical { get; set; }

    [JsonPropertyName("netSosQrHorizontal")]
    public int NetSosQrHorizontal { get; set; }

    [JsonPropertyName("netFirewallEnable")]
    public bool NetFirewallEnable { get; set; }

    [JsonPropertyName("netSnmpRosecurity")]
    public string NetSnmpRosecurity { get; set; } = "none";

    [JsonPropertyName("netStatus5Bcc")]
    public bool NetStatus5Bcc { get; set; }

    [JsonPropertyName("netNetbiosBrowsemaster")]
    public bool NetNetbiosBrowsemaster { get; set; }

    [JsonPropertyName("netSosAlarms")]
    public int NetSosAlarms { get; set; } = 3;

    /// <summary>
    /// "Not Set" is an ordinary string value here, not null, so it is written out like any other
    /// text.
    /// </summary>
    [JsonPropertyName("netSecAllowTcpSrc")]
    public string NetSecAllowTcpSrc { get; set; } = "Not Set";

    [JsonPropertyName("netSosMode")]
    public int NetSosMode { get; set; }

    [JsonPropertyName("netNetbiosEnabled")]
    public bool NetNetbiosEnabled { get; set; } = true;

    [JsonPropertyName("netSnmpMarkercounterunit")]
    public string NetSnmpMarkercounterunit { get; set; } = "meters";

    /// <summary>
    /// NetSosDay and NetSosWday (default 7) are independent integers, and nothing derives one from
    /// the other.
    /// </summary>
    [JsonPropertyName("netSosDay")]
    public int NetSosDay { get; set; } = 2;

    [JsonPropertyName("ribbonEnable")]
    public bool RibbonEnable { get; set; } = true;

    [JsonPropertyName("netSecAllowAddUdpDst")]
    public string NetSecAllowAddUdpDst { get; set; } = "Not Set";

    [JsonPropertyName("netSosRpc")]
    public int NetSosRpc { get; set; }

    /// <summary>
    /// Held as text, so the leading zero and the hyphen survive. The same value stored as a number
    /// would lose both.
    /// </summary>
    [JsonPropertyName("netSosPhone")]
    public string NetSosPhone { get; set; } = "0120-000000";

    [JsonPropertyName("netLanIpMode")]
    public string NetLanIpMode { get; set; } = "dhcp";

    [JsonPropertyName("netWebcEnable")]
    public bool NetWebcEnable { get; set; } = true;

    [JsonPropertyName("netSecAllowAddTcpSrc")]
    public string NetSecAllowAddTcpSrc { get; set; } = "Not Set";

    [JsonPropertyName("netSnmpTrap6dst")]
    public string NetSnmpTrap6dst { get; set; } = "::";

    /// <summary>
    /// The three LAN port properties (1024, 1025, 9100) are separate ints, and nothing stops two of
    /// them from holding the same number.
    /// </summary>
    [JsonPropertyName("netLanPort1")]
    public int NetLanPort1 { get; set; } = 1024;

    [JsonPropertyName("netLanNetmask")]
    public string NetLanNetmask { get; set; } = "255.255.254.0";

    [JsonPropertyName("netSecAllowTcpDst")]
    public string NetSecAllowTcpDst { get; set; } = "Not Set";

    /// <summary>
    /// Credential-like fields default to the literal "****" rather than null, so they always
    /// serialize as that string until set.
    /// </summary>
    [JsonPropertyName("netSnmpTrapauthpassphrase")]
    public string NetSnmpTrapauthpassphrase { get; set; } = "****";

    /// <summary>
    /// A single address string. Unlike NetLanDns, its default carries no comma-separated list.
    /// </summary>
    [JsonPropertyName("netLan6Dns")]
    public string NetLan6Dns { get; set; } = "::";

    /// <summary>
    /// Several DNS servers travel as one comma-separated string, not as a JSON array.
    /// </summary>
    [JsonPropertyName("netLanDns")]
    public string NetLanDns { get; set; } = "10.0.0.1, 10.0.0.2, 10.0.0.3";

    [JsonPropertyName("netSecAllowAddUdpSrc")]
    public string NetSecAllowAddUdpSrc { get; set; } = "Not Set";

    [JsonPropertyName("netLanLegacy")]
    public bool NetLanLegacy { get; set; }

    /// <summary>
    /// The input must use JSON boolean literals. The string "true" makes System.Text.Json throw for
    /// this property and for every other bool property.
    /// </summary>
    [JsonPropertyName("netRestStartAuto")]
    public bool NetRestStartAuto { get; set; } = true;

    [JsonPropertyName("netNetbiosWorkgroup")]
    public string NetNetbiosWorkgroup { get; set; } = "WORKGROUP";

    [JsonPropertyName("netLan6Ip")]
    public string NetLan6Ip { get; set; } = "::";

    [JsonPropertyName("netSnmpTraps")]
    public bool NetSnmpTraps { get; set; }

    [JsonPropertyName("netLanProxyEnabled")]
    public bool NetLanProxyEnabled { get; set; }

    [JsonPropertyName("netFtpEnable")]
    public bool NetFtpEnable { get; set; }

    [JsonPropertyName("netLan6IpMode")]
    public string NetLan6IpMode { get; set; } = "disable";

    [JsonPropertyName("netWlanSsidProbe")]
    public bool NetWlanSsidProbe { get; set; }

    [JsonPropertyName("netSnmpRwuser")]
    public string NetSnmpRwuser { get; set; } = "****";

    [JsonPropertyName("ribbonNearEnd")]
    public bool RibbonNearEnd { get; set; } = true;

    [JsonPropertyName("netLanPort3")]
    public int NetLanPort3 { get; set; } = 9100;

    [JsonPropertyName("netSnmpTrapprivpassphrase")]
    public string NetSnmpTrapprivpassphrase { get; set; } = "****";

    [JsonPropertyName("netSnmpSyslocation")]
    public string NetSnmpSyslocation { get; set; } = "Not Set";

    /// <summary>
    /// This property is an int, whereas NetSnmpTrapversion is a string, so their JSON differs in
    /// type: 4 is written unquoted and "1" is written quoted.
    /// </summary>
    [JsonPropertyName("netSnmpTrapipv")]
    public int NetSnmpTrapipv { get; set; } = 4;

    /// <summary>
    /// Times are strings in an hour:minute shape, not TimeSpan or TimeOnly values. Nothing checks
    /// the format, so "25:99" would round-trip unchanged.
    /// </summary>
    [JsonPropertyName("netSosTime2")]
    public string NetSosTime2 { get; set; } = "00:00";

    [JsonPropertyName("netSosTime1")]
    public string NetSosTime1 { get; set; } = "00:00";

    [JsonPropertyName("netSecAllowAddTcpDst")]
    public string NetSecAllowAddTcpDst { get; set; } = "Not Set";

    [JsonPropertyName("imageOffsetVertical")]
    public int ImageOffsetVertical { get; set; }

    [JsonPropertyName("netSosType")]
    public int NetSosType { get; set; } = 5;

    [JsonPropertyName("darknessLvl")]
    public int DarknessLvl { get; set; } = 5;

    [JsonPropertyName("netSecAllowUdpDst")]
    public string NetSecAllowUdpDst { get; set; } = "Not Set";

    /// <summary>
    /// Hyphenated wire name: the property name cannot be used as the JSON key, so this attribute
    /// must stay.
    /// </summary>
    [JsonPropertyName("enable-wlan-fqdn")]
    public bool EnableWlanFqdn { get; set; }

    [JsonPropertyName("enable-wlan-opt12")]
    public bool EnableWlanOpt12 { get; set; }

    [JsonPropertyName("netAiotEnable")]
    public bool NetAiotEnable { get; set; } = true;

    [JsonPropertyName("netPingEnable")]
    public bool NetPingEnable { get; set; } = true;

    [JsonPropertyName("darknessRange")]
    public string DarknessRange { get; set; } = "A";

    [JsonPropertyName("netSnmpRwsecurity")]
    public string NetSnmpRwsecurity { get; set; } = "none";

    /// <summary>
    /// Nothing in this class reads mode strings such as this one, NetLanIpMode ("dhcp") or
    /// NetLan6IpMode ("disable"). Changing a mode neither clears nor fills the address fields.
    /// </summary>
    [JsonPropertyName("netSelectMode")]
    public string NetSelectMode { get; set; } = "auto";

    /// <summary>
    /// A bare integer with no unit in its type. The value 500 is stored and sent exactly as
    /// written, with no conversion.
    /// </summary>
    [JsonPropertyName("netStatus5ReplyCycle")]
    public int NetStatus5ReplyCycle { get; set; } = 500;

    [JsonPropertyName("netSnmpRoauthpassphrase")]
    public string NetSnmpRoauthpassphrase { get; set; } = "****";

    [JsonPropertyName("netLanProxyServer")]
    public string NetLanProxyServer { get; set; } = "Not Set";

    /// <summary>
    /// Default endpoint URL sent as-is; nothing here checks that it is a valid URL.
    /// </summary>
    [JsonPropertyName("netRestAutoUrl")]
    public string NetRestAutoUrl { get; set; } = "https://registry.example:5001/api/v1.0/things/info";

    [JsonPropertyName("netSnmpTrapprivprotocol")]
    public string NetSnmpTrapprivprotocol { get; set; } = "DES";

    [JsonPropertyName("netSnmpRwprivprotocol")]
    public string NetSnmpRwprivprotocol { get; set; } = "DES";

    [JsonPropertyName("netSnmpRoprivprotocol")]
    public string NetSnmpRoprivprotocol { get; set; } = "DES";

    [JsonPropertyName("netSnmpRwversion")]
    public string NetSnmpRwversion { get; set; } = "none";

    [JsonPropertyName("netSnmpRoauthprotocol")]
    public string NetSnmpRoauthprotocol { get; set; } = "MD5";

    [JsonPropertyName("netLpdEnable")]
    public bool NetLpdEnable { get; set; } = true;

    [JsonPropertyName("netSosTime3")]
    public string NetSosTime3 { get; set; } = "00:00";

    [JsonPropertyName("netSnmpTrapsecurity")]
    public string NetSnmpTrapsecurity { get; set; } = "none";

    [JsonPropertyName("netSnmpRwcommunity")]
    public string NetSnmpRwcommunity { get; set; } = "****";

    /// <summary>
    /// Darkness, DarknessLvl and DarknessRange are independent values; nothing here keeps them
    /// consistent with one another.
    /// </summary>
    [JsonPropertyName("darkness")]
    public int Darkness { get; set; } = 12;

    [JsonPropertyName("speed")]
    public int Speed { get; set; } = 6;

    /// <summary>
    /// A fixed default name, so every new instance carries the same value until it is assigned.
    /// </summary>
    [JsonPropertyName("netNetbiosName")]
    public string NetNetbiosName { get; set; } = "telrivia-DB102527";

    [JsonPropertyName("netSnmpSyscontact")]
    public string NetSnmpSyscontact { get; set; } = "Not Set";

    [JsonPropertyName("netWlanAdhocSec")]
    public bool NetWlanAdhocSec { get; set; }

    [JsonPropertyName("netArpExtra")]
    public bool NetArpExtra { get; set; } = true;

    [JsonPropertyName("imageOffsetHorizontal")]
    public int ImageOffsetHorizontal { get; set; }

    [JsonPropertyName("netSnmpTrapuser")]
    public string NetSnmpTrapuser { get; set; } = "****";

    [JsonPropertyName("netSnmpSysname")]
    public string NetSnmpSysname { get; set; } = "Not Set";

    [JsonPropertyName("netSnmpRocommunity")]
    public string NetSnmpRocommunity { get; set; } = "****";

    [JsonPropertyName("netSnmpRouser")]
    public string NetSnmpRouser { get; set; } = "****";

    [JsonPropertyName("sensorType")]
    public string SensorType { get; set; } = "I-MARK";

    [JsonPropertyName("netFtpTimeout")]
    public int NetFtpTimeout { get; set; } = 300;

    /// <summary>
    /// The wire key keeps "FQDN" in upper case. Under the default case-sensitive matching, an input
    /// key "netRestAllowFqdn" is ignored and the property stays false.
    /// </summary>
    [JsonPropertyName("netRestAllowFQDN")]
    public bool NetRestAllowFQDN { get; set; }

    [JsonPropertyName("netLanProxyNoProxy")]
    public string NetLanProxyNoProxy { get; set; } = "Not Set";

    /// <summary>
    /// A string, unlike NetSnmpTrapdsts and NetSnmpTrapipv. The JSON number 1 here throws, while
    /// the JSON string "1" binds.
    /// </summary>
    [JsonPropertyName("netSnmpTrapversion")]
    public string NetSnmpTrapversion { get; set; } = "1";

    [JsonPropertyName("netSnmpEnabled")]
    public bool NetSnmpEnabled { get; set; } = true;

    [JsonPropertyName("enable-lan-fqdn")]
    public bool EnableLanFqdn { get; set; }

    [JsonPropertyName("netSnmpTrap6dst2")]
    public string NetSnmpTrap6dst2 { get; set; } = "::";

    /// <summary>
    /// This count is held apart from the three trap destination strings. Nothing ties it to how
    /// many of NetSnmpTrapdst, NetSnmpTrapdst2 and NetSnmpTrapdst3 differ from their defaults.
    /// </summary>
    [JsonPropertyName("netSnmpTrapdsts")]
    public int NetSnmpTrapdsts { get; set; } = 1;

    [JsonPropertyName("netSnmpTrapauthprotocol")]
    public string NetSnmpTrapauthprotocol { get; set; } = "MD5";

    [JsonPropertyName("netSosProtocol")]
    public int NetSosProtocol { get; set; } = 1;

    [JsonPropertyName("netSnmpRwauthprotocol")]
    public string NetSnmpRwauthprotocol { get; set; } = "MD5";

    /// <summary>
    /// This hyphenated flag defaults to false, while BluetoothSetting defaults to true. They are
    /// separate properties and nothing keeps them in step.
    /// </summary>
    [JsonPropertyName("sato-bluetooth-enable")]
    public bool SatoBluetoothEnable { get; set; }

    [JsonPropertyName("netSecAllowIcmpType")]
    public string NetSecAllowIcmpType { get; set; } = "Not Set";

    [JsonPropertyName("netSosWday")]
    public int NetSosWday { get; set; } = 7;

    [JsonPropertyName("netDataportEnable")]
    public bool NetDataportEnable { get; set; } = true;

    [JsonPropertyName("netSnmpRwauthpassphrase")]
    public string NetSnmpRwauthpassphrase { get; set; } = "****";

    [JsonPropertyName("netSnmpRoprivpassphrase")]
    public string NetSnmpRoprivpassphrase { get; set; } = "****";

    [JsonPropertyName("netWebconfigEnable")]
    public bool NetWebconfigEnable { get; set; } = true;

    /// <summary>
    /// The combined value is one underscore-joined string rather than an array, so it is stored,
    /// sent and matched as a single token.
    /// </summary>
    [JsonPropertyName("netSnmpRoversion")]
    public string NetSnmpRoversion { get; set; } = "1_2c_3";

    [JsonPropertyName("netScpEnable")]
    public bool NetScpEnable { get; set; } = true;

    [JsonPropertyName("autoMode")]
    public bool AutoMode { get; set; } = true;

    [JsonPropertyName("netWlanEapAutopac")]
    public bool NetWlanEapAutopac { get; set; }

    [JsonPropertyName("netWlanEapCheckCa")]
    public bool NetWlanEapCheckCa { get; set; }

    [JsonPropertyName("netWlanProxyEnabled")]
    public bool NetWlanProxyEnabled { get; set; }

    [JsonPropertyName("netRestPassphraseEnable")]
    public bool NetRestPassphraseEnable { get; set; }

    /// <summary>
    /// BackfeedMode and PrintMode are free strings. Their upper-case defaults are not enforced on
    /// input, so "after" read from JSON stays lower case.
    /// </summary>
    [JsonPropertyName("backfeedMode")]
    public string BackfeedMode { get; set; } = "AFTER";

    [JsonPropertyName("printMode")]
    public string PrintMode { get; set; } = "CUTTER";

    [JsonPropertyName("netSnmpTrapdst")]
    public string NetSnmpTrapdst { get; set; } = "0.0.0.0";

    [JsonPropertyName("netSecAllowAddIcmpType")]
    public string NetSecAllowAddIcmpType { get; set; } = "Not Set";

    [JsonPropertyName("netSecAllowUdpSrc")]
    public string NetSecAllowUdpSrc { get; set; } = "Not Set";

    [JsonPropertyName("netSnmpTrapcommunity")]
    public string NetSnmpTrapcommunity { get; set; } = "****";

    [JsonPropertyName("netLan6Gateway")]
    public string NetLan6Gateway { get; set; } = "::";

    /// <summary>
    /// Each trap destination is an independent property, declared in no numeric order. The
    /// NetSnmpTrap6dst properties form a separate set that defaults to "::".
    /// </summary>
    [JsonPropertyName("netSnmpTrapdst3")]
    public string NetSnmpTrapdst3 { get; set; } = "0.0.0.0";
    
    [JsonPropertyName("netSnmpRwprivpassphrase")]
    public string NetSnmpRwprivpassphrase { get; set; } = "****";

    [JsonPropertyName("netMailcEnable")]
    public bool NetMailcEnable { get; set; } = true;

    [JsonPropertyName("netSnmpTrap6dst3")]
    public string NetSnmpTrap6dst3 { get; set; } = "::";

    /// <summary>
    /// A plain int with no unit type. It shares the default of 300 with NetFtpTimeout, but the two
    /// are unrelated.
    /// </summary>
    [JsonPropertyName("netArpPeriod")]
    public int NetArpPeriod { get; set; } = 300;

    [JsonPropertyName("netLanPort2")]
    public int NetLanPort2 { get; set; } = 1025;

    [JsonPropertyName("netSnmpTrapdst2")]
    public string NetSnmpTrapdst2 { get; set; } = "0.0.0.0";

    [JsonPropertyName("bluetoothSetting")]
    public bool BluetoothSetting { get; set; } = true;

    [JsonPropertyName("enable-lan-opt12")]
    public bool EnableLanOpt12 { get; set; }

    [JsonPropertyName("netWlanActive")]
    public bool NetWlanActive { get; set; }

    [JsonPropertyName("netWlanEapAnon")]
    public string NetWlanEapAnon { get; set; } = "Not Set";

    /// <summary>
    /// The generic-network-* keys are hyphenated and independent of the netLan* fields. Values here
    /// do not follow NetLanIp, NetLanNetmask or NetLanGateway.
    /// </summary>
    [JsonPropertyName("generic-network-ipaddress")]
    public string GenericNetworkIpaddress { get; set; } = "0.0.0.0";

    [JsonPropertyName("netWlanWpaType")]
    public string NetWlanWpaType { get; set; } = "Not Set";

    [JsonPropertyName("netWlanEapFastinner")]
    public string NetWlanEapFastinner { get; set; } = "Not Set";

    /// <summary>
    /// The JSON key begins "netwlan" with a lower-case w, unlike the other netWlan keys. Input
    /// spelled "netWlanWpaPrivatekey" does not bind under default case-sensitive matching, and the
    /// property keeps "****".
    /// </summary>
    [JsonPropertyName("netwlanWpaPrivatekey")]
    public string NetwlanWpaPrivatekey { get; set; } = "****";

    /// <summary>
    /// Snake-case wire name, unlike its camelCase neighbours.
    /// </summary>
    [JsonPropertyName("primary_dns_server_ip_address")]
    public string PrimaryDnsServerIpAddress { get; set; } = "0.0.0.0";

    [JsonPropertyName("generic-network-subnet-mask")]
    public string GenericNetworkSubnetMask { get; set; } = "255.255.255.0";

    [JsonPropertyName("netWlanIpMode")]
    public string NetWlanIpMode { get; set; } = "Not Set";

    [JsonPropertyName("netWlanProxyServer")]
    public string NetWlanProxyServer { get; set; } = "Not Set";

    [JsonPropertyName("netRestClientcrt")]
    public string NetRestClientcrt { get; set; } = "Not Set";

    [JsonPropertyName("generic-network-gateway")]
    public string GenericNetworkGateway { get; set; } = "0.0.0.0";

    [JsonPropertyName("netWlanWpaRootca")]
    public string NetWlanWpaRootca { get; set; } = "Not Set";

    [JsonPropertyName("netRestRootca")]
    public string NetRestRootca { get; set; } = "Not Set";

    /// <summary>
    /// Starts as "****" like the other credential-like fields, while the certificate strings around
    /// it start as "Not Set".
    /// </summary>
    [JsonPropertyName("netRestPrivateKey")]
    public string NetRestPrivateKey { get; set; } = "****";

    [JsonPropertyName("netWlanWpaClientcrt")]
    public string NetWlanWpaClientcrt { get; set; } = "Not Set";

    [JsonPropertyName("netWlanEapPeapinner")]
    public string NetWlanEapPeapinner { get; set; } = "Not Set";

    [JsonPropertyName("netWlanProxyNoProxy")]
    public string NetWlanProxyNoProxy { get; set; } = "Not Set";

    /// <summary>
    /// Defaults to "Not Set" rather than "****". Both placeholders are ordinary strings, so each is
    /// written to JSON as plain text until a caller assigns a real value.
    /// </summary>
    [JsonPropertyName("netWlanWpaPsk")]
    public string NetWlanWpaPsk { get; set; } = "Not Set";
}
