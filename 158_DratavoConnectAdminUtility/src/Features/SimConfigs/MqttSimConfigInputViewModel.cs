using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

/// <summary>
/// The MQTT simulator's Management Service address, its MQTT broker and the broker certificates.
/// </summary>
public partial class MqttSimConfigInputViewModel(DialogService dialogService) : ViewModelBase
{
    [ObservableProperty, CustomRequired, NotifyDataErrorInfo] private string _serverAddress;
    [ObservableProperty, System.ComponentModel.DataAnnotations.Range(1, 65535), NotifyDataErrorInfo] private int _serverPort;
    [ObservableProperty, CustomRequired, NotifyDataErrorInfo] private string _mqttAddress;
    [ObservableProperty, System.ComponentModel.DataAnnotations.Range(1, 65535), NotifyDataErrorInfo] private int _mqttPort;
    [ObservableProperty] private string _mqttUsername;
    [ObservableProperty] private string _mqttPassword;
    [ObservableProperty] private string _certificateName = "No certificates selected";

    public CertificateImportAndBindInfo? Root { get; set; }
    public CertificateImportAndBindInfo? Client { get; set; }

    [RelayCommand]
    private async Task SelectCertificateAsync()
    {
        var vm = new SelectMqttCertificateViewModel(dialogService, Root?.FilePath, Root?.Password, Client?.FilePath, Client?.Password)
        {
            Title = "Select MQTT certificates"
        };
        await dialogService.ShowContentDialogAsync(vm.Title, vm);
        Root = vm.Root;
        Client = vm.Client;
        CertificateName = vm.SelectionDescription;
    }
}
