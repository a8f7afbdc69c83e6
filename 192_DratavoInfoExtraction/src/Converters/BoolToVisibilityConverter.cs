using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dratavo.InfoExtraction.Converters
{
    /// <summary>
    ///     Converts boolean to visibility enumeration
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        ///     Gets or sets a value indicating whether a valid is inverted
        /// </summary>
        public bool Invert { get; set; }

        /// <summary>
        ///     Converts boolean to visibility enumeration depending on the Invert property
        /// </summary>
        /// <param name="value">Boolean value</param>
        /// <param name="targetType">Target</param>
        /// <param name="parameter">Parameter (not used)</param>
        /// <param name="culture">Culture</param>
        /// <returns>Visible / Hidden</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value throws InvalidCastException here; with Invert set, true
            // maps to Hidden.
            var visibilityValue = Invert ? !(bool)value : (bool)value;

            // Hidden rather than Collapsed, so the element keeps its layout space while not shown.
            return visibilityValue ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        ///     Not implemented since conversion is not intended to be used back
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture info</param>
        /// <returns>Nothing</returns>
        /// <exception cref="NotImplementedException">Always</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a binding that writes back to the source would throw here.
            throw new NotImplementedException();
        }
    }
}
