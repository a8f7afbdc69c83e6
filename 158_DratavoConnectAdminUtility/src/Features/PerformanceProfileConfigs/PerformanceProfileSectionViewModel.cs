using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;

/// <summary>
/// Shows the Action Scheduler profile stored in the database, what each profile would change, and
/// applies the selected one.
/// </summary>
public partial class PerformanceProfileSectionViewModel(
    UtilityService utilityService,
    InstallerConfigsProvider installerConfigsProvider,
    DialogService dialogService) : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    [ObservableProperty] private bool _isDatabaseConfigured;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarning))]
    private string? _warningMessage;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedProfileDescription))]
    private PerformanceProfileType _selectedProfile;

    public bool HasWarning => !string.IsNullOrEmpty(WarningMessage);

    public string SelectedProfileDescription => PerformanceProfileDisplayCatalog.GetDescription(SelectedProfile);

    public ObservableCollection<PerformanceProfileSettingRow> SettingChanges { get; } = new();

    /// <summary>
    /// Without database-loaded configs the section stays disabled and nothing is read.
    /// </summary>
    public async Task PrefillAsync()
    {
        IsDatabaseConfigured = installerConfigsProvider.IsLoadedFromDb;
        if (!IsDatabaseConfigured)
        {
            return;
        }

        var configs = installerConfigsProvider.Configs;
        var currentProfile = await utilityService.GetCurrentPerformanceProfileAsync(configs);
        var retentionJson = await utilityService.GetCurrentDatabaseTruncationConfigJsonAsync(configs);
        var recommended = HardwareProfileEvaluator.GetRecommendedProfile();

        // With no stored profile, the hardware recommendation is preselected.
        SelectedProfile = currentProfile ?? recommended;
        WarningMessage = currentProfile is null
            ? $"No performance profile is stored in the database; {recommended.ToDisplayName()} is recommended for this machine."
            : null;

        SettingChanges.Clear();
        foreach (var row in PerformanceProfileDisplayCatalog.BuildRows(currentProfile, SelectedProfile, retentionJson))
        {
            SettingChanges.Add(row);
        }
    }

    partial void OnSelectedProfileChanged(PerformanceProfileType value)
    {
        foreach (var row in SettingChanges)
        {
            row.UpdateNewValue(value);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ApplyAsync()
    {
        var profile = SelectedProfile;
        var applied = await dialogService.AskConfirmActionAsync(
            "Apply performance profile",
            $"Apply the {profile.ToDisplayName()} profile? The Management Service will be restarted.",
            async status => await utilityService.ApplyPerformanceProfileAsync(installerConfigsProvider.Configs, profile, status));
        Log.Information("Performance profile {Profile} applied: {Applied}", profile, applied);
        if (applied)
        {
            await PrefillAsync();
        }
    }
}
