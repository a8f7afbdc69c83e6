namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    /// <summary>
    /// Double Click EventArgs.
    /// </summary>
    public static class DoubleClickEventArgs
    {
        /// <summary>
        /// The double click command property.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("DoubleClickCommand", typeof(ICommand), typeof(DoubleClickEventArgs), new PropertyMetadata(null, OnDoubleClickCommandChanged));

        /// <summary>
        /// Gets the double click command.
        /// </summary>
        /// <param name="listView">The list view.</param>
        /// <returns>ICommand.</returns>
        public static ICommand GetDoubleClickCommand(ListView listView)
        {
            return (ICommand)listView.GetValue(DoubleClickCommandProperty);
        }

        /// <summary>
        /// Sets the double click command.
        /// </summary>
        /// <param name="listView">The list view.</param>
        /// <param name="value">The value.</param>
        public static void SetDoubleClickCommand(ListView listView, ICommand value)
        {
            listView.SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>
        /// Called when [double click command changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListView listView)
            {
                var newValue = e.NewValue;
                // A single handler is kept per list view; it reads the current command when invoked.
                listView.MouseDoubleClick -= OnListViewMouseDoubleClick;
                if (newValue is ICommand)
                {
                    listView.MouseDoubleClick += OnListViewMouseDoubleClick;
                }
            }
        }

        private static void OnListViewMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            var command = GetDoubleClickCommand((ListView)sender);
            // The command receives null as its parameter, never the clicked item.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
