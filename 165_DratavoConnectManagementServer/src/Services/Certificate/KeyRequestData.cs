/*
 * Pairs a request message string with an asymmetric private key.
 */
using System.Security.Cryptography;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class KeyRequestData
{
    public string RequestMessage { get; set; }

    public AsymmetricAlgorithm PrivateKey { get; set; }
}
