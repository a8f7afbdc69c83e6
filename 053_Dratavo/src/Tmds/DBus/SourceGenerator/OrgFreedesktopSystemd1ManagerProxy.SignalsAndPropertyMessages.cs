/*
 * Gives the systemd1 manager proxy class typed method calls, signal subscriptions and
 * property-read message builders, all aimed at the shared _connection, _destination and _path.
 * Each method call builds its request in a local CreateMessage function, writing arguments in the
 * exact order of the declared D-Bus signature. It then hands the buffer and a ReaderExtensions
 * reader to CallMethodAsync, and that reader turns the reply into the typed result. Each Watch
 * method builds a MatchRule narrowed to one signal member from this sender and path, then
 * registers it through SignalHelper.WatchSignalAsync with a matching reader. The
 * CreateGet...Message methods build org.freedesktop.DBus.Properties.Get requests that name this
 * proxy's Interface and one property.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;


namespace Tmds.DBus.SourceGenerator
{
    partial class OrgFreedesktopSystemd1ManagerProxy
    {
        /// <summary>
        /// Sends a mode string and two flags, and gets back an array of three-string tuples decoded
        /// by ReadMessage_arsssz. The method is not async, so CreateMessage runs before
        /// CallMethodAsync and any failure while writing throws straight to the caller rather than
        /// through the returned task.
        /// </summary>
        public Task<(string, string, string)[]> PresetAllUnitFilesAsync(string mode, bool runtime, bool force)
        {
            // A local function keeps the writer's lifetime inside message construction; only the
            // finished MessageBuffer leaves it.
            MessageBuffer CreateMessage()
            {
                // The using declaration disposes the writer when CreateMessage returns, which is
                // after writer.CreateMessage() has produced the buffer that is handed back.
                using var writer = _connection.GetMessageWriter();
                // The header routes the call to the proxy's destination, object path and
                // interface, and "sbb" declares the body as string, boolean, boolean. The three
                // writes below must keep that order and those types, or the receiver will not
                // parse the body as declared.
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "PresetAllUnitFiles",
                    signature: "sbb");
                // mode is written first because it is the leading "s" in the signature; runtime
                // and force then fill the two "b" slots in that order.
                writer.WriteString(mode);
                writer.WriteBool(runtime);
                writer.WriteBool(force);
                return writer.CreateMessage();
            }

            // CallMethodAsync sends the buffer and completes with whatever ReadMessage_arsssz
            // decodes from the reply body, so the reader choice fixes the Task's result type.
            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_arsssz);
        }
        /// <summary>
        /// Same request-reply pattern as PresetAllUnitFilesAsync, but the body starts with a string
        /// array, so the signature is "assbb". The reply uses the same three-string tuple reader.
        /// </summary>
        public Task<(string, string, string)[]> AddDependencyUnitFilesAsync(string[] files, string target, string type, bool runtime, bool force)
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "AddDependencyUnitFiles",
                    signature: "assbb");
                // files goes out as a single "as" argument. D-Bus arrays are length-prefixed, so
                // an empty array is still one argument with no elements, and the signature stays
                // the same.
                writer.WriteArray(files);
                // target and type are two separate "s" slots; swapping these writes would still
                // match the signature but send the values in the wrong roles.
                writer.WriteString(target);
                writer.WriteString(type);
                writer.WriteBool(runtime);
                writer.WriteBool(force);
                return writer.CreateMessage();
            }

            // The reply reader matches PresetAllUnitFilesAsync's, so both methods return (string,
            // string, string)[].
            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_arsssz);
        }
        /// <summary>
        /// Sends one name and one flag ("sb") and reads the reply as a string array through
        /// ReadMessage_as.
        /// </summary>
        public Task<string[]> GetUnitFileLinksAsync(string name, bool runtime)
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "GetUnitFileLinks",
                    signature: "sb");
                writer.WriteString(name);
                writer.WriteBool(runtime);
                return writer.CreateMessage();
            }

            // ReadMessage_as maps the reply body to string[], which becomes the Task's result.
            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_as);
        }
        /// <summary>
        /// The "y" signature is a single D-Bus byte, so the C# byte parameter already limits the
        /// value to 0–255 and no range check is needed here.
        /// </summary>
        public Task SetExitCodeAsync(byte number)
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "SetExitCode",
                    signature: "y");
                writer.WriteByte(number);
                return writer.CreateMessage();
            }

            // This CallMethodAsync overload takes no reader, so the returned Task carries no
            // result value.
            return _connection.CallMethodAsync(CreateMessage());
        }
        /// <summary>
        /// Takes a name as one "s" argument and reads a uint32 reply through ReadMessage_u.
        /// </summary>
        public Task<uint> LookupDynamicUserByNameAsync(string name)
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "LookupDynamicUserByName",
                    signature: "s");
                writer.WriteString(name);
                return writer.CreateMessage();
            }

            // ReadMessage_u produces the uint that becomes the Task<uint> result.
            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_u);
        }
        /// <summary>
        /// The reverse direction of LookupDynamicUserByNameAsync: a uint32 goes in and a string
        /// comes back through ReadMessage_s.
        /// </summary>
        public Task<string> LookupDynamicUserByUIDAsync(uint uid)
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "LookupDynamicUserByUID",
                    signature: "u");
                // WriteUInt32 matches the "u" code in the header, which is a 32-bit unsigned value
                // just like the uid parameter.
                writer.WriteUInt32(uid);
                return writer.CreateMessage();
            }

            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_s);
        }
        /// <summary>
        /// Takes no arguments and returns an array of (uint, string) pairs decoded by
        /// ReadMessage_arusz.
        /// </summary>
        public Task<(uint, string)[]> GetDynamicUsersAsync()
        {
            MessageBuffer CreateMessage()
            {
                using var writer = _connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: _destination,
                    path: _path,
                    @interface: Interface,
                    member: "GetDynamicUsers",
                    signature: "");
                // No body values are written, matching the empty signature, so the message is the
                // header alone.
                return writer.CreateMessage();
            }

            // The reply reader alone defines the (uint, string)[] result shape; the request
            // carries nothing to check it against.
            return _connection.CallMethodAsync(CreateMessage(), ReaderExtensions.ReadMessage_arusz);
        }

        /// <summary>
        /// Subscribes to the UnitNew signal. Each payload is decoded into an (Id, Unit) tuple and
        /// passed to handler along with an Exception argument. emitOnCapturedContext and flags are
        /// forwarded unchanged to SignalHelper.
        /// </summary>
        public ValueTask<IDisposable> WatchUnitNewAsync(Action<Exception, (string Id, ObjectPath Unit)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            // Every field set here narrows the match. Only signals of this member, on this
            // interface and path, sent by _destination, reach the handler, so same-named signals
            // from other senders or objects are filtered out.
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "UnitNew",
                Interface = Interface
            };
            // ReadMessage_so decodes a string and an object path, which fill the tuple's Id and
            // Unit fields in that order.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_so, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Mirrors WatchUnitNewAsync and carries the same (string, ObjectPath) payload. Only the
        /// Member in the rule differs, so the two subscriptions never receive each other's signals.
        /// </summary>
        public ValueTask<IDisposable> WatchUnitRemovedAsync(Action<Exception, (string Id, ObjectPath Unit)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "UnitRemoved",
                Interface = Interface
            };
            // The same ReadMessage_so reader works here because UnitRemoved has the same argument
            // layout as UnitNew.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_so, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Watches JobNew. The payload is a uint Id, an ObjectPath Job and a string Unit, read in
        /// that order.
        /// </summary>
        public ValueTask<IDisposable> WatchJobNewAsync(Action<Exception, (uint Id, ObjectPath Job, string Unit)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "JobNew",
                Interface = Interface
            };
            // ReadMessage_uos must match the signal body's layout exactly; the tuple element order
            // follows the reader's read order.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_uos, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Like WatchJobNewAsync, but the payload has a fourth string, Result, so it needs its own
        /// reader and tuple type.
        /// </summary>
        public ValueTask<IDisposable> WatchJobRemovedAsync(Action<Exception, (uint Id, ObjectPath Job, string Unit, string Result)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "JobRemoved",
                Interface = Interface
            };
            // ReadMessage_uoss reads the extra trailing string that distinguishes JobRemoved from
            // JobNew.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_uoss, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Watches StartupFinished, whose payload is six ulong values mapped positionally to
        /// Firmware, Loader, Kernel, Initrd, Userspace and Total.
        /// </summary>
        public ValueTask<IDisposable> WatchStartupFinishedAsync(Action<Exception, (ulong Firmware, ulong Loader, ulong Kernel, ulong Initrd, ulong Userspace, ulong Total)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "StartupFinished",
                Interface = Interface
            };
            // ReadMessage_tttttt reads the six values in order; the tuple names are only C#
            // labels, so a reordering on the wire would silently mislabel the values.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_tttttt, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// UnitFilesChanged carries no payload, so the handler takes only the Exception argument
        /// and there is no tuple to fill.
        /// </summary>
        public ValueTask<IDisposable> WatchUnitFilesChangedAsync(Action<Exception> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "UnitFilesChanged",
                Interface = Interface
            };
            // This WatchSignalAsync overload takes no reader because there is no body to decode.
            return SignalHelper.WatchSignalAsync(_connection, rule, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Watches Reloading, whose single boolean payload is passed to handler as the second
        /// argument.
        /// </summary>
        public ValueTask<IDisposable> WatchReloadingAsync(Action<Exception, bool> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        {
            var rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = _destination,
                Path = _path,
                Member = "Reloading",
                Interface = Interface
            };
            // ReadMessage_b decodes the one boolean in the signal body.
            return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_b, handler, emitOnCapturedContext, flags);
        }
        /// <summary>
        /// Builds a Properties.Get request for the Version property. The header interface is the
        /// standard Properties interface, while this proxy's own Interface is sent in the body as
        /// the first argument. A Get reply holds the value as one variant, which the reader has to
        /// unwrap to the property's type.
        /// </summary>
        private MessageBuffer CreateGetVersionMessage()
        {
            // The writer is not in a using block here; it is released by the explicit Dispose call
            // after the buffer has been created.
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            // Get's "ss" body is interface name then property name, in that order; reversing the
            // two writes would ask for the wrong interface and member.
            writer.WriteString(Interface);
            // D-Bus member names are case-sensitive, so this string must match the remote property
            // name exactly.
            writer.WriteString("Version");
            // The buffer is taken from the writer before Dispose, so the returned message is
            // already complete when the writer is released.
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Same Get construction as CreateGetVersionMessage; only the requested property name
        /// changes.
        /// </summary>
        private MessageBuffer CreateGetFeaturesMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Features");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Requests the Virtualization property through the same Properties.Get layout.
        /// </summary>
        private MessageBuffer CreateGetVirtualizationMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Virtualization");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Requests the Architecture property; the destination and path fields route the request
        /// just as they do for the method calls above.
        /// </summary>
        private MessageBuffer CreateGetArchitectureMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Architecture");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Requests the Tainted property with the same two-string Get body.
        /// </summary>
        private MessageBuffer CreateGetTaintedMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Tainted");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// FirmwareTimestamp and the method after it form a pair, with the second name ending in
        /// Monotonic. Each pair issues two independent Get requests that differ only in the
        /// property string.
        /// </summary>
        private MessageBuffer CreateGetFirmwareTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FirmwareTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Fetches FirmwareTimestampMonotonic; nothing links this request to its non-Monotonic
        /// partner, so the two can be sent and answered separately.
        /// </summary>
        private MessageBuffer CreateGetFirmwareTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FirmwareTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Starts the LoaderTimestamp pair; the body layout is identical, only the property string
        /// differs.
        /// </summary>
        private MessageBuffer CreateGetLoaderTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("LoaderTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the Loader pair.
        /// </summary>
        private MessageBuffer CreateGetLoaderTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("LoaderTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// KernelTimestamp request, built in the same interface-then-name order.
        /// </summary>
        private MessageBuffer CreateGetKernelTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("KernelTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the Kernel pair.
        /// </summary>
        private MessageBuffer CreateGetKernelTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("KernelTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// InitRDTimestamp request. The casing "InitRD" is part of the property name and must stay
        /// as written.
        /// </summary>
        private MessageBuffer CreateGetInitRDTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the InitRD pair.
        /// </summary>
        private MessageBuffer CreateGetInitRDTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// UserspaceTimestamp request, with the usual Get header and two-string body.
        /// </summary>
        private MessageBuffer CreateGetUserspaceTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UserspaceTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the Userspace pair.
        /// </summary>
        private MessageBuffer CreateGetUserspaceTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UserspaceTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// FinishTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FinishTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the Finish pair.
        /// </summary>
        private MessageBuffer CreateGetFinishTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FinishTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// SecurityStartTimestamp request; it begins the Security start and finish pairs.
        /// </summary>
        private MessageBuffer CreateGetSecurityStartTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SecurityStartTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the SecurityStart pair.
        /// </summary>
        private MessageBuffer CreateGetSecurityStartTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SecurityStartTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// SecurityFinishTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetSecurityFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SecurityFinishTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the SecurityFinish pair.
        /// </summary>
        private MessageBuffer CreateGetSecurityFinishTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SecurityFinishTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// GeneratorsStartTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetGeneratorsStartTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("GeneratorsStartTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the GeneratorsStart pair.
        /// </summary>
        private MessageBuffer CreateGetGeneratorsStartTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("GeneratorsStartTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// GeneratorsFinishTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetGeneratorsFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("GeneratorsFinishTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the GeneratorsFinish pair.
        /// </summary>
        private MessageBuffer CreateGetGeneratorsFinishTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("GeneratorsFinishTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// UnitsLoadStartTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetUnitsLoadStartTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitsLoadStartTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the UnitsLoadStart pair.
        /// </summary>
        private MessageBuffer CreateGetUnitsLoadStartTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitsLoadStartTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// UnitsLoadFinishTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetUnitsLoadFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitsLoadFinishTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the UnitsLoadFinish pair.
        /// </summary>
        private MessageBuffer CreateGetUnitsLoadFinishTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitsLoadFinishTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// InitRDSecurityStartTimestamp request. The InitRD-prefixed names are distinct properties
        /// from the Security ones above, not aliases for them.
        /// </summary>
        private MessageBuffer CreateGetInitRDSecurityStartTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDSecurityStartTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the InitRDSecurityStart pair.
        /// </summary>
        private MessageBuffer CreateGetInitRDSecurityStartTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDSecurityStartTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// InitRDSecurityFinishTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetInitRDSecurityFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDSecurityFinishTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the InitRDSecurityFinish pair.
        /// </summary>
        private MessageBuffer CreateGetInitRDSecurityFinishTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDSecurityFinishTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// InitRDGeneratorsStartTimestamp request.
        /// </summary>
        private MessageBuffer CreateGetInitRDGeneratorsStartTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDGeneratorsStartTimestamp");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// Monotonic half of the InitRDGeneratorsStart pair.
        /// </summary>
        private MessageBuffer CreateGetInitRDGeneratorsStartTimestampMonotonicMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDGeneratorsStartTimestampMonotonic");
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
        /// <summary>
        /// InitRDGeneratorsFinishTimestamp request, built like every other Get builder here:
        /// header, interface name, property name, buffer, then Dispose.
        /// </summary>
        private MessageBuffer CreateGetInitRDGeneratorsFinishTimestampMessage()
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InitRDGeneratorsFinishTimestamp");
            // As in each builder, the message is created before the writer is disposed, so the
            // returned MessageBuffer no longer depends on the writer.
            var message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }
    }
}
