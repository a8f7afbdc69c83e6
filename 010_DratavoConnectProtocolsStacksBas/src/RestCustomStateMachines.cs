/*
 * Holds three transition tables, for a firmware update, an Epson certificate replacement and user
 * management. Each table maps a pair of current state and command to the next state. A pair that
 * is not in a table, such as Ready with Error, has no next state defined. None of the tables has a
 * cycle, and the longest path, in user management, takes five transitions.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base;

public static class RestCustomStateMachines
{
    /// <summary>
    /// Twice the longest path of five transitions found in the tables below.
    /// </summary>
    public const int MaxTransitions = 10;

    /// <summary>
    /// Start appears only with Ready, while Success and Error appear with each of the three working
    /// states.
    /// </summary>
    public enum FirmwareCommand
    {
        Start,
        Success,
        Error
    }

    public enum FirmwareState
    {
        Ready,
        Exit,
        DownloadFirmware,
        ApplyFirmware,
        WaitFirmwareEvent
    }

    /// <summary>
    /// The success path is Ready, DownloadFirmware, ApplyFirmware, WaitFirmwareEvent, then Exit,
    /// four transitions in all. An Error in any step after Ready also leads to Exit, so reaching
    /// Exit alone does not tell success from failure.
    /// </summary>
    public static readonly Dictionary<StateTransition<FirmwareState, FirmwareCommand>, FirmwareState> FirmwareUpdateTransitions = new()
    {
        { new(FirmwareState.Ready, FirmwareCommand.Start), FirmwareState.DownloadFirmware },
        { new(FirmwareState.DownloadFirmware, FirmwareCommand.Success), FirmwareState.ApplyFirmware },
        { new(FirmwareState.DownloadFirmware, FirmwareCommand.Error), FirmwareState.Exit },
        { new(FirmwareState.ApplyFirmware, FirmwareCommand.Success), FirmwareState.WaitFirmwareEvent },
        { new(FirmwareState.ApplyFirmware, FirmwareCommand.Error), FirmwareState.Exit },
        { new(FirmwareState.WaitFirmwareEvent, FirmwareCommand.Success), FirmwareState.Exit },
        { new(FirmwareState.WaitFirmwareEvent, FirmwareCommand.Error), FirmwareState.Exit }
    };

    /// <summary>
    /// RemoveExisting is accepted only in FetchingCurrentList, and HaveFreeCapacity in
    /// FetchingCurrentList and DeletingExisting.
    /// </summary>
    public enum EpsonCertificateCommand
    {
        Start,
        RemoveExisting,
        HaveFreeCapacity,
        Success,
        Error
    }

    /// <summary>
    /// ExitSuccess, ExitFailed and Completed have no outgoing entries in the table below, and no
    /// entry there leads to Completed.
    /// </summary>
    public enum EpsonCertificateState
    {
        Ready,
        FetchingCurrentList,
        DeletingExisting,
        UploadingNew,
        ExitSuccess,
        ExitFailed,
        // A terminal state the REST adapter's deploy orchestrator reports as success.
        Completed
    }

    /// <summary>
    /// Two routes lead to UploadingNew: HaveFreeCapacity from the fetched list skips deletion,
    /// while RemoveExisting goes through DeletingExisting first. Every Error leads to ExitFailed.
    /// </summary>
    public static readonly Dictionary<StateTransition<EpsonCertificateState, EpsonCertificateCommand>, EpsonCertificateState> EpsonCertificateReplaceTransitions = new()
    {
        { new(EpsonCertificateState.Ready, EpsonCertificateCommand.Start), EpsonCertificateState.FetchingCurrentList },
        { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.RemoveExisting), EpsonCertificateState.DeletingExisting },
        { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.HaveFreeCapacity), EpsonCertificateState.UploadingNew },
        { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed },
        { new(EpsonCertificateState.DeletingExisting, EpsonCertificateCommand.Success), EpsonCertificateState.UploadingNew },
        { new(EpsonCertificateState.DeletingExisting, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed },
        // Nothing had to be deleted, so the new certificate was uploaded in this step.
        { new(EpsonCertificateState.DeletingExisting, EpsonCertificateCommand.HaveFreeCapacity), EpsonCertificateState.ExitSuccess },
        { new(EpsonCertificateState.UploadingNew, EpsonCertificateCommand.Success), EpsonCertificateState.ExitSuccess },
        { new(EpsonCertificateState.UploadingNew, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed }
    };

    /// <summary>
    /// UserExists and UserNotExists are accepted only in FetchingCurrentList, and AddorModifyUser
    /// only in SelectWriteOperation.
    /// </summary>
    public enum UserManagementCommand
    {
        Start,
        AddorModifyUser,
        UserExists,
        UserNotExists,
        Success,
        Error
    }

    /// <summary>
    /// ExitSuccess and ExitFailed are the only states with no outgoing entries in the table below.
    /// </summary>
    public enum UserManagementState
    {
        Ready,
        FetchingCurrentList,
        SelectWriteOperation,
        UpdatingUser,
        AddingUser,
        DeleteUser,
        SettingUserPermissions,
        ExitSuccess,
        ExitFailed
    }

    /// <summary>
    /// Exposed as IReadOnlyDictionary, so callers cannot add entries through this field. A missing
    /// user goes straight to AddingUser, while an existing user goes to SelectWriteOperation.
    /// There, AddorModifyUser leads to UpdatingUser and Success leads to DeleteUser. UpdatingUser
    /// and AddingUser both pass through SettingUserPermissions before ExitSuccess, and every Error
    /// leads to ExitFailed.
    /// </summary>
    public static readonly IReadOnlyDictionary<StateTransition<UserManagementState, UserManagementCommand>, UserManagementState> UserManagementTransitions = new Dictionary<StateTransition<UserManagementState, UserManagementCommand>, UserManagementState>
    {
        { new(UserManagementState.Ready, UserManagementCommand.Start), UserManagementState.FetchingCurrentList },
        { new(UserManagementState.FetchingCurrentList, UserManagementCommand.UserExists), UserManagementState.SelectWriteOperation },
        { new(UserManagementState.FetchingCurrentList, UserManagementCommand.UserNotExists), UserManagementState.AddingUser },
        { new(UserManagementState.FetchingCurrentList, UserManagementCommand.Error), UserManagementState.ExitFailed },
        { new(UserManagementState.SelectWriteOperation, UserManagementCommand.AddorModifyUser), UserManagementState.UpdatingUser },
        { new(UserManagementState.SelectWriteOperation, UserManagementCommand.Success), UserManagementState.DeleteUser },
        { new(UserManagementState.SelectWriteOperation, UserManagementCommand.Error), UserManagementState.ExitFailed },
        { new(UserManagementState.UpdatingUser, UserManagementCommand.Success), UserManagementState.SettingUserPermissions },
        { new(UserManagementState.UpdatingUser, UserManagementCommand.Error), UserManagementState.ExitFailed },
        { new(UserManagementState.AddingUser, UserManagementCommand.Success), UserManagementState.SettingUserPermissions },
        { new(UserManagementState.AddingUser, UserManagementCommand.Error), UserManagementState.ExitFailed },
        { new(UserManagementState.DeleteUser, UserManagementCommand.Success), UserManagementState.ExitSuccess },
        { new(UserManagementState.DeleteUser, UserManagementCommand.Error), UserManagementState.ExitFailed },
        { new(UserManagementState.SettingUserPermissions, UserManagementCommand.Success), UserManagementState.ExitSuccess },
        { new(UserManagementState.SettingUserPermissions, UserManagementCommand.Error), UserManagementState.ExitFailed }
    };
}
