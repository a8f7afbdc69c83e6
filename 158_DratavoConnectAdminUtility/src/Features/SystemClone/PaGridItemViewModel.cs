using CommunityToolkit.Mvvm.ComponentModel;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

/// <summary>
/// Represents the view model for a grid item displaying service and display names.
/// </summary>
/// <remarks>Use this class to encapsulate the service name and its corresponding display name for data binding
/// scenarios. Inheriting from ObservableObject enables property change notification, which is useful for UI updates in
/// MVVM architectures.</remarks>
public partial class PaGridItemViewModel : ObservableObject
{
    /// <summary>
    /// Each field generates a public property with change notification, so grid rows refresh when a
    /// name is reassigned.
    /// </summary>
    [ObservableProperty]
    private string _serviceName;

    [ObservableProperty]
    private string _displayName;
    
    [ObservableProperty]
    private string _adapterName;
    
    /// <summary>
    /// AdapterName is not set here and stays null until assigned after construction; only the
    /// service and display names are required up front.
    /// </summary>
    public PaGridItemViewModel(string serviceName, string displayName)
    {
        ServiceName = serviceName;
        DisplayName = displayName;
    }
}
