/*
 * Certificate categories with explicit, gap-free values from 0 to 20. The client and server
 * certificate categories take 0 to 6, and the names from 7 on cover SAN kinds, container formats
 * and chain positions such as root, intermediate and leaf.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateCategory
    {
        Generic_Client_Certificate = 0,
        MQTT_Client_Certificate = 1,
        DRATAVO_Connect_FileStore_Client_Certificate = 2,
        Device_Registry_Client_Certificate = 3,
        WiFi_Client_Certificate = 4,
        HTTP_Server_Certificate = 5,
        Ethernet_Client_Certificate = 6,
        DnsSan = 7,
        DotNetIan = 8,
        IntermediateCaCertificate = 9,
        LeafCertificate = 10,
        Other = 11,
        OtherCertificate = 12,
        Pkcs12 = 13,
        Pkcs7 = 14,
        PkiSan = 15,
        Rfc822San = 16,
        RootCertificate = 17,
        ScepSan = 18,
        UpnSan = 19,
        UserCertificate = 20,
    }
}
