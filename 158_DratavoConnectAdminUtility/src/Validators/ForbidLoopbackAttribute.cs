using System.ComponentModel.DataAnnotations;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.AdminUtility.Validators;

/// <summary>
/// Rejects a loopback address (localhost, 127.0.0.1, ::1); empty values pass, Required covers them.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ForbidLoopbackAttribute : ValidationAttribute
{
    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // Non-string and blank values pass; only a non-blank string that URIHelper calls loopback
        // fails.
        if (value is string s && !string.IsNullOrWhiteSpace(s) && URIHelper.IsLoopback(s))
        {
            // The error names the validated member so that field is marked.
            return new ValidationResult(URIHelper.NOLOOPBACKERROR, validationContext.MemberName is null ? null : [validationContext.MemberName]);
        }

        return ValidationResult.Success;
    }
}
