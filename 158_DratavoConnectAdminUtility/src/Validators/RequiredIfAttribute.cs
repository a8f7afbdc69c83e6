using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.AdminUtility.Validators;

/// <summary>
/// Required only while the named property of the same object holds the given value; several may
/// sit on one property, and any one whose condition holds makes it required.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public class RequiredIfAttribute(string propertyName, object value) : ValidationAttribute
{
    public string PropertyName { get; } = propertyName;
    public object Value { get; } = value;

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        var other = validationContext.ObjectType.GetProperty(PropertyName)?.GetValue(validationContext.ObjectInstance);
        if (!Equals(other, Value) || value is string s && !string.IsNullOrWhiteSpace(s) || value is not null and not string)
        {
            return ValidationResult.Success;
        }

        return new ValidationResult(App.Translation("Error_FieldIsRequired"), validationContext.MemberName is null ? null : [validationContext.MemberName]);
    }
}
