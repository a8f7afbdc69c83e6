namespace Dratavo.IoT.Simulators.GenericThermal.Helpers
{
    /// <summary>
    /// The explicit values keep the numbers fixed if members are reordered.
    /// </summary>
    public enum FileDownloadType
    {
        UnSpecified = 0,
        RootCertificate = 1,
        ClientCertificate = 2,
        Firmware = 3
    }
}
