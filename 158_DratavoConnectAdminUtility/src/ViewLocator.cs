using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility;

/// <summary>
/// Finds the view of a view model by name: XxxViewModel is shown by XxxView in the same namespace.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
        {
            return null;
        }

        var name = data.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = data.GetType().Assembly.GetType(name);
        return type is null
            ? new TextBlock { Text = "Not Found: " + name }
            : (Control)Activator.CreateInstance(type)!;
    }

    public bool Match(object? data) => data is ViewModelBase;
}
