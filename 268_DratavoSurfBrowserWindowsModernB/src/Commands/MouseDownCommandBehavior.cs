/*
 * Attached properties let a WPF element run a bound command on a left mouse press. Setting Command
 * subscribes a PreviewMouseDown handler, and that handler acts only when the sender is a TextBox.
 * A non-empty TextBox is focused and given a selection at the click point, and the command does
 * not run. An empty TextBox runs the command with CommandParameter and marks the event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands
{
    internal static class MouseDownCommandBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command", typeof(ICommand), typeof(MouseDownCommandBehavior),
                new PropertyMetadata(null, OnMouseDownChanged));

        /// <summary>
        /// Has no change callback because it is read at click time, so changing it needs no
        /// resubscription.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter", typeof(object), typeof(MouseDownCommandBehavior)
            );

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnMouseDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element != null)
            {
                // Removing the handler first keeps exactly one subscription when Command changes,
                // and leaves none when Command becomes null.
                element.PreviewMouseDown -= OnMouseDown;

                if (e.NewValue != null)
                {
                    element.PreviewMouseDown += OnMouseDown;
                }
            }
        }

        private static void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            if (e.LeftButton ==  MouseButtonState.Pressed && textBox.Text.Length > 0)
            {
                // Both points are measured relative to the same TextBox, so startIndex equals
                // endIndex and Select gets length 0, which places the caret at the clicked
                // character.
                var mouseDown = e.GetPosition(sender as IInputElement);
                var pos = e.GetPosition(textBox);
                int startIndex = textBox.GetCharacterIndexFromPoint(mouseDown, true);
                int endIndex = textBox.GetCharacterIndexFromPoint(pos, true);

                // A -1 from either lookup skips both focus and selection.
                if (startIndex >= 0 && endIndex >= 0)
                {
                    textBox.Focus();
                    textBox.Select(startIndex, Math.Abs(endIndex - startIndex));
                }
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                OnCommand(sender, e);
            }
        }

        /// <summary>
        /// Handled is set only when the command actually runs, so a command that cannot execute
        /// lets the press continue.
        /// </summary>
        private static void OnCommand(object sender, InputEventArgs e)
        {
            var element = sender as UIElement;

            if (element != null)
            {
                var command = GetCommand(element);
                var commandParameter = GetCommandParameter(element);

                if (command != null && command.CanExecute(commandParameter))
                {
                    command.Execute(commandParameter);
                    e.Handled = true;

                }
            }
        }
    }
}
