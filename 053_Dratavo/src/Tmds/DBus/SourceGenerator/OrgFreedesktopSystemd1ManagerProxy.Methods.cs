/*
 * Exposes asynchronous wrappers that each send one method call over the shared _connection field
 * and return its reply as a task. Every wrapper builds its request with the Create...Message
 * builder of the same name, passing its own arguments through unchanged and in the same order.
 * Wrappers with a result also pass a reader lambda from ReaderExtensions that turns the reply
 * message into the declared return type. The rest use the overload without a reader, so their task
 * only reports completion. No wrapper keeps state between calls, and every call builds a fresh
 * request.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator
{
    partial class OrgFreedesktopSystemd1ManagerProxy
    {
        /// <summary>
        /// The reply is turned into a single ObjectPath by ReadMessage_o. Passing null as the state
        /// means the lambda receives null for s and forwards it unchanged.
        /// </summary>
        public Task<ObjectPath> GetUnitByControlGroupAsync(string cgroup)
            => _connection.CallMethodAsync(CreateGetUnitByControlGroupMessage(cgroup), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> LoadUnitAsync(string name)
            => _connection.CallMethodAsync(CreateLoadUnitMessage(name), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        /// <summary>
        /// StartUnitAsync through ReloadOrTryRestartUnitAsync share one shape: name, then mode, go
        /// to the builder, and the reply is read as one ObjectPath. Each wrapper has its own
        /// lambda, so changing the reader for one leaves the others alone.
        /// </summary>
        public Task<ObjectPath> StartUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateStartUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        /// <summary>
        /// All three parameters are strings, so swapping oldUnit and newUnit would still compile.
        /// Their order here and in the builder call must be kept by hand.
        /// </summary>
        public Task<ObjectPath> StartUnitReplaceAsync(string oldUnit, string newUnit, string mode)
            => _connection.CallMethodAsync(CreateStartUnitReplaceMessage(oldUnit, newUnit, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> StopUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateStopUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> ReloadUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateReloadUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> RestartUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateRestartUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> TryRestartUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateTryRestartUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> ReloadOrRestartUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateReloadOrRestartUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        public Task<ObjectPath> ReloadOrTryRestartUnitAsync(string name, string mode)
            => _connection.CallMethodAsync(CreateReloadOrTryRestartUnitMessage(name, mode), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        /// <summary>
        /// The result has five leading values and then an array of tuples with the same five
        /// element types, all filled by one reader call. jobType and jobMode are both strings, so
        /// their order is not checked by the compiler.
        /// </summary>
        public Task<(uint, ObjectPath, string, ObjectPath, string, (uint, ObjectPath, string, ObjectPath, string)[])> EnqueueUnitJobAsync(string name, string jobType, string jobMode)
            => _connection.CallMethodAsync(CreateEnqueueUnitJobMessage(name, jobType, jobMode), (Message m, object? s) => ReaderExtensions.ReadMessage_uososaruososz(m, s), (object?)null);
        /// <summary>
        /// Uses the overload without a reader, so any reply body is ignored and the task only
        /// signals completion. The signal value is passed on as given, with no range check here.
        /// </summary>
        public Task KillUnitAsync(string name, string whom, int signal)
            => _connection.CallMethodAsync(CreateKillUnitMessage(name, whom, signal));
        /// <summary>
        /// The mask array is handed to the builder as it is. No null or empty check happens in this
        /// wrapper.
        /// </summary>
        public Task CleanUnitAsync(string name, string[] mask)
            => _connection.CallMethodAsync(CreateCleanUnitMessage(name, mask));
        public Task FreezeUnitAsync(string name)
            => _connection.CallMethodAsync(CreateFreezeUnitMessage(name));
        public Task ThawUnitAsync(string name)
            => _connection.CallMethodAsync(CreateThawUnitMessage(name));
        public Task ResetFailedUnitAsync(string name)
            => _connection.CallMethodAsync(CreateResetFailedUnitMessage(name));
        /// <summary>
        /// The properties are name and VariantValue pairs passed straight through. Duplicate names
        /// are not filtered here, and runtime goes before them in the builder call.
        /// </summary>
        public Task SetUnitPropertiesAsync(string name, bool runtime, (string, VariantValue)[] properties)
            => _connection.CallMethodAsync(CreateSetUnitPropertiesMessage(name, runtime, properties));
        /// <summary>
        /// readOnly and mkdir are both bool, so swapping them compiles silently. The argument order
        /// must match the builder's parameter list.
        /// </summary>
        public Task BindMountUnitAsync(string name, string source, string destination, bool readOnly, bool mkdir)
            => _connection.CallMethodAsync(CreateBindMountUnitMessage(name, source, destination, readOnly, mkdir));
        /// <summary>
        /// Same argument order as BindMountUnitAsync, with options appended last as string pairs.
        /// </summary>
        public Task MountImageUnitAsync(string name, string source, string destination, bool readOnly, bool mkdir, (string, string)[] options)
            => _connection.CallMethodAsync(CreateMountImageUnitMessage(name, source, destination, readOnly, mkdir, options));
        public Task RefUnitAsync(string name)
            => _connection.CallMethodAsync(CreateRefUnitMessage(name));
        public Task UnrefUnitAsync(string name)
            => _connection.CallMethodAsync(CreateUnrefUnitMessage(name));
        /// <summary>
        /// aux nests the same (string, VariantValue) pair type used by properties, one array per
        /// named entry. The reply is read as a single ObjectPath, like the unit-control calls
        /// above.
        /// </summary>
        public Task<ObjectPath> StartTransientUnitAsync(string name, string mode, (string, VariantValue)[] properties, (string, (string, VariantValue)[])[] aux)
            => _connection.CallMethodAsync(CreateStartTransientUnitMessage(name, mode, properties, aux), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        /// <summary>
        /// Each element of the result is a (string, uint, string) triple read by
        /// ReadMessage_arsusz.
        /// </summary>
        public Task<(string, uint, string)[]> GetUnitProcessesAsync(string name)
            => _connection.CallMethodAsync(CreateGetUnitProcessesMessage(name), (Message m, object? s) => ReaderExtensions.ReadMessage_arsusz(m, s), (object?)null);
        /// <summary>
        /// unitName, subcgroup and pids are forwarded in that order, and the pid array is not
        /// copied or checked here.
        /// </summary>
        public Task AttachProcessesToUnitAsync(string unitName, string subcgroup, uint[] pids)
            => _connection.CallMethodAsync(CreateAttachProcessesToUnitMessage(unitName, subcgroup, pids));
        public Task AbandonScopeAsync(string name)
            => _connection.CallMethodAsync(CreateAbandonScopeMessage(name));
        /// <summary>
        /// The job id is a uint, so negative ids cannot be expressed at this boundary.
        /// </summary>
        public Task<ObjectPath> GetJobAsync(uint id)
            => _connection.CallMethodAsync(CreateGetJobMessage(id), (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s), (object?)null);
        /// <summary>
        /// GetJobAfterAsync, GetJobBeforeAsync and ListJobsAsync all use ReadMessage_arusssooz, so
        /// they share one six-element tuple layout.
        /// </summary>
        public Task<(uint, string, string, string, ObjectPath, ObjectPath)[]> GetJobAfterAsync(uint id)
            => _connection.CallMethodAsync(CreateGetJobAfterMessage(id), (Message m, object? s) => ReaderExtensions.ReadMessage_arusssooz(m, s), (object?)null);
        public Task<(uint, string, string, string, ObjectPath, ObjectPath)[]> GetJobBeforeAsync(uint id)
            => _connection.CallMethodAsync(CreateGetJobBeforeMessage(id), (Message m, object? s) => ReaderExtensions.ReadMessage_arusssooz(m, s), (object?)null);
        public Task CancelJobAsync(uint id)
            => _connection.CallMethodAsync(CreateCancelJobMessage(id));
        /// <summary>
        /// Parameterless calls like this one build their request from no arguments at all and read
        /// no reply body.
        /// </summary>
        public Task ClearJobsAsync()
            => _connection.CallMethodAsync(CreateClearJobsMessage());
        public Task ResetFailedAsync()
            => _connection.CallMethodAsync(CreateResetFailedMessage());
        public Task SetShowStatusAsync(string mode)
            => _connection.CallMethodAsync(CreateSetShowStatusMessage(mode));
        /// <summary>
        /// All four list variants use ReadMessage_arssssssousoz, whose last element is a nested
        /// (uint, string, ObjectPath) tuple. They differ only in the filter arguments given to
        /// their builders.
        /// </summary>
        public Task<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[]> ListUnitsAsync()
            => _connection.CallMethodAsync(CreateListUnitsMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_arssssssousoz(m, s), (object?)null);
        public Task<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[]> ListUnitsFilteredAsync(string[] states)
            => _connection.CallMethodAsync(CreateListUnitsFilteredMessage(states), (Message m, object? s) => ReaderExtensions.ReadMessage_arssssssousoz(m, s), (object?)null);
        /// <summary>
        /// states comes before patterns, and both are string arrays, so swapping them would compile
        /// unnoticed.
        /// </summary>
        public Task<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[]> ListUnitsByPatternsAsync(string[] states, string[] patterns)
            => _connection.CallMethodAsync(CreateListUnitsByPatternsMessage(states, patterns), (Message m, object? s) => ReaderExtensions.ReadMessage_arssssssousoz(m, s), (object?)null);
        public Task<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[]> ListUnitsByNamesAsync(string[] names)
            => _connection.CallMethodAsync(CreateListUnitsByNamesMessage(names), (Message m, object? s) => ReaderExtensions.ReadMessage_arssssssousoz(m, s), (object?)null);
        public Task<(uint, string, string, string, ObjectPath, ObjectPath)[]> ListJobsAsync()
            => _connection.CallMethodAsync(CreateListJobsMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_arusssooz(m, s), (object?)null);
        /// <summary>
        /// SubscribeAsync and UnsubscribeAsync both discard any reply body and complete once the
        /// call returns.
        /// </summary>
        public Task SubscribeAsync()
            => _connection.CallMethodAsync(CreateSubscribeMessage());
        public Task UnsubscribeAsync()
            => _connection.CallMethodAsync(CreateUnsubscribeMessage());
        /// <summary>
        /// The whole reply is read as one string by ReadMessage_s.
        /// </summary>
        public Task<string> DumpAsync()
            => _connection.CallMethodAsync(CreateDumpMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_s(m, s), (object?)null);
        /// <summary>
        /// The reply is read into a SafeFileHandle by ReadMessage_h. The caller receives the handle
        /// and should dispose it to release the descriptor.
        /// </summary>
        public Task<Microsoft.Win32.SafeHandles.SafeFileHandle> DumpByFileDescriptorAsync()
            => _connection.CallMethodAsync(CreateDumpByFileDescriptorMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_h(m, s), (object?)null);
        /// <summary>
        /// Reload through KExec below take no arguments and use the overload without a reader.
        /// </summary>
        public Task ReloadAsync()
            => _connection.CallMethodAsync(CreateReloadMessage());
        public Task ReexecuteAsync()
            => _connection.CallMethodAsync(CreateReexecuteMessage());
        public Task ExitAsync()
            => _connection.CallMethodAsync(CreateExitMessage());
        public Task RebootAsync()
            => _connection.CallMethodAsync(CreateRebootMessage());
        public Task PowerOffAsync()
            => _connection.CallMethodAsync(CreatePowerOffMessage());
        public Task HaltAsync()
            => _connection.CallMethodAsync(CreateHaltMessage());
        public Task KExecAsync()
            => _connection.CallMethodAsync(CreateKExecMessage());
        /// <summary>
        /// newRoot and init are both strings and are forwarded in that order.
        /// </summary>
        public Task SwitchRootAsync(string newRoot, string init)
            => _connection.CallMethodAsync(CreateSwitchRootMessage(newRoot, init));
        /// <summary>
        /// SetEnvironmentAsync, UnsetEnvironmentAsync and UnsetAndSetEnvironmentAsync pass their
        /// string arrays through untouched. The combined call sends names before assignments.
        /// </summary>
        public Task SetEnvironmentAsync(string[] assignments)
            => _connection.CallMethodAsync(CreateSetEnvironmentMessage(assignments));
        public Task UnsetEnvironmentAsync(string[] names)
            => _connection.CallMethodAsync(CreateUnsetEnvironmentMessage(names));
        public Task UnsetAndSetEnvironmentAsync(string[] names, string[] assignments)
            => _connection.CallMethodAsync(CreateUnsetAndSetEnvironmentMessage(names, assignments));
        /// <summary>
        /// The result is an array of ObjectPath read by ReadMessage_ao.
        /// </summary>
        public Task<ObjectPath[]> EnqueueMarkedJobsAsync()
            => _connection.CallMethodAsync(CreateEnqueueMarkedJobsMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_ao(m, s), (object?)null);
        /// <summary>
        /// Both unit-file list calls read an array of (string, string) pairs with
        /// ReadMessage_arssz.
        /// </summary>
        public Task<(string, string)[]> ListUnitFilesAsync()
            => _connection.CallMethodAsync(CreateListUnitFilesMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_arssz(m, s), (object?)null);
        public Task<(string, string)[]> ListUnitFilesByPatternsAsync(string[] states, string[] patterns)
            => _connection.CallMethodAsync(CreateListUnitFilesByPatternsMessage(states, patterns), (Message m, object? s) => ReaderExtensions.ReadMessage_arssz(m, s), (object?)null);
        public Task<string> GetUnitFileStateAsync(string file)
            => _connection.CallMethodAsync(CreateGetUnitFileStateMessage(file), (Message m, object? s) => ReaderExtensions.ReadMessage_s(m, s), (object?)null);
        /// <summary>
        /// Enable, EnableWithFlags, Reenable, Preset and PresetWithMode all read a bool followed by
        /// an array of string triples via ReadMessage_barsssz.
        /// </summary>
        public Task<(bool, (string, string, string)[])> EnableUnitFilesAsync(string[] files, bool runtime, bool force)
            => _connection.CallMethodAsync(CreateEnableUnitFilesMessage(files, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_barsssz(m, s), (object?)null);
        /// <summary>
        /// Disable, DisableWithFlags, Link, Mask, Unmask, Revert and SetDefaultTarget all read only
        /// an array of string triples via ReadMessage_arsssz.
        /// </summary>
        public Task<(string, string, string)[]> DisableUnitFilesAsync(string[] files, bool runtime)
            => _connection.CallMethodAsync(CreateDisableUnitFilesMessage(files, runtime), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        /// <summary>
        /// Takes a single ulong flags value in place of the separate runtime and force booleans of
        /// EnableUnitFilesAsync. The value is passed through unchanged.
        /// </summary>
        public Task<(bool, (string, string, string)[])> EnableUnitFilesWithFlagsAsync(string[] files, ulong flags)
            => _connection.CallMethodAsync(CreateEnableUnitFilesWithFlagsMessage(files, flags), (Message m, object? s) => ReaderExtensions.ReadMessage_barsssz(m, s), (object?)null);
        public Task<(string, string, string)[]> DisableUnitFilesWithFlagsAsync(string[] files, ulong flags)
            => _connection.CallMethodAsync(CreateDisableUnitFilesWithFlagsMessage(files, flags), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        public Task<(bool, (string, string, string)[])> ReenableUnitFilesAsync(string[] files, bool runtime, bool force)
            => _connection.CallMethodAsync(CreateReenableUnitFilesMessage(files, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_barsssz(m, s), (object?)null);
        public Task<(string, string, string)[]> LinkUnitFilesAsync(string[] files, bool runtime, bool force)
            => _connection.CallMethodAsync(CreateLinkUnitFilesMessage(files, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        public Task<(bool, (string, string, string)[])> PresetUnitFilesAsync(string[] files, bool runtime, bool force)
            => _connection.CallMethodAsync(CreatePresetUnitFilesMessage(files, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_barsssz(m, s), (object?)null);
        /// <summary>
        /// mode sits between files and the two booleans, unlike PresetUnitFilesAsync, so the
        /// builder call must keep this position.
        /// </summary>
        public Task<(bool, (string, string, string)[])> PresetUnitFilesWithModeAsync(string[] files, string mode, bool runtime, bool force)
            => _connection.CallMethodAsync(CreatePresetUnitFilesWithModeMessage(files, mode, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_barsssz(m, s), (object?)null);
        public Task<(string, string, string)[]> MaskUnitFilesAsync(string[] files, bool runtime, bool force)
            => _connection.CallMethodAsync(CreateMaskUnitFilesMessage(files, runtime, force), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        public Task<(string, string, string)[]> UnmaskUnitFilesAsync(string[] files, bool runtime)
            => _connection.CallMethodAsync(CreateUnmaskUnitFilesMessage(files, runtime), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        public Task<(string, string, string)[]> RevertUnitFilesAsync(string[] files)
            => _connection.CallMethodAsync(CreateRevertUnitFilesMessage(files), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        /// <summary>
        /// Although it takes one name, the reply has the same triple-array form as the disable and
        /// mask calls.
        /// </summary>
        public Task<(string, string, string)[]> SetDefaultTargetAsync(string name, bool force)
            => _connection.CallMethodAsync(CreateSetDefaultTargetMessage(name, force), (Message m, object? s) => ReaderExtensions.ReadMessage_arsssz(m, s), (object?)null);
        /// <summary>
        /// The reply is read as one string by ReadMessage_s, the same reader used by DumpAsync and
        /// GetUnitFileStateAsync.
        /// </summary>
        public Task<string> GetDefaultTargetAsync()
            => _connection.CallMethodAsync(CreateGetDefaultTargetMessage(), (Message m, object? s) => ReaderExtensions.ReadMessage_s(m, s), (object?)null);
    }
}
