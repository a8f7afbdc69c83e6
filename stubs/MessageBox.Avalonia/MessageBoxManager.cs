// Stands in for the MessageBox.Avalonia package: MessageBoxManager.GetMessageBoxStandard and the box it returns,
// a small modal window with the title, the message and one button per answer.
using Avalonia.Controls;
using Avalonia.Layout;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia;

public interface IMsBox<T>
{
    Task<T> ShowWindowDialogAsync(Window owner);
}

public static class MessageBoxManager
{
    /// <summary>
    /// windowIcon is ignored here; the package sets it as the window icon.
    /// </summary>
    public static IMsBox<ButtonResult> GetMessageBoxStandard(string title, string text, ButtonEnum @enum = ButtonEnum.Ok,
        Icon icon = Icon.None, WindowIcon? windowIcon = null, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen) =>
        new StandardBox(new MessageBoxStandardParams
        {
            ContentTitle = title, ContentMessage = text, ButtonDefinitions = @enum, Icon = icon, WindowStartupLocation = windowStartupLocation
        });

    public static IMsBox<ButtonResult> GetMessageBoxStandard(MessageBoxStandardParams @params) => new StandardBox(@params);

    private sealed class StandardBox(MessageBoxStandardParams p) : IMsBox<ButtonResult>
    {
        public async Task<ButtonResult> ShowWindowDialogAsync(Window owner)
        {
            var result = ButtonResult.None;
            var window = new Window
            {
                Title = p.ContentTitle,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = p.MaxWidth,
                CanResize = false,
                WindowStartupLocation = p.WindowStartupLocation,
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var answer in Answers(p.ButtonDefinitions))
            {
                var button = new Button { Content = answer.ToString(), MinWidth = 80 };
                button.Click += (_, _) => { result = answer; window.Close(); };
                buttons.Children.Add(button);
            }

            // The icon shows as its name before the text here; the package draws an image.
            var icon = p.Icon == Icon.None ? string.Empty : p.Icon + ": ";
            window.Content = new StackPanel
            {
                Margin = new global::Avalonia.Thickness(16),
                Spacing = 16,
                Children = { new TextBlock { Text = icon + p.ContentMessage, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap }, buttons }
            };
            if (owner is null)
            {
                var closed = new TaskCompletionSource();
                window.Closed += (_, _) => closed.TrySetResult();
                window.Show();
                await closed.Task;
            }
            else
            {
                await window.ShowDialog(owner);
            }

            return result;
        }

        private static ButtonResult[] Answers(ButtonEnum definitions) => definitions switch
        {
            ButtonEnum.YesNo => [ButtonResult.Yes, ButtonResult.No],
            ButtonEnum.OkCancel => [ButtonResult.Ok, ButtonResult.Cancel],
            ButtonEnum.YesNoCancel => [ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel],
            _ => [ButtonResult.Ok],
        };
    }
}
