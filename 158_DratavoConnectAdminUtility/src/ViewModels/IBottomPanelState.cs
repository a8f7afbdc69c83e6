namespace Dratavo.Connect.AdminUtility.ViewModels;

/// <summary>
/// The bottom panel of the main window: pages use it to show the link to the Connect web console.
/// </summary>
public interface IBottomPanelState
{
    void ShowBottomLink(Uri uri);
}
