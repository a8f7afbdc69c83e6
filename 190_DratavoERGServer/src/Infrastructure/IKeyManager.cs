namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// Keeps the proxy's RSA key pair in a named key container.
    /// </summary>
    public interface IKeyManager
    {
        void GenerateKey(string containerName);
        string GetPrivateKey(string containerName);
        string GetPublicKey(string containerName);
        string GetKey(string containerName);
        void DeleteKey(string containerName);
    }
}
