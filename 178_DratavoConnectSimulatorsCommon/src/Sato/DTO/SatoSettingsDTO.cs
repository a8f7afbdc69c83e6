/*
 * Maps one JSON object of printer settings onto a flat set of get/set properties for
 * System.Text.Json, with no logic, validation or shared state of its own. Each property is bound
 * to its key by an explicit JsonPropertyName attribute, which takes precedence over any
 * PropertyNamingPolicy in the serializer options, so the keys below stay fixed however the options
 * are configured. On read, a JSON key that matches no attribute is skipped by default, so a
 * misspelled attribute leaves its property null instead of raising an error. Matching is
 * case-sensitive unless the options set PropertyNameCaseInsensitive. On write, unset properties
 * are written as null unless the options' ignore condition drops nulls.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato.DTO
{
    /// <summary>
    /// Full printer settings set. Every member is nullable, so a partial payload leaves unsent
    /// settings null instead of defaulting them, and null can mark a setting as not supplied.
    /// </summary>
    public class SatoSettingsDTO
    {
        /// <summary>
        /// JSON names are mostly camelCase, but some are kebab-case or snake_case; each attribute
        /// must match the device's key exactly, since property names alone would not map.
        /// </summary>
        [JsonPropertyName("netStatusModeLan")]
        public string? NetStatusModeLan { get; set; }

        /// <summary>
        /// A bool? accepts only JSON true, false or null; a quoted "true", or a number such as 1,
        /// makes deserialization throw JsonException instead of being converted.
        /// </summary>
        [JsonPropertyName("labelNearEnd")]
        public bool? LabelNearEnd { get; set; }

        /// <summary>
        /// Address-like values, such as this server and the gateway below, are plain strings, so
        /// any text, including an empty string, round-trips with no format check.
        /// </summary>
        [JsonPropertyName("netNtpServer")]
        public string? NetNtpServer { get; set; }

        [JsonPropertyName("netLanGateway")]
        public string? NetLanGateway { get; set; }

        [JsonPropertyName("netActive")]
        public bool? NetActive { get; set; }

        /// <summary>
        /// Integer settings are int?; under the default number handling, a quoted number such as
        /// "5", a fraction such as 1.5, or a value beyond the Int32 range throws JsonException
        /// instead of being coerced.
        /// </summary>
        [JsonPropertyName("netSosUpdateScreen")]
        public int? NetSosUpdateScreen { get; set; }

        [JsonPropertyName("netSosCounter")]
        public int? NetSosCounter { get; set; }

        [JsonPropertyName("netLanIp")]
        public string? NetLanIp { get; set; }

        [JsonPropertyName("netSosCuts")]
        public int? NetSosCuts { get; set; }

        /// <summary>
        /// Nothing constrains this prefix length: any Int32 read from JSON is stored exactly as
        /// given, and a negative value would be kept as well.
        /// </summary>
        [JsonPropertyName("netLan6Prefix")]
        public int? NetLan6Prefix { get; set; }

        [JsonPropertyName("netRestPushNot")]
        public bool? NetRestPushNot { get; set; }

        /// <summary>
        /// No two properties in this class may share a JsonPropertyName. A duplicate makes the
        /// serializer throw InvalidOperationException when it first builds metadata for the type,
        /// which breaks every read and write of this class, so check the existing keys before
        /// adding one.
        /// </summary>
        [JsonPropertyName("netSnmpTrapengid")]
        public string? NetSnmpTrapengid { get; set; }

        [JsonPropertyName("netStatus5DelayEnq")]
        public int? NetStatus5DelayEnq { get; set; }

        [JsonPropertyName("netSosMeters")]
        public int? NetSosMeters { get; set; }

        [JsonPropertyName("headCheck")]
        public string? HeadCheck { get; set; }

        [JsonPropertyName("netSnmpRosecurity")]
        public string? NetSnmpRosecurity { get; set; }

        [JsonPropertyName("netSosAlarms")]
        public int? NetSosAlarms { get; set; }

        [JsonPropertyName("netSecAllowTcpSrc")]
        public string? NetSecAllowTcpSrc { get; set; }

        [JsonPropertyName("netNetbiosEnabled")]
        public bool? NetNetbiosEnabled { get; set; }

        [JsonPropertyName("netSnmpMarkercounterunit")]
        public string? NetSnmpMarkercounterunit { get; set; }

        [JsonPropertyName("netSosDay")]
        public int? NetSosDay { get; set; }

        [JsonPropertyName("netNtpEnable")]
        public bool? NetNtpEnable { get; set; }

        [JsonPropertyName("ribbonEnable")]
        public bool? RibbonEnable { get; set; }

        [JsonPropertyName("netSecAllowAddUdpDst")]
        public string? NetSecAllowAddUdpDst { get; set; }

        [JsonPropertyName("netSosPhone")]
        public string? NetSosPhone { get; set; }

        /// <summary>
        /// Mode-like values such as this one are strings, not enums, so an unexpected value from
        /// the device is kept as text instead of failing deserialization, and callers must compare
        /// the strings themselves.
        /// </summary>
        [JsonPropertyName("netLanIpMode")]
        public string? NetLanIpMode { get; set; }

        [JsonPropertyName("netWebcEnable")]
        public bool? NetWebcEnable { get; set; }

        [JsonPropertyName("netSecAllowAddTcpSrc")]
        public string? NetSecAllowAddTcpSrc { get; set; }

        [JsonPropertyName("netSnmpTrap6dst")]
        public string? NetSnmpTrap6dst { get; set; }

        /// <summary>
        /// The three numbered port properties (1 here, with 3 and 2 declared further down) are
        /// independent int? values; no code relates them or checks that they fall in a valid port
        /// range.
        /// </summary>
        [JsonPropertyName("netLanPort1")]
        public int? NetLanPort1 { get; set; }

        [JsonPropertyName("netLanNetmask")]
        public string? NetLanNetmask { get; set; }

        [JsonPropertyName("netSecAllowTcpDst")]
        public string? NetSecAllowTcpDst { get; set; }

        /// <summary>
        /// Passphrases, keys and certificates are carried as plain strings and appear verbatim in
        /// any serialized output or log of this object.
        /// </summary>
        [JsonPropertyName("netSnmpTrapauthpassphrase")]
        public string? NetSnmpTrapauthpassphrase { get; set; }

        /// <summary>
        /// The IPv6 and IPv4 DNS values travel under separate keys; setting one never fills in or
        /// clears the other.
        /// </summary>
        [JsonPropertyName("netLan6Dns")]
        public string? NetLan6Dns { get; set; }

        [JsonPropertyName("netLanDns")]
        public string? NetLanDns { get; set; }

        [JsonPropertyName("netSecAllowAddUdpSrc")]
        public string? NetSecAllowAddUdpSrc { get; set; }

        [JsonPropertyName("netRestStartAuto")]
        public bool? NetRestStartAuto { get; set; }

        [JsonPropertyName("netNetbiosWorkgroup")]
        public string? NetNetbiosWorkgroup { get; set; }

        [JsonPropertyName("netLan6Ip")]
        public string? NetLan6Ip { get; set; }

        [JsonPropertyName("netLan6IpMode")]
        public string? NetLan6IpMode { get; set; }

        [JsonPropertyName("netLanPortQueue")]
        public bool? NetLanPortQueue { get; set; }

        [JsonPropertyName("netSnmpRwuser")]
        public string? NetSnmpRwuser { get; set; }

        [JsonPropertyName("ribbonNearEnd")]
        public bool? RibbonNearEnd { get; set; }

        [JsonPropertyName("netNtpError")]
        public bool? NetNtpError { get; set; }

        [JsonPropertyName("netLanPort3")]
        public int? NetLanPort3 { get; set; }

        [JsonPropertyName("netSnmpTrapprivpassphrase")]
        public string? NetSnmpTrapprivpassphrase { get; set; }

        [JsonPropertyName("netSnmpSyslocation")]
        public string? NetSnmpSyslocation { get; set; }

        /// <summary>
        /// Unlike the neighbouring SNMP settings, which are strings, this selector is an int?, so a
        /// JSON string here throws instead of being parsed.
        /// </summary>
        [JsonPropertyName("netSnmpTrapipv")]
        public int? NetSnmpTrapipv { get; set; }

        [JsonPropertyName("netLpdDns")]
        public bool? NetLpdDns { get; set; }

        /// <summary>
        /// Time2 is declared before Time1, and Time3 comes later; keys are bound by attribute, not
        /// by position, so this order does not affect which value lands in which property.
        /// </summary>
        [JsonPropertyName("netSosTime2")]
        public string? NetSosTime2 { get; set; }

        [JsonPropertyName("netSosTime1")]
        public string? NetSosTime1 { get; set; }

        [JsonPropertyName("netSecAllowAddTcpDst")]
        public string? NetSecAllowAddTcpDst { get; set; }

        [JsonPropertyName("netSosType")]
        public int? NetSosType { get; set; }

        /// <summary>
        /// Darkness, DarknessLvl and DarknessRange are three separate keys with no link in code, so
        /// nothing keeps their values consistent with each other.
        /// </summary>
        [JsonPropertyName("darknessLvl")]
        public int? DarknessLvl { get; set; }

        [JsonPropertyName("netSecAllowUdpDst")]
        public string? NetSecAllowUdpDst { get; set; }

        [JsonPropertyName("netAiotEnable")]
        public bool? NetAiotEnable { get; set; }

        [JsonPropertyName("netPingEnable")]
        public bool? NetPingEnable { get; set; }

        [JsonPropertyName("darknessRange")]
        public string? DarknessRange { get; set; }

        [JsonPropertyName("netSnmpRwsecurity")]
        public string? NetSnmpRwsecurity { get; set; }

        [JsonPropertyName("netSelectMode")]
        public string? NetSelectMode { get; set; }

        [JsonPropertyName("netStatus5ReplyCycle")]
        public int? NetStatus5ReplyCycle { get; set; }

        [JsonPropertyName("netSnmpRoauthpassphrase")]
        public string? NetSnmpRoauthpassphrase { get; set; }

        [JsonPropertyName("netLanProxyServer")]
        public string? NetLanProxyServer { get; set; }

        /// <summary>
        /// URLs are unchecked strings; an empty or malformed value is stored just as received.
        /// </summary>
        [JsonPropertyName("netRestAutoUrl")]
        public string? NetRestAutoUrl { get; set; }

        [JsonPropertyName("netSnmpTrapprivprotocol")]
        public string? NetSnmpTrapprivprotocol { get; set; }

        [JsonPropertyName("netSosQrVertical")]
        public int? NetSosQrVertical { get; set; }

        [JsonPropertyName("netSnmpRwprivprotocol")]
        public string? NetSnmpRwprivprotocol { get; set; }

        [JsonPropertyName("netSnmpRoprivprotocol")]
        public string? NetSnmpRoprivprotocol { get; set; }

        /// <summary>
        /// SNMP versions are strings, not numbers; a bare JSON number for this key throws
        /// JsonException, since the serializer does not turn numbers into strings by default.
        /// </summary>
        [JsonPropertyName("netSnmpRwversion")]
        public string? NetSnmpRwversion { get; set; }

        [JsonPropertyName("netSnmpRoauthprotocol")]
        public string? NetSnmpRoauthprotocol { get; set; }

        [JsonPropertyName("netLpdEnable")]
        public bool? NetLpdEnable { get; set; }

        [JsonPropertyName("netSosTime3")]
        public string? NetSosTime3 { get; set; }

        [JsonPropertyName("netSnmpTrapsecurity")]
        public string? NetSnmpTrapsecurity { get; set; }

        [JsonPropertyName("netSnmpRwcommunity")]
        public string? NetSnmpRwcommunity { get; set; }

        [JsonPropertyName("darkness")]
        public int? Darkness { get; set; }

        [JsonPropertyName("speed")]
        public int? Speed { get; set; }

        [JsonPropertyName("netSosQrHorizontal")]
        public int? NetSosQrHorizontal { get; set; }

        [JsonPropertyName("netNetbiosName")]
        public string? NetNetbiosName { get; set; }

        [JsonPropertyName("netSnmpSyscontact")]
        public string? NetSnmpSyscontact { get; set; }

        [JsonPropertyName("netArpExtra")]
        public bool? NetArpExtra { get; set; }

        [JsonPropertyName("netSnmpTrapuser")]
        public string? NetSnmpTrapuser { get; set; }

        [JsonPropertyName("netSnmpSysname")]
        public string? NetSnmpSysname { get; set; }

        [JsonPropertyName("netSnmpRocommunity")]
        public string? NetSnmpRocommunity { get; set; }

        [JsonPropertyName("netFirewallEnable")]
        public bool? NetFirewallEnable { get; set; }

        [JsonPropertyName("netSnmpRouser")]
        public string? NetSnmpRouser { get; set; }

        [JsonPropertyName("netStatus5Bcc")]
        public bool? NetStatus5Bcc { get; set; }

        /// <summary>
        /// The sensor type is free text, with no fixed set of allowed values enforced by this
        /// class.
        /// </summary>
        [JsonPropertyName("sensorType")]
        public string? SensorType { get; set; }

        [JsonPropertyName("netFtpTimeout")]
        public int? NetFtpTimeout { get; set; }

        [JsonPropertyName("netNetbiosBrowsemaster")]
        public bool? NetNetbiosBrowsemaster { get; set; }

        [JsonPropertyName("netLanProxyNoProxy")]
        public string? NetLanProxyNoProxy { get; set; }

        [JsonPropertyName("netSnmpTrapversion")]
        public string? NetSnmpTrapversion { get; set; }

        [JsonPropertyName("netSosMode")]
        public int? NetSosMode { get; set; }

        [JsonPropertyName("netSnmpEnabled")]
        public bool? NetSnmpEnabled { get; set; }

        /// <summary>
        /// The IPv4 destination keys run netSnmpTrapdst, then netSnmpTrapdst2 and netSnmpTrapdst3,
        /// and the IPv6 set does the same, so the first of each has no number. The int
        /// netSnmpTrapdsts is its own key and is not derived from them.
        /// </summary>
        [JsonPropertyName("netSnmpTrap6dst2")]
        public string? NetSnmpTrap6dst2 { get; set; }

        [JsonPropertyName("netSnmpTrapdsts")]
        public int? NetSnmpTrapdsts { get; set; }

        [JsonPropertyName("netSnmpTrapauthprotocol")]
        public string? NetSnmpTrapauthprotocol { get; set; }

        [JsonPropertyName("netSosProtocol")]
        public int? NetSosProtocol { get; set; }

        [JsonPropertyName("netSnmpRwauthprotocol")]
        public string? NetSnmpRwauthprotocol { get; set; }

        [JsonPropertyName("netSosRpc")]
        public int? NetSosRpc { get; set; }

        [JsonPropertyName("netSecAllowIcmpType")]
        public string? NetSecAllowIcmpType { get; set; }

        [JsonPropertyName("netSosWday")]
        public int? NetSosWday { get; set; }

        [JsonPropertyName("netDataportEnable")]
        public bool? NetDataportEnable { get; set; }

        [JsonPropertyName("netSnmpRwauthpassphrase")]
        public string? NetSnmpRwauthpassphrase { get; set; }

        [JsonPropertyName("netSnmpRoprivpassphrase")]
        public string? NetSnmpRoprivpassphrase { get; set; }

        [JsonPropertyName("netWebconfigEnable")]
        public bool? NetWebconfigEnable { get; set; }

        [JsonPropertyName("netSnmpRoversion")]
        public string? NetSnmpRoversion { get; set; }

        [JsonPropertyName("netScpEnable")]
        public bool? NetScpEnable { get; set; }

        /// <summary>
        /// Like every bool? here, an absent key leaves the property null, which stays distinct from
        /// an explicit false.
        /// </summary>
        [JsonPropertyName("autoMode")]
        public bool? AutoMode { get; set; }

        [JsonPropertyName("backfeedMode")]
        public string? BackfeedMode { get; set; }

        [JsonPropertyName("printMode")]
        public string? PrintMode { get; set; }

        [JsonPropertyName("netSnmpTrapdst")]
        public string? NetSnmpTrapdst { get; set; }

        [JsonPropertyName("netSecAllowAddIcmpType")]
        public string? NetSecAllowAddIcmpType { get; set; }

        [JsonPropertyName("netLanLegacy")]
        public bool? NetLanLegacy { get; set; }

        [JsonPropertyName("netSecAllowUdpSrc")]
        public string? NetSecAllowUdpSrc { get; set; }

        [JsonPropertyName("netSnmpTrapcommunity")]
        public string? NetSnmpTrapcommunity { get; set; }

        [JsonPropertyName("netLan6Gateway")]
        public string? NetLan6Gateway { get; set; }

        [JsonPropertyName("netSnmpTrapdst3")]
        public string? NetSnmpTrapdst3 { get; set; }

        [JsonPropertyName("netSnmpTraps")]
        public bool? NetSnmpTraps { get; set; }

        [JsonPropertyName("netSnmpRwprivpassphrase")]
        public string? NetSnmpRwprivpassphrase { get; set; }

        [JsonPropertyName("netLanProxyEnabled")]
        public bool? NetLanProxyEnabled { get; set; }

        [JsonPropertyName("netMailcEnable")]
        public bool? NetMailcEnable { get; set; }

        [JsonPropertyName("netSnmpTrap6dst3")]
        public string? NetSnmpTrap6dst3 { get; set; }

        [JsonPropertyName("netArpPeriod")]
        public int? NetArpPeriod { get; set; }

        [JsonPropertyName("netFtpEnable")]
        public bool? NetFtpEnable { get; set; }

        [JsonPropertyName("netLanPort2")]
        public int? NetLanPort2 { get; set; }

        [JsonPropertyName("netSnmpTrapdst2")]
        public string? NetSnmpTrapdst2 { get; set; }

        /// <summary>
        /// bluetoothSetting and the separate sato-bluetooth-enable key further down are two
        /// independent properties, and setting one never updates the other.
        /// </summary>
        [JsonPropertyName("bluetoothSetting")]
        public bool? BluetoothSetting { get; set; }

        [JsonPropertyName("netWlanSsidProbe")]
        public bool? NetWlanSsidProbe { get; set; }

        [JsonPropertyName("imageOffsetVertical")]
        public int? ImageOffsetVertical { get; set; }

        /// <summary>
        /// Hyphenated key; it cannot come from a naming policy, so the explicit attribute is
        /// required.
        /// </summary>
        [JsonPropertyName("enable-wlan-fqdn")]
        public bool? EnableWlanFqdn { get; set; }

        [JsonPropertyName("netWlanEapAnon")]
        public string? NetWlanEapAnon { get; set; }

        /// <summary>
        /// As with enable-wlan-fqdn above, each hyphenated key must be written out in full in the
        /// attribute.
        /// </summary>
        [JsonPropertyName("enable-wlan-opt12")]
        public bool? EnableWlanOpt12 { get; set; }

        /// <summary>
        /// The generic-network keys use a third naming style, hyphenated with a generic prefix.
        /// Their values are strings separate from the netLan and netWlan address settings, so the
        /// two sets can disagree.
        /// </summary>
        [JsonPropertyName("generic-network-ipaddress")]
        public string? GenericNetworkIpaddress { get; set; }

        [JsonPropertyName("netWlanWpaType")]
        public string? NetWlanWpaType { get; set; }

        [JsonPropertyName("netWlanEapFastinner")]
        public string? NetWlanEapFastinner { get; set; }

        /// <summary>
        /// Key starts with lowercase "netwlan", unlike the other "netWlan" keys; renaming it to
        /// match would break mapping.
        /// </summary>
        [JsonPropertyName("netwlanWpaPrivatekey")]
        public string? NetwlanWpaPrivatekey { get; set; }

        /// <summary>
        /// Snake_case key, unlike the camelCase keys around it.
        /// </summary>
        [JsonPropertyName("primary_dns_server_ip_address")]
        public string? PrimaryDnsServerIpAddress { get; set; }

        /// <summary>
        /// Hyphenated key with a vendor prefix; it is separate from bluetoothSetting, so a payload
        /// may carry either, both or neither.
        /// </summary>
        [JsonPropertyName("sato-bluetooth-enable")]
        public bool? SatoBluetoothEnable { get; set; }

        [JsonPropertyName("generic-network-subnet-mask")]
        public string? GenericNetworkSubnetMask { get; set; }

        [JsonPropertyName("netWlanIpMode")]
        public string? NetWlanIpMode { get; set; }

        /// <summary>
        /// Wireless EAP flags are bool? like the others; any non-boolean token for them throws
        /// JsonException during deserialization.
        /// </summary>
        [JsonPropertyName("netWlanEapAutopac")]
        public bool? NetWlanEapAutopac { get; set; }

        [JsonPropertyName("netWlanProxyServer")]
        public string? NetWlanProxyServer { get; set; }

        /// <summary>
        /// Certificates and keys are each carried as one JSON string, so any line breaks in their
        /// content must arrive escaped in the JSON to be read at all.
        /// </summary>
        [JsonPropertyName("netRestClientcrt")]
        public string? NetRestClientcrt { get; set; }

        [JsonPropertyName("netWlanEapCheckCa")]
        public bool? NetWlanEapCheckCa { get; set; }

        [JsonPropertyName("netWlanProxyEnabled")]
        public bool? NetWlanProxyEnabled { get; set; }

        [JsonPropertyName("generic-network-gateway")]
        public string? GenericNetworkGateway { get; set; }

        [JsonPropertyName("netRestPassphraseEnable")]
        public bool? NetRestPassphraseEnable { get; set; }

        [JsonPropertyName("netWlanWpaRootca")]
        public string? NetWlanWpaRootca { get; set; }

        [JsonPropertyName("netRestRootca")]
        public string? NetRestRootca { get; set; }

        [JsonPropertyName("netRestPrivateKey")]
        public string? NetRestPrivateKey { get; set; }

        [JsonPropertyName("netWlanWpaClientcrt")]
        public string? NetWlanWpaClientcrt { get; set; }

        [JsonPropertyName("netWlanAdhocSec")]
        public bool? NetWlanAdhocSec { get; set; }

        [JsonPropertyName("imageOffsetHorizontal")]
        public int? ImageOffsetHorizontal { get; set; }

        /// <summary>
        /// This key ends in an uppercase "FQDN", unlike the lowercase fqdn in the hyphenated keys.
        /// Under the default case-sensitive matching, a payload that spells it "netRestAllowFqdn"
        /// is skipped and the property stays null.
        /// </summary>
        [JsonPropertyName("netRestAllowFQDN")]
        public bool? NetRestAllowFQDN { get; set; }

        [JsonPropertyName("netWlanEapPeapinner")]
        public string? NetWlanEapPeapinner { get; set; }

        /// <summary>
        /// The LAN FQDN and option-12 flags mirror the wireless pair above under their own keys;
        /// neither pair is copied to the other.
        /// </summary>
        [JsonPropertyName("enable-lan-fqdn")]
        public bool? EnableLanFqdn { get; set; }

        [JsonPropertyName("netWlanProxyNoProxy")]
        public string? NetWlanProxyNoProxy { get; set; }

        [JsonPropertyName("enable-lan-opt12")]
        public bool? EnableLanOpt12 { get; set; }

        /// <summary>
        /// This wireless flag and netActive for the wired side are separate keys, and nothing here
        /// stops both from being true or both false at once.
        /// </summary>
        [JsonPropertyName("netWlanActive")]
        public bool? NetWlanActive { get; set; }

        /// <summary>
        /// The pre-shared key is a plain string like the other credentials in this class, and an
        /// empty string is kept as given rather than turned into null.
        /// </summary>
        [JsonPropertyName("netWlanWpaPsk")]
        public string? NetWlanWpaPsk { get; set; }

    }

}
