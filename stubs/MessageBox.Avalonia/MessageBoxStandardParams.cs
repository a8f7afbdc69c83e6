// Stands in for the MessageBox.Avalonia package: MsBox.Avalonia.Dto.MessageBoxStandardParams, the settings of a standard box.
using Avalonia.Controls;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Dto;

public class MessageBoxStandardParams
{
    public string ContentTitle { get; set; } = string.Empty;
    public string ContentMessage { get; set; } = string.Empty;
    public double MaxWidth { get; set; } = double.PositiveInfinity;
    public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
    public Icon Icon { get; set; } = Icon.None;
    public ButtonEnum ButtonDefinitions { get; set; } = ButtonEnum.Ok;
}
