using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Dratavo.Connect.AdminUtility.ViewModels;

/// <summary>
/// Base of every view model: validation through the data-annotation attributes of its properties,
/// and a busy flag the views bind to.
/// </summary>
public abstract partial class ViewModelBase : ObservableValidator
{
    [ObservableProperty]
    private bool _isBusy;

    protected void SetBusy(bool isBusy = true) => IsBusy = isBusy;

    /// <summary>
    /// Validates every property, edited or not, and shows the errors. Callers pass true where the
    /// form may never have been edited; both forms validate all properties.
    /// </summary>
    public void ValidateAllProperties(bool includeUntouched = false) => base.ValidateAllProperties();

    /// <summary>
    /// True when every property passes its validation attributes; no error is shown.
    /// </summary>
    public bool ValidatedWithoutErrorDisplay() => Validator.TryValidateObject(this, new ValidationContext(this), null, true);

    /// <summary>
    /// Validates the view model and returns its first error, or null when it is valid.
    /// </summary>
    protected static ValidationResult? ValidateAndGetFirstError(ViewModelBase viewModel)
    {
        viewModel.ValidateAllProperties(true);
        return viewModel.GetErrors().FirstOrDefault();
    }

    private Dictionary<string, object?> _pristineValues = new();

    /// <summary>
    /// Takes the current values as the baseline that IsDirtyAndValid compares against.
    /// </summary>
    public void MarkAsPristine() => _pristineValues = ReadValues();

    /// <summary>
    /// True when some value differs from the baseline and every property passes validation.
    /// </summary>
    public bool IsDirtyAndValid()
    {
        var current = ReadValues();
        var dirty = current.Any(kv => !_pristineValues.TryGetValue(kv.Key, out var old) || !Equals(old, kv.Value));
        return dirty && ValidatedWithoutErrorDisplay();
    }

    /// <summary>
    /// Re-evaluates the command's CanExecute whenever a property of this view model changes.
    /// </summary>
    public void NotifyCanExecute(IRelayCommand command) => PropertyChanged += (_, _) => command.NotifyCanExecuteChanged();

    private Dictionary<string, object?> ReadValues() => GetType().GetProperties()
        .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
        .ToDictionary(p => p.Name, p => p.GetValue(this));
}
