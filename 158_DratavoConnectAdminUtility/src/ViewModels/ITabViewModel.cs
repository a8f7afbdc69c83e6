using Dratavo.Connect.AdminUtility.Features.SystemClone;

namespace Dratavo.Connect.AdminUtility.ViewModels;

/// <summary>
/// A tab of a page; Header is the caption its tab strip shows.
/// </summary>
public interface ITabViewModel
{
    string Header => App.Translation(this switch
    {
        CreateNewBackupViewModel => "Clone_CreateBackupTitle",
        AddToBackupViewModel => "Clone_AddToBackupTitle",
        RestoreBackupViewModel => "Clone_RestoreBackupTitle",
        _ => GetType().Name
    });
}
