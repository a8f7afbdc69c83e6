/*
 * Defines transition tables for two long-running operations, each keyed by a StateTransition of
 * state and command and giving the next state. A state machine looks up its current state and a
 * command here. Firmware update moves from Ready through download, apply and event wait on each
 * Success, and goes to Exit on any Error. Epson certificate replacement fetches the current list,
 * optionally deletes, then uploads, and ends in ExitSuccess or ExitFailed. A state and command
 * pair that is absent from a table has no transition.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Definitions of standard long-running custom operation state machines.
/// </summary>
public static class RestCustomStateMachines
{
    /// <summary>
    /// Let's assume there's no long-running sequence of operations longer than 10 steps.
    /// </summary>
    public const int MaxTransitions = 10;

    #region Firmware update state machine

    public enum FirmwareState
    {
        Ready,
        /// <summary>
        /// No entry leaves Exit, and both success and failure reach it, so the end state alone does
        /// not tell the outcome.
        /// </summary>
        Exit,
        DownloadFirmware,
        ApplyFirmware,
        /// <summary>
        /// From here both Success and Error lead to Exit.
        /// </summary>
        WaitFirmwareEvent,
    }

    public enum FirmwareCommand
    {
        /// <summary>
        /// Start appears only with Ready, so a run can begin only from that state.
        /// </summary>
        Start,
        Success,
        Error,
    }

    /// <summary>
    /// Standard state machine definition for firmware update. Covers java, epson, canon, etc variations.
    /// </summary>
    public static readonly Dictionary<StateTransition<FirmwareState, FirmwareCommand>, FirmwareState> FirmwareUpdateTransitions =
        new()
        {
            { new(FirmwareState.Ready, FirmwareCommand.Start), FirmwareState.DownloadFirmware },

            { new(FirmwareState.DownloadFirmware, FirmwareCommand.Success), FirmwareState.ApplyFirmware },
            { new(FirmwareState.DownloadFirmware, FirmwareCommand.Error), FirmwareState.Exit },

            { new(FirmwareState.ApplyFirmware, FirmwareCommand.Success), FirmwareState.WaitFirmwareEvent },
            { new(FirmwareState.ApplyFirmware, FirmwareCommand.Error), FirmwareState.Exit },

            { new(FirmwareState.WaitFirmwareEvent, FirmwareCommand.Success), FirmwareState.Exit },
            { new(FirmwareState.WaitFirmwareEvent, FirmwareCommand.Error), FirmwareState.Exit },
        };

    #endregion

    #region Epson certificate replace state machine

    public enum EpsonCertificateState
    {
        Ready,
        FetchingCurrentList,
        DeletingExisting,
        UploadingNew,
        ExitSuccess,
        /// <summary>
        /// Neither exit state has outgoing entries. Example of a run: Ready --Start--&gt;
        /// FetchingCurrentList --HaveFreeCapacity--&gt; UploadingNew --Success--&gt; ExitSuccess.
        /// </summary>
        ExitFailed,
    }

    public enum EpsonCertificateCommand
    {
        Start,
        /// <summary>
        /// After the list is fetched, RemoveExisting routes through DeletingExisting before upload,
        /// while HaveFreeCapacity goes straight to UploadingNew.
        /// </summary>
        RemoveExisting,
        HaveFreeCapacity,
        Success,
        Error,
    }

    /// <summary>
    /// Standard state machine definition for Epson certificate replace workflow.
    /// </summary>
    public static readonly Dictionary<StateTransition<EpsonCertificateState, EpsonCertificateCommand>, EpsonCertificateState>
        EpsonCertificateReplaceTransitions = new()
        {
            { new(EpsonCertificateState.Ready, EpsonCertificateCommand.Start), EpsonCertificateState.FetchingCurrentList },

            { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.RemoveExisting), EpsonCertificateState.DeletingExisting },
            { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.HaveFreeCapacity), EpsonCertificateState.UploadingNew },
            { new(EpsonCertificateState.FetchingCurrentList, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed },

            { new(EpsonCertificateState.DeletingExisting, EpsonCertificateCommand.Success), EpsonCertificateState.UploadingNew },
            { new(EpsonCertificateState.DeletingExisting, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed },

            { new(EpsonCertificateState.UploadingNew, EpsonCertificateCommand.Success), EpsonCertificateState.ExitSuccess },
            { new(EpsonCertificateState.UploadingNew, EpsonCertificateCommand.Error), EpsonCertificateState.ExitFailed },
        };

    #endregion
}
