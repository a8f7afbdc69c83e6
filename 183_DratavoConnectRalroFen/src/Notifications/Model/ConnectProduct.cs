namespace Dratavo.Connect.RalroFen.Notifications.Model;

using System;
using System.Net.Http.Headers;
using System.Text;

using Dratavo.NotificationService.Client.Model;

/// <summary>
/// Connect for DRATAVO product.
/// </summary>
internal class ConnectProduct : Product
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectProduct"/> class.
    /// </summary>
    /// <param name="installationId">Installation id.</param>
    /// <param name="registrationCode">Registration code.</param>
    /// <param name="version">Assembly version.</param>
    public ConnectProduct(string installationId, string registrationCode, Version version)
        : base("Connect", version)
    {
        // Both values form the Basic credentials, so blank ones are rejected at construction
        // rather than failing later during authentication.
        if (string.IsNullOrWhiteSpace(installationId))
        {
            throw new ArgumentException("Cannot be null, empty or whitespace", nameof(installationId));
        }

        if (string.IsNullOrWhiteSpace(registrationCode))
        {
            throw new ArgumentException("Cannot be null, empty or whitespace", nameof(registrationCode));
        }

        this.InstallationId = installationId;
        this.RegistrationCode = registrationCode;
    }

    /// <summary>
    /// Gets installation id.
    /// </summary>
    public string InstallationId { get; private set; }

    /// <summary>
    /// Gets registration code.
    /// </summary>
    public string RegistrationCode { get; private set; }

    /// <inheritdoc />
    public override AuthenticationHeaderValue GetAuthorization()
    {
        // The value is Basic authentication with installationId:registrationCode as ASCII bytes.
        // For example, "abc" and "xyz" give "abc:xyz", which encodes to "YWJjOnh5eg==".
        return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{this.InstallationId}:{this.RegistrationCode}")));
    }
}
