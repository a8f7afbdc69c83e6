using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.AdminUtility.Validators;

/// <summary>
/// Required, with the utility's own message: null, empty and blank text all fail.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class CustomRequiredAttribute : RequiredAttribute
{
    public override string FormatErrorMessage(string name) => App.Translation("Error_FieldIsRequired");
}
