/*
 * Pairs a request message string with an asymmetric private key; both can be set after
 * construction.
 */
using System.Security.Cryptography;

namespace Dratavo.IoT.ManagementServer.Services.Certificate;

public class KeyRequestData
{
    public string RequestMessage { get; set; }

    public AsymmetricAlgorithm PrivateKey { get; set; }
}
