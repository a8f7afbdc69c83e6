/*
 * Holds one watched item's name, display name and status text for binding, derives State whenever
 * Status changes, and sets visibility once at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Dratavo.Connect.AdminUtility.Features.Watchdog;

public partial class WatchdogItemViewModel : ObservableObject {
    [ObservableProperty]
    private string _name;
    [ObservableProperty]
    private string _displayName;
    [ObservableProperty]
    private string _status;
    [ObservableProperty]
    private bool _isVisible;
    [ObservableProperty]
    private WatchdogItemState _state;
    public readonly bool IsOptional;

    public WatchdogItemViewModel(string name, string displayName, string status, bool isOptional = false) {
        Name = name;
        DisplayName = displayName;
        Status = status;
        IsOptional = isOptional;
        // Status was assigned above, so State already reflects it. Optional items start hidden
        // when State is the enum's zero value. Later Status changes do not recompute this.
        IsVisible = State != 0 || !IsOptional;
    }

    public override string ToString() => $"{Name} DisplayName='{DisplayName}' Status='{Status}'";

    /// <summary>
    /// Running and Stopped must match exactly, case included. Any text containing pending, such as
    /// StartPending, maps to Changing.
    /// </summary>
    partial void OnStatusChanged(string value) => State = value switch {
        "Running" => WatchdogItemState.Running,
        "Stopped" => WatchdogItemState.Stopped,
        _ when value.Contains("pending", StringComparison.OrdinalIgnoreCase) => WatchdogItemState.Changing,
        _ => WatchdogItemState.NotApplicable,
    };
}
