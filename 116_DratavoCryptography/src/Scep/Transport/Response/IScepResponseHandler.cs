namespace Dratavo.Cryptography.Scep.Transport.Response
{
    /// <summary>
    /// Turns a response's raw bytes and MIME type into a result of the covariant type T.
    /// </summary>
    public interface IScepResponseHandler<out T>
    {
        T GetResponse(byte[] responseContent, string responseMimeType);
    }
}
