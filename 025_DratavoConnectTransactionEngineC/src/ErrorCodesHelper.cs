using System.ComponentModel;
using System.Reflection;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Helper class for the error codes returned in the <see cref="ActionResponse.ErrorCode"/>
/// </summary>
public static class ErrorCodesHelper
{
    /// <summary>
    /// Gets the description from the Description attribute for the error code enum value provided.
    /// </summary>
    public static string GetDescription(uint value)
    {
        // Casting any uint to the enum succeeds. Enum.GetName returns null for undeclared values,
        // so an unknown code yields null.
        var errorEnum = ((ErrorCodes)value);
        var type = (errorEnum).GetType();
        var fieldName = Enum.GetName(type, errorEnum);
        if (fieldName != null)
        {
            var memInfo = type.GetField(fieldName);
            if (memInfo != null)
            {
                // Falls back to the member name when the member has no Description attribute.
                var attributes = System.Attribute.GetCustomAttribute(memInfo, typeof(DescriptionAttribute));
                if (attributes is DescriptionAttribute descriptionAttribute)
                    return descriptionAttribute.Description;
                return fieldName;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns if a value <see cref="ErrorCodes"/> is a known value
    /// </summary>
    /// <param name="value"></param>
    /// <param name="excludeGeneralProcessingError">
    /// if true, value set <see cref="ErrorCodes.GeneralResponseProcessingError"/> returns false.
    /// Because it is a generic error, not related to a particular action.
    /// </param>
    /// <returns></returns>
    public static bool IsActionInvocationErrorCode(uint? value, bool excludeGeneralProcessingError = false)
    {
        // 0 counts as no error and is rejected before the cast, so a null or zero code is never
        // reported as known.
        if (value is null or 0)
        {
            return false;
        }

        var enumValue = (ErrorCodes)value.Value;
        if (excludeGeneralProcessingError && enumValue == ErrorCodes.GeneralResponseProcessingError)
        {
            return false;
        }

        // True only for values declared in ErrorCodes.
        return Enum.IsDefined(enumValue);
    }
}
