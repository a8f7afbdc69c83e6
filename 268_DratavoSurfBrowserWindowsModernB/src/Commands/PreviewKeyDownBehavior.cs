using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands
{
    /// <summary>
    /// Dependency object to handle events depending on <see cref="KeyEventArgs"/>
    /// </summary>
    public static class PreviewKeyDownBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(PreviewKeyDownBehavior),
                new PropertyMetadata(OnCommandChanged));

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(UIElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only attaches to TextBox; other elements get the property but no handler.
            var element = d as TextBox;

            if (element != null)
            {
                if (e.OldValue != null)
                {
                    element.PreviewKeyDown -= OnPreviewKeyDown;
                }

                if (e.NewValue != null)
                {
                    element.PreviewKeyDown += OnPreviewKeyDown;
                }
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The handler is only attached to TextBoxes, so this cast holds.
            var element = (TextBox)sender;
            ICommand command = GetCommand(element);

            // CanExecute is checked with null while Execute gets the key parameter, so canExecute
            // predicates cannot see the key.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(new PreviewKeyDownCommandParameter(e, element));
            }
        }
    }

    /// <summary>
    /// Represents a command parameter for preview key down events, encapsulating details about the key event and the <see cref="TextBox"/> control.
    /// </summary>
    public sealed class PreviewKeyDownCommandParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewKeyDownCommandParameter"/> class.
        /// </summary>
        /// <param name="args">
        /// The <see cref="KeyEventArgs"/> instance containing the event data about the key press.
        /// </param>
        /// <param name="textBox">
        /// The <see cref="TextBox"/> control associated with the key event.
        /// </param>
        public PreviewKeyDownCommandParameter(KeyEventArgs args, TextBox textBox)
        {
            EventArgs = args;
            TextBox = textBox;
        }

        /// <summary>
        /// Gets the <see cref="KeyEventArgs"/> associated with the key event, containing details such as the key pressed.
        /// </summary>
        public KeyEventArgs EventArgs { get; }

        /// <summary>
        /// Gets the <see cref="TextBox"/> control associated with the key event.
        /// </summary>
        public TextBox TextBox { get; }
    }
}
