using System.ComponentModel;

namespace Dratavo.Connect.AdminUtility.Dialog;

/// <summary>
/// Content of a dialog shown by DialogService.ShowContentDialogAsync: it supplies the button texts
/// and the actions behind them.
/// </summary>
public interface IDialogContentViewModel : INotifyPropertyChanged
{
    string Title { get; }
    string PrimaryActionText { get; }
    bool? PrimaryActionEnabled { get; }
    Func<Task<bool>>? PrimaryActionAsync { get; }
    string CloseActionText { get; }
    Func<Task>? CloseActionAsync { get; }
    bool IsLoading { get; }
    bool IsCancellable { get; }
}
