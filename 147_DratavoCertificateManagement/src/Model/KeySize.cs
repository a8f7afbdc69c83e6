namespace Dratavo.CertificateManagement.Model
{
    /// <summary>
    /// Members equal their bit counts, so casting to int yields 1024 or 2048 directly.
    /// </summary>
    public enum KeySize
    {
        // ReSharper disable once InconsistentNaming
        Size1024Bits = 1024,
        // ReSharper disable once InconsistentNaming
        Size2048Bits = 2048,
    }
}
