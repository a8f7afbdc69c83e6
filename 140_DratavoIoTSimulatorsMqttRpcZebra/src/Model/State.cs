/*
 * Holds the settings and readings that a simulated printer exposes, as one flat object whose JSON
 * property names are the hyphenated setting names used in RPC queries. Subclasses StateZd and
 * StateZq add a per-model product name, returned through GetDeviceProductName, and StateZq adds
 * further settings of its own. Nearly every value is a string with a preset default, so a new
 * instance can answer queries straight away. The device classes serialize the whole object and
 * select values by these JSON names, which makes each JsonPropertyName the key a caller has to
 * send. The paperOut flag sits outside that JSON form.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    /// <summary>
    /// KnownType names both subclasses, so a DataContract-based serializer that handles a State can
    /// recognise and produce StateZd or StateZq.
    /// </summary>
    [KnownType(typeof(StateZd))]
    [KnownType(typeof(StateZq))]

    public abstract class State
    {
        /// <summary>
        /// Each subclass returns its own device_product_name field, because the default product
        /// name differs per model.
        /// </summary>
        public abstract string GetDeviceProductName();

        #region XMLDeserialized Properties
        /// <summary>
        /// The initializer runs per instance, so each new State gets a fresh random GUID string
        /// here and in the next two ids, unless deserialization overwrites them.
        /// </summary>
        [JsonPropertyName("device-unique_id")]
        public string device_unique_id { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("device-friendly_name")]
        public string device_friendly_name { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("device-zuid")]
        public string device_zuid { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("device-company_name")]
        public string device_company_name { get; set; } = "DRATAVO Connect Simulator";

        [JsonPropertyName("device-languages")]
        public string device_languages { get; set; } = "hybrid_xml_zpl";

        [JsonPropertyName("device-location")]
        public string device_location { get; set; } = "";

        /// <summary>
        /// Coordinates and altitude are decimal text rather than numbers, so they are returned
        /// exactly as written.
        /// </summary>
        [JsonPropertyName("device-position-latitude")]
        public string device_position_latitude { get; set; } = "43.6128306";

        [JsonPropertyName("device-position-longitude")]
        public string device_position_longitude { get; set; } = "-79.7560784";

        /// <summary>
        /// Queries match this value by its JSON name device-position-altitude; the C# name plays no
        /// part in them.
        /// </summary>
        [JsonPropertyName("device-position-altitude")]
        public string ddevice_position_altitude { get; set; } = "0.0";

        [JsonPropertyName("device-cutter_installed")]
        public string device_cutter_installed { get; set; } = "no";

        /// <summary>
        /// This is fixed text in a days-hours-mins-secs layout; nothing in this class advances it.
        /// </summary>
        [JsonPropertyName("device-uptime")]
        public string device_uptime { get; set; } = "00 days 00 hours 19 mins 48 secs";

        [JsonPropertyName("appl-link_os_version")]
        public string appl_link_os_version { get; set; } = "6.5";

        [JsonPropertyName("appl-name")]
        public string appl_name { get; set; } = "V83.20.25ZP60002";

        /// <summary>
        /// Memory figures are digit strings, and in each default pair the free value stays below
        /// the size (66931200 against 67108864, 8364544 against 8388608). Keep that relation if the
        /// defaults are changed.
        /// </summary>
        [JsonPropertyName("memory-flash_free")]
        public string memory_flash_free { get; set; } = "66931200";

        [JsonPropertyName("memory-flash_size")]
        public string memory_flash_size { get; set; } = "67108864";

        [JsonPropertyName("memory-ram_free")]
        public string memory_ram_free { get; set; } = "8364544";

        [JsonPropertyName("memory-ram_size")]
        public string memory_ram_size { get; set; } = "8388608";

        /// <summary>
        /// Odometer counters are kept as digit text and are not incremented by anything in this
        /// class.
        /// </summary>
        [JsonPropertyName("odometer-headclean")]
        public string odometer_headclean { get; set; } = "28";

        [JsonPropertyName("odometer-headnew")]
        public string odometer_headnew { get; set; } = "28";

        [JsonPropertyName("odometer-total_label_count")]
        public string odometer_total_label_count { get; set; } = "2";

        [JsonPropertyName("odometer-total_print_length")]
        public string odometer_total_print_length { get; set; } = "88207";

        [JsonPropertyName("head-resolution-in_dpi")]
        public string head_resolution_in_dpi { get; set; } = "11.8";

        [JsonPropertyName("media-speed")]
        public string media_speed { get; set; } = "4";

        [JsonPropertyName("print-tone")]
        public string print_tone { get; set; } = "15";

        [JsonPropertyName("print-tone_format")]
        public string print_tone_format { get; set; } = "zpl";

        [JsonPropertyName("media-printmode")]
        public string media_printmode { get; set; } = "tear off";

        [JsonPropertyName("bluetooth-address")]
        public string bluetooth_address { get; set; } = "90:E2:06:A2:C5:81";

        [JsonPropertyName("bluetooth-minimum_security_mode")]
        public string bluetooth_minimum_security_mode { get; set; } = "2";

        [JsonPropertyName("ezpl-media_type")]
        public string ezpl_media_type { get; set; } = "continuous";

        [JsonPropertyName("ezpl-print_method")]
        public string ezpl_print_method { get; set; } = "direct thermal";

        [JsonPropertyName("ezpl-print_width")]
        public string ezpl_print_width { get; set; } = "300";

        [JsonPropertyName("ezpl-head_close_action")]
        public string ezpl_head_close_action { get; set; } = "no motion";

        [JsonPropertyName("ezpl-power_up_action")]
        public string ezpl_power_up_action { get; set; } = "no motion";

        [JsonPropertyName("ezpl-tear_off")]
        public string ezpl_tear_off { get; set; } = "tear off";

        [JsonPropertyName("zpl-label_length")]
        public string zpl_label_length { get; set; } = "2862";

        /// <summary>
        /// The clock is a static default text set once at construction, so it does not follow the
        /// host clock.
        /// </summary>
        [JsonPropertyName("rtc-date")]
        public string rtc_date { get; set; } = "12-07-2021";

        [JsonPropertyName("rtc-time")]
        public string rtc_time { get; set; } = "02:01:11";

        [JsonPropertyName("weblink-ip-conn1-location")]
        public string weblink_ip_conn1_location { get; set; } = "localhost";

        [JsonPropertyName("weblink-ip-conn2-location")]
        public string weblink_ip_conn2_location { get; set; } = "";

        /// <summary>
        /// The active-interface block repeats the wired interface's protocol, address, netmask and
        /// gateway defaults. The two sets are separate properties, so changing one leaves the other
        /// unchanged.
        /// </summary>
        [JsonPropertyName("interface-network-active-protocol")]
        public string interface_network_active_protocol { get; set; } = "dhcp";

        [JsonPropertyName("interface-network-active-speed")]
        public string interface_network_active_speed { get; set; } = "100";

        [JsonPropertyName("interface-network-active-printserver")]
        public string interface_network_active_printserver { get; set; } = "internal wired";

        /// <summary>
        /// This is only a default: GenerateState in both device classes replaces it with the
        /// address returned by SettingsHelper.NetworkManager.
        /// </summary>
        [JsonPropertyName("interface-network-active-ip_addr")]
        public string interface_network_active_ip_addr { get; set; } = "10.0.0.1";

        [JsonPropertyName("interface-network-active-netmask")]
        public string interface_network_active_netmask { get; set; } = "255.255.255.0";

        [JsonPropertyName("interface-network-active-gateway")]
        public string interface_network_active_gateway { get; set; } = "10.0.0.1";

        [JsonPropertyName("interface-network-active-mac_addr")]
        public string interface_network_active_mac_addr { get; set; } = "00:09:4B:97:B4:35";

        [JsonPropertyName("ip-port")]
        public string ip_port { get; set; } = "5000";

        [JsonPropertyName("ip-port_alternate")]
        public string ip_port_alternate { get; set; } = "5001";

        [JsonPropertyName("ip-firewall-proxy")]
        public string ip_firewall_proxy { get; set; } = "";

        /// <summary>
        /// This is one of the few bools. It serializes as JSON true, and a state query turns it
        /// into the text "true".
        /// </summary>
        [JsonPropertyName("internal_wired-ip-timeout-enable")]
        public bool internal_wired_ip_timeout_enable { get; set; } = true;

        [JsonPropertyName("internal_wired-ip-timeout-value")]
        public string internal_wired_ip_timeout_value { get; set; } = "300";

        [JsonPropertyName("internal_wired-ip-protocol")]
        public string internal_wired_ip_protocol { get; set; } = "dhcp";

        [JsonPropertyName("internal_wired-8021x-security")]
        public string internal_wired_8021x_security { get; set; } = "none";

        /// <summary>
        /// This property has no initializer, so it starts as null, unlike the neighbouring strings.
        /// </summary>
        [JsonPropertyName("internal_wired-8021x-username")]
        public string internal_wired_8021x_username { get; set; }

        [JsonPropertyName("internal_wired-ip-addr")]
        public string internal_wired_ip_addr { get; set; } = "10.0.0.1";

        [JsonPropertyName("internal_wired-ip-netmask")]
        public string internal_wired_ip_netmask { get; set; } = "255.255.255.0";

        [JsonPropertyName("internal_wired-ip-gateway")]
        public string internal_wired_ip_gateway { get; set; } = "10.0.0.1";

        [JsonPropertyName("internal_wired-ip-dns-servers")]
        public string internal_wired_ip_dns_servers { get; set; } = "10.0.0.1";

        [JsonPropertyName("internal_wired-mac_addr")]
        public string internal_wired_mac_addr { get; set; } = "00:07:4D:65:B4:35";

        [JsonPropertyName("wlan-ip-protocol")]
        public string wlan_ip_protocol { get; set; } = "dhcp";

        [JsonPropertyName("wlan-ip-addr")]
        public string wlan_ip_addr { get; set; } = "0.0.0.0";

        [JsonPropertyName("wlan-ip-netmask")]
        public string wlan_ip_netmask { get; set; } = "0.0.0.0";

        [JsonPropertyName("wlan-ip-gateway")]
        public string wlan_ip_gateway { get; set; } = "0.0.0.0";

        [JsonPropertyName("wlan-ip-dns-servers")]
        public string wlan_ip_dns_servers { get; set; } = "10.0.0.1";

        [JsonPropertyName("wlan-mac_addr")]
        public string wlan_mac_addr { get; set; } = "00:00:00:00:00:00";

        [JsonPropertyName("wlan-essid")]
        public string wlan_essid { get; set; } = "125";

        [JsonPropertyName("wlan-security")]
        public string wlan_security { get; set; } = "none";

        [JsonPropertyName("wlan-username")]
        public string wlan_username { get; set; } = "";

        [JsonPropertyName("wlan-wpa-wpa_version")]
        public string wlan_wpa_wpa_version { get; set; } = "none";

        /// <summary>
        /// On/off switches such as this one and the clean_session flags are text, not bools, so a
        /// settings change has to send "on" or "off" as strings.
        /// </summary>
        [JsonPropertyName("mqtt-enable")]
        public string mqtt_enable { get; set; } = "on";

        /// <summary>
        /// Connection 1 holds the filled-in broker settings; connection 2 repeats the same fields
        /// with its own properties and defaults.
        /// </summary>
        [JsonPropertyName("mqtt-conn1-server_address")]
        public string mqtt_conn1_server_address { get; set; } = "localhost";

        [JsonPropertyName("mqtt-conn1-mqtt_version")]
        public string mqtt_conn1_mqtt_version { get; set; } = "3.1.1";

        [JsonPropertyName("mqtt-conn1-tenant_id")]
        public string mqtt_conn1_tenant_id { get; set; } = "zebra";

        [JsonPropertyName("mqtt-conn1-username")]
        public string mqtt_conn1_username { get; set; } = "";

        [JsonPropertyName("mqtt-conn1-password")]
        public string mqtt_conn1_password { get; set; } = "";

        /// <summary>
        /// The QoS level is kept as the text "2" rather than a number, like the intervals below it.
        /// </summary>
        [JsonPropertyName("mqtt-conn1-qos")]
        public string mqtt_conn1_qos { get; set; } = "2";

        [JsonPropertyName("mqtt-conn1-retry_interval_random_max")]
        public string mqtt_conn1_retry_interval_random_max { get; set; } = "1";

        [JsonPropertyName("mqtt-conn1-ping_interval")]
        public string mqtt_conn1_ping_interval { get; set; } = "20";

        [JsonPropertyName("mqtt-conn1-clean_session_flag")]
        public string mqtt_conn1_clean_session_flag { get; set; } = "off";

        [JsonPropertyName("mqtt-conn2-server_address")]
        public string mqtt_conn2_server_address { get; set; } = "";

        [JsonPropertyName("mqtt-conn2-mqtt_version")]
        public string mqtt_conn2_mqtt_version { get; set; } = "3.1.1";

        [JsonPropertyName("mqtt-conn2-tenant_id")]
        public string mqtt_conn2_tenant_id { get; set; } = "zebra";

        [JsonPropertyName("mqtt-conn2-username")]
        public string mqtt_conn2_username { get; set; } = "";

        [JsonPropertyName("mqtt-conn2-password")]
        public string mqtt_conn2_password { get; set; } = "";

        [JsonPropertyName("mqtt-conn2-qos")]
        public string mqtt_conn2_qos { get; set; } = "2";

        [JsonPropertyName("mqtt-conn2-retry_interval_random_max")]
        public string mqtt_conn2_retry_interval_random_max { get; set; } = "1";

        [JsonPropertyName("mqtt-conn2-ping_interval")]
        public string mqtt_conn2_ping_interval { get; set; } = "20";

        [JsonPropertyName("mqtt-conn2-clean_session_flag")]
        public string mqtt_conn2_clean_session_flag { get; set; } = "off";

        /// <summary>
        /// The reset flags are real bools, so they serialize as true or false and come back from a
        /// query as the text "true" or "false".
        /// </summary>
        [JsonPropertyName("mqtt-conn1-reset_required")]
        public bool mqtt_conn1_reset_required { get; set; } = false;

        [JsonPropertyName("mqtt-conn2-reset_required")]
        public bool mqtt_conn2_reset_required { get; set; } = false;

        /// <summary>
        /// These nullable settings have no initializer, so a fresh state holds null for each of
        /// them until something assigns a value.
        /// </summary>
        [JsonPropertyName("device-print_2key")]
        public string? device_print_2key { get; set; }

        /// <summary>
        /// ZebraLogs.DeviceLogEntries serializes under this same device-syslog-entries name.
        /// </summary>
        [JsonPropertyName("device-syslog-entries")]
        public string? device_syslog_entries { get; set; }

        [JsonPropertyName("file-cert_expiration")]
        public string? file_cert_expiration { get; set; }

        [JsonPropertyName("device-reset")]
        public string? device_reset { get; set; }

        [JsonPropertyName("device-restore_defaults")]
        public string? device_restore_defaults { get; set; }

        [JsonPropertyName("mqtt-restore_defaults")]
        public string? mqtt_restore_defaults { get; set; }

        /// <summary>
        /// The default is the four-letter text "null", which serializes as a quoted JSON string,
        /// not as a JSON null.
        /// </summary>
        [JsonPropertyName("rfid-reader_1-hardware_version")]
        public string? rfid_reader_hardware_version { get; set; } = "null";

        #endregion
        /// <summary>
        /// System.Text.Json's JsonIgnore keeps paperOut out of the serialized state, so a state
        /// query never returns it and a JSON payload read by that serializer cannot set it.
        /// </summary>
        [JsonIgnore]
        public bool paperOut { get; set; } = false;
    }
}
