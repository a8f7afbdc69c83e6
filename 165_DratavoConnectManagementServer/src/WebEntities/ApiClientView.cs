using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// An external API client as the api-client endpoints read and return it.
/// </summary>
public class ApiClientView
{
    /// <summary>
    /// Parameterless constructor for deserializing request bodies.
    /// </summary>
    public ApiClientView()
    {
    }

    /// <summary>
    /// Copies the client secret as stored, so the view returns it to callers.
    /// </summary>
    public ApiClientView(ApiClient apiClient)
    {
        Id = apiClient.Id;
        Description = apiClient.Description;
        IsEnabled = apiClient.IsEnabled;
        ClientId = apiClient.ClientId;
        ClientSecret = apiClient.ClientSecret;
        IsEditable = apiClient.IsEditable;
        Category = apiClient.Category;
    }

    public int Id { get; set; }
    public string Description { get; set; }
    public bool IsEnabled { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public bool IsEditable { get; set; }
    public ApiClientCategory Category { get; set; }
}
