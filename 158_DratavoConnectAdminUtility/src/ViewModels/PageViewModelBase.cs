namespace Dratavo.Connect.AdminUtility.ViewModels;

/// <summary>
/// A page of the main window. The window activates a page when it is shown and deactivates it
/// when another page replaces it.
/// </summary>
public abstract class PageViewModelBase : ViewModelBase, IDisposable
{
    /// <summary>
    /// The main window's view model; set by it before the page is first activated.
    /// </summary>
    public MainWindowViewModel MainViewModel { get; set; }

    public virtual Task OnActivateAsync(CancellationToken ct = default) => Task.CompletedTask;

    public virtual Task OnDeactivateAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// Called when the service provider is disposed on exit; pages holding resources release them.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
