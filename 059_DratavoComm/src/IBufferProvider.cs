namespace Dratavo.Comm
{
    /// <summary>
    /// Hands out byte arrays of a requested length.
    /// </summary>
    public interface IBufferProvider
    {
        byte[] GetBuffer(int length);
    }
}
