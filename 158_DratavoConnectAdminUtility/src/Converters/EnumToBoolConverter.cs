using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Dratavo.Connect.AdminUtility.Converters;

/// <summary>
/// True when the enum value equals the parameter (an enum value or its name); back from true it
/// gives that value, so a group of radio buttons can share one enum property.
/// </summary>
public class EnumToBoolConverter : IValueConverter
{
    public static EnumToBoolConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Enum e && parameter is not null && string.Equals(e.ToString(), parameter.ToString(), StringComparison.Ordinal);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (value is true && parameter is not null && enumType.IsEnum)
        {
            return Enum.Parse(enumType, parameter.ToString()!);
        }

        return BindingOperations.DoNothing;
    }
}
