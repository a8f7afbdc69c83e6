/*
 * Purposes a certificate is issued for, numbered implicitly from Generic_Client_Certificate at 0
 * to Ethernet_Client_Certificate at 6, so inserting a member shifts every later value.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateCategory
    {
        Generic_Client_Certificate,
        MQTT_Client_Certificate,
        DRATAVO_Connect_FileStore_Client_Certificate,
        Device_Registry_Client_Certificate,
        WiFi_Client_Certificate,
        HTTP_Server_Certificate,
        Ethernet_Client_Certificate
    }
}
