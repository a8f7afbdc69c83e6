/*
 * Builds D-Bus method-call messages for the systemd manager proxy, one private builder per remote
 * method, and returns each as a MessageBuffer without sending it. Every builder follows the same
 * sequence: it takes a writer from the shared _connection and writes a header addressed to the
 * _destination, _path and Interface members of the class. It then writes the body arguments in the
 * exact order given by the header's signature string, turns the writer into a message and disposes
 * of the writer. Nothing here changes the shared fields, so these builders depend only on their
 * arguments and on state the rest of the class sets up.
 */
using Tmds.DBus.Protocol;
namespace Tmds.DBus.SourceGenerator
{
    internal partial class OrgFreedesktopSystemd1ManagerProxy
    {
        /// <summary>
        /// Builds the MountImageUnit call with signature "sssbba(ss)": three strings, two booleans,
        /// then an array of string pairs. The write calls below must follow that order, because the
        /// receiver decodes the body using the signature alone.
        /// </summary>
        private MessageBuffer CreateMountImageUnitMessage(string name, string source, string destination, bool readOnly, bool mkdir, (string, string)[] options)
        {
            var _writer = _connection.GetMessageWriter();
            // This header is the only one here that passes flags explicitly, as MessageFlags.None.
            // The other builders leave the flags argument out and get whatever default
            // WriteMethodCallHeader declares.
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "MountImageUnit",
                signature: "sssbba(ss)",
                flags: MessageFlags.None);
            _writer.WriteNullableString(name);
            _writer.WriteNullableString(source);
            // The header above is addressed with the field _destination, while this line writes
            // the destination parameter as the third body string. The two are separate values that
            // happen to share a name.
            _writer.WriteNullableString(destination);
            // readOnly and mkdir are both booleans, so swapping these two lines would still match
            // the signature but would send each flag in the other's place.
            _writer.WriteBool(readOnly);
            _writer.WriteBool(mkdir);
            // Writes options as the a(ss) part of the signature. For example, the two tuples
            // ("a","b") and ("c","d") become an array of two structs with two strings each.
            _writer.WriteArray_arssz(options);
            // The message is taken from the writer before Dispose, because the writer is not used
            // once it has been disposed. Every builder in this class keeps the same
            // create-then-dispose order.
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds RefUnit. The signature "s" means the body is a single string, so name is the only
        /// value written after the header.
        /// </summary>
        private MessageBuffer CreateRefUnitMessage(string name)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "RefUnit",
                signature: "s");
            _writer.WriteNullableString(name);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds UnrefUnit, which has the same one-string shape as RefUnit; only the member name
        /// in the header differs.
        /// </summary>
        private MessageBuffer CreateUnrefUnitMessage(string name)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "UnrefUnit",
                signature: "s");
            _writer.WriteNullableString(name);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds StartTransientUnit with signature "ssa(sv)a(sa(sv))": name, mode, a property
        /// array, then an auxiliary array whose entries each carry their own property array.
        /// </summary>
        private MessageBuffer CreateStartTransientUnitMessage(string name, string mode, (string, VariantValue)[] properties, (string, (string, VariantValue)[])[] aux)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "StartTransientUnit",
                signature: "ssa(sv)a(sa(sv))");
            _writer.WriteNullableString(name);
            _writer.WriteNullableString(mode);
            // Each properties tuple becomes one (string, variant) struct. Two tuples give an array
            // of two such structs, and each VariantValue carries its own type inside the variant.
            _writer.WriteArray_arsvz(properties);
            // aux is nested one level deeper. An entry ("x", [("p", v)]) is written as a struct
            // holding the string "x" and an array with one (string, variant) struct, which matches
            // a(sa(sv)).
            _writer.WriteArray_arsarsvzz(aux);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetUnitProcesses, a single-string call carrying the unit name.
        /// </summary>
        private MessageBuffer CreateGetUnitProcessesMessage(string name)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetUnitProcesses",
                signature: "s");
            _writer.WriteNullableString(name);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds AttachProcessesToUnit with signature "ssau": two strings, then pids as an array
        /// of 32-bit unsigned integers.
        /// </summary>
        private MessageBuffer CreateAttachProcessesToUnitMessage(string unitName, string subcgroup, uint[] pids)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "AttachProcessesToUnit",
                signature: "ssau");
            _writer.WriteNullableString(unitName);
            _writer.WriteNullableString(subcgroup);
            // The uint[] maps to au. For example, pids {100, 200} is written as an array of two u
            // values, and the element type matches the header only because the C# array holds
            // uint.
            _writer.WriteArray_au(pids);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds AbandonScope, a call with one string argument.
        /// </summary>
        private MessageBuffer CreateAbandonScopeMessage(string name)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "AbandonScope",
                signature: "s");
            _writer.WriteNullableString(name);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetJob. Its signature "u" means a single unsigned 32-bit argument.
        /// </summary>
        private MessageBuffer CreateGetJobMessage(uint id)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetJob",
                signature: "u");
            // id is written with WriteUInt32 so that its width matches the u in the header. A
            // 64-bit write here would no longer agree with the signature.
            _writer.WriteUInt32(id);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetJobAfter, which has the same single-u layout as GetJob and differs only in the
        /// member name.
        /// </summary>
        private MessageBuffer CreateGetJobAfterMessage(uint id)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetJobAfter",
                signature: "u");
            _writer.WriteUInt32(id);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetJobBefore, which uses the same single-u layout as GetJob and GetJobAfter.
        /// </summary>
        private MessageBuffer CreateGetJobBeforeMessage(uint id)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetJobBefore",
                signature: "u");
            _writer.WriteUInt32(id);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds CancelJob, which again carries one uint id as its only argument.
        /// </summary>
        private MessageBuffer CreateCancelJobMessage(uint id)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "CancelJob",
                signature: "u");
            _writer.WriteUInt32(id);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ClearJobs. It takes no arguments, so the header is written without a signature
        /// and nothing follows it before the message is created.
        /// </summary>
        private MessageBuffer CreateClearJobsMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ClearJobs");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ResetFailed, which follows the same no-argument pattern of a header only with no
        /// signature and no body.
        /// </summary>
        private MessageBuffer CreateResetFailedMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ResetFailed");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds SetShowStatus. Its one string argument, mode, is written as the whole body.
        /// </summary>
        private MessageBuffer CreateSetShowStatusMessage(string mode)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "SetShowStatus",
                signature: "s");
            _writer.WriteNullableString(mode);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnits, which has no arguments and so only a header.
        /// </summary>
        private MessageBuffer CreateListUnitsMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnits");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnitsFiltered with signature "as". For example, states {"a","b"} becomes an
        /// array of two strings.
        /// </summary>
        private MessageBuffer CreateListUnitsFilteredMessage(string[] states)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnitsFiltered",
                signature: "as");
            _writer.WriteArray_as(states);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnitsByPatterns with signature "asas": states first, then patterns.
        /// </summary>
        private MessageBuffer CreateListUnitsByPatternsMessage(string[] states, string[] patterns)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnitsByPatterns",
                signature: "asas");
            _writer.WriteArray_as(states);
            // Both arrays have the same type, so writing patterns before states would still match
            // the signature, and the receiver would read each array in the other's role.
            _writer.WriteArray_as(patterns);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnitsByNames, whose body is a single string array.
        /// </summary>
        private MessageBuffer CreateListUnitsByNamesMessage(string[] names)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnitsByNames",
                signature: "as");
            _writer.WriteArray_as(names);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListJobs, which has no arguments and no signature.
        /// </summary>
        private MessageBuffer CreateListJobsMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListJobs");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Subscribe, which has no arguments and consists of the header only.
        /// </summary>
        private MessageBuffer CreateSubscribeMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Subscribe");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Unsubscribe, which has no arguments and consists of the header only.
        /// </summary>
        private MessageBuffer CreateUnsubscribeMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Unsubscribe");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Dump, which has no arguments, no signature and no body.
        /// </summary>
        private MessageBuffer CreateDumpMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Dump");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds DumpByFileDescriptor. The request carries no arguments, so only the header is
        /// written.
        /// </summary>
        private MessageBuffer CreateDumpByFileDescriptorMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "DumpByFileDescriptor");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Reload, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateReloadMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Reload");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Reexecute, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateReexecuteMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Reexecute");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Exit, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateExitMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Exit");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Reboot, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateRebootMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Reboot");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds PowerOff, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreatePowerOffMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "PowerOff");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds Halt, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateHaltMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Halt");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds KExec, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateKExecMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "KExec");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds SwitchRoot with signature "ss": newRoot first, then init.
        /// </summary>
        private MessageBuffer CreateSwitchRootMessage(string newRoot, string init)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "SwitchRoot",
                signature: "ss");
            _writer.WriteNullableString(newRoot);
            // init must come second. Both values are strings, so reversing these two lines would
            // go undetected by the signature.
            _writer.WriteNullableString(init);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds SetEnvironment with signature "as", sending the assignments array as the whole
        /// body.
        /// </summary>
        private MessageBuffer CreateSetEnvironmentMessage(string[] assignments)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "SetEnvironment",
                signature: "as");
            _writer.WriteArray_as(assignments);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds UnsetEnvironment, whose single "as" argument is the names array.
        /// </summary>
        private MessageBuffer CreateUnsetEnvironmentMessage(string[] names)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "UnsetEnvironment",
                signature: "as");
            _writer.WriteArray_as(names);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds UnsetAndSetEnvironment with signature "asas": names first, then assignments.
        /// </summary>
        private MessageBuffer CreateUnsetAndSetEnvironmentMessage(string[] names, string[] assignments)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "UnsetAndSetEnvironment",
                signature: "asas");
            _writer.WriteArray_as(names);
            // assignments is the second string array. Because its type matches the first, only the
            // write order tells the two arrays apart.
            _writer.WriteArray_as(assignments);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds EnqueueMarkedJobs, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateEnqueueMarkedJobsMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "EnqueueMarkedJobs");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnitFiles, which has no arguments and no body.
        /// </summary>
        private MessageBuffer CreateListUnitFilesMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnitFiles");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ListUnitFilesByPatterns with signature "asas", in the same states-then-patterns
        /// order as ListUnitsByPatterns.
        /// </summary>
        private MessageBuffer CreateListUnitFilesByPatternsMessage(string[] states, string[] patterns)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ListUnitFilesByPatterns",
                signature: "asas");
            _writer.WriteArray_as(states);
            _writer.WriteArray_as(patterns);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetUnitFileState, whose only argument is the file string.
        /// </summary>
        private MessageBuffer CreateGetUnitFileStateMessage(string file)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetUnitFileState",
                signature: "s");
            _writer.WriteNullableString(file);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds EnableUnitFiles with signature "asbb": the files array, then runtime, then force.
        /// </summary>
        private MessageBuffer CreateEnableUnitFilesMessage(string[] files, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "EnableUnitFiles",
                signature: "asbb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            // force is the second boolean. Swapping it with runtime would still satisfy "asbb" but
            // would exchange their meanings.
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds DisableUnitFiles with signature "asb": the files array and runtime, with no force
        /// flag.
        /// </summary>
        private MessageBuffer CreateDisableUnitFilesMessage(string[] files, bool runtime)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "DisableUnitFiles",
                signature: "asb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds EnableUnitFilesWithFlags with signature "ast". Here t is an unsigned 64-bit
        /// value, so it is written from the ulong flags.
        /// </summary>
        private MessageBuffer CreateEnableUnitFilesWithFlagsMessage(string[] files, ulong flags)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "EnableUnitFilesWithFlags",
                signature: "ast");
            _writer.WriteArray_as(files);
            // flags is passed through as a raw 64-bit value, and no bit of it is examined or
            // changed here.
            _writer.WriteUInt64(flags);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds DisableUnitFilesWithFlags, which uses the same "ast" layout as
        /// EnableUnitFilesWithFlags.
        /// </summary>
        private MessageBuffer CreateDisableUnitFilesWithFlagsMessage(string[] files, ulong flags)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "DisableUnitFilesWithFlags",
                signature: "ast");
            _writer.WriteArray_as(files);
            _writer.WriteUInt64(flags);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds ReenableUnitFiles with the "asbb" layout: files, runtime, force.
        /// </summary>
        private MessageBuffer CreateReenableUnitFilesMessage(string[] files, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ReenableUnitFiles",
                signature: "asbb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds LinkUnitFiles, which also uses "asbb" with files, runtime and force in that
        /// order.
        /// </summary>
        private MessageBuffer CreateLinkUnitFilesMessage(string[] files, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "LinkUnitFiles",
                signature: "asbb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds PresetUnitFiles with the same "asbb" argument layout.
        /// </summary>
        private MessageBuffer CreatePresetUnitFilesMessage(string[] files, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "PresetUnitFiles",
                signature: "asbb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds PresetUnitFilesWithMode with signature "assbb". It adds a mode string between the
        /// files array and the two booleans.
        /// </summary>
        private MessageBuffer CreatePresetUnitFilesWithModeMessage(string[] files, string mode, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "PresetUnitFilesWithMode",
                signature: "assbb");
            _writer.WriteArray_as(files);
            // mode is written second, after files and before the booleans, to match the s in
            // position two of "assbb".
            _writer.WriteNullableString(mode);
            _writer.WriteBool(runtime);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds MaskUnitFiles with the "asbb" layout: files, runtime, force.
        /// </summary>
        private MessageBuffer CreateMaskUnitFilesMessage(string[] files, bool runtime, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "MaskUnitFiles",
                signature: "asbb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds UnmaskUnitFiles with signature "asb", which takes runtime but no force flag.
        /// </summary>
        private MessageBuffer CreateUnmaskUnitFilesMessage(string[] files, bool runtime)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "UnmaskUnitFiles",
                signature: "asb");
            _writer.WriteArray_as(files);
            _writer.WriteBool(runtime);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds RevertUnitFiles, whose body is the single files array.
        /// </summary>
        private MessageBuffer CreateRevertUnitFilesMessage(string[] files)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "RevertUnitFiles",
                signature: "as");
            _writer.WriteArray_as(files);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds SetDefaultTarget with signature "sb": the target name string followed by the
        /// force boolean.
        /// </summary>
        private MessageBuffer CreateSetDefaultTargetMessage(string name, bool force)
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "SetDefaultTarget",
                signature: "sb");
            _writer.WriteNullableString(name);
            _writer.WriteBool(force);
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
        /// <summary>
        /// Builds GetDefaultTarget, which takes no arguments, so the message consists of the header
        /// alone.
        /// </summary>
        private MessageBuffer CreateGetDefaultTargetMessage()
        {
            var _writer = _connection.GetMessageWriter();
            _writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "GetDefaultTarget");
            var message = _writer.CreateMessage();
            _writer.Dispose();
            return message;
        }
    }
}
