using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.AdminUtility.Validators;

/// <summary>
/// The value must equal the named password property of the same object.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class RetypePasswordAttribute(string passwordPropertyName) : ValidationAttribute
{
    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // A missing or non-string property counts as empty, so only an empty retype matches it.
        var password = validationContext.ObjectType.GetProperty(passwordPropertyName)?.GetValue(validationContext.ObjectInstance) as string;
        // Null equals empty; the comparison is ordinal, so a difference in case fails.
        if (string.Equals(password ?? string.Empty, value as string ?? string.Empty, StringComparison.Ordinal))
        {
            return ValidationResult.Success;
        }

        return new ValidationResult(App.Translation("Error_PasswordNotMatch"), validationContext.MemberName is null ? null : [validationContext.MemberName]);
    }
}
