/*
 * Holds bindable dialog state: translated default message and status text, loading and success
 * flags, and an async action that receives a string callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility.Dialog;

public partial class DialogLoadingViewModel : ViewModelBase
{
    [ObservableProperty] private string _message = App.Translation("Dialog_DefaultMessage");
    [ObservableProperty] private string _status = App.Translation("Dialog_DefaultStatus");
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _actionSuccess;
    /// <summary>
    /// The default action completes immediately without ever calling its string callback.
    /// </summary>
    public Func<Action<string>, Task> Action { get; set; } = _ => Task.CompletedTask;
}
