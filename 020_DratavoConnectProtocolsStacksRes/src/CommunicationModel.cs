namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
/// <summary>
/// Authentication mechanism type
/// </summary>
public enum AuthorizationType
{
    /// <summary>
    /// Basically no authorization.
    /// Server can respond with any authorization mechanism,
    /// but client will ignore it and send only URL address (no credentials sending)
    /// </summary>
    NoSecurity,
    Basic,
    OAth2AuthCode,
    OAth2Implicit,
    OAth2ResOwnerCred,
    Oath2ClientCred,
    Token,
    Digest,
    CookieRetrival,
    CookieRetriveWithXMLRequestBody,
    CookieRetriveWithXMLRequestBodyNCC
}
/// <summary>
/// Rest API type. Rest device protocol supports several instance types.
/// For example protocol could be implemented by UEM or as managed device or device simulator.
/// </summary>
public enum ApiType
{
    /// <summary>
    /// API which exposes external service endpoints
    /// </summary>
    Server, // port with webserver
    /// <summary>
    /// API which exposes endpoints of proxy service which operates with internal endpoints.
    /// </summary>
    Hub,
    /// <summary>
    /// API which operates as external webserver and uses public endpoints.
    /// </summary>
    Device,
    /// <summary>
    /// API which reports its data to the webhook receiver through subscriptions.
    /// </summary>
    Report
}
