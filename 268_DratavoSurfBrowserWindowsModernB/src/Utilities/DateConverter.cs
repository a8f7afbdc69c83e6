namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Date Converter
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public sealed class DateConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>converts</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;

                // Compares dates only, so any time today gets the prefix; formatting uses the
                // current thread culture, not the supplied one.
                if (date.Date == DateTime.Today)
                {
                    return "Today - " + date.ToString("dddd, MMMM d, yyyy");
                }

                return date.ToString("dddd, MMMM d, yyyy");
            }

            // Values that are not DateTime pass through unchanged, including null.
            return value;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>converts back</returns>
        /// <exception cref="System.NotSupportedException">Converting back is not supported.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; two-way bindings through it will throw.
            throw new NotSupportedException();
        }
    }
}
