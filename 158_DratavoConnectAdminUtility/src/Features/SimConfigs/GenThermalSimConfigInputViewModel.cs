using CommunityToolkit.Mvvm.ComponentModel;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

/// <summary>
/// The generic thermal printer simulator's connection to the Management Service.
/// </summary>
public partial class GenThermalSimConfigInputViewModel : ViewModelBase
{
    [ObservableProperty, CustomRequired, NotifyDataErrorInfo] private string _serverAddress;
    [ObservableProperty, System.ComponentModel.DataAnnotations.Range(1, 65535), NotifyDataErrorInfo] private int _port;
    [ObservableProperty] private string _username;
    [ObservableProperty] private string _password;
}
