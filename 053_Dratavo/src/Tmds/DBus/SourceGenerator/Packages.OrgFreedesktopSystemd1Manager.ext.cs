/*
 * Builds outgoing D-Bus method-call messages that read or write single properties through the
 * standard org.freedesktop.DBus.Properties interface, with one private factory per property and
 * direction. Each factory takes a writer from _connection, writes a call header addressed to
 * _destination and _path, appends the value of Interface and a fixed property name as the body,
 * and for Set also appends the new value as a variant. It then turns the writer's content into a
 * MessageBuffer and disposes the writer. No method here sends anything or parses a reply; each
 * only returns the encoded request, and they share no state beyond reading _connection,
 * _destination, _path and Interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal partial class OrgFreedesktopSystemd1ManagerProxy
{
    /// <summary>
    /// Encodes a Properties.Get request for InitRDGeneratorsFinishTimestampMonotonic. The steps
    /// below are the template every other factory in this class follows, with Set adding one
    /// variant, so a change to the pattern here has to be repeated in each sibling.
    /// </summary>
    private MessageBuffer CreateGetInitRDGeneratorsFinishTimestampMonotonicMessage()
    {
        // Each call asks _connection for a writer instead of keeping one in a field, so the writer
        // lives only inside this method and ends at the Dispose call below.
        MessageWriter writer = _connection.GetMessageWriter();
        // The call targets the generic Properties interface, not the proxy's own interface; that
        // name travels in the body instead. Signature "ss" declares that exactly two strings
        // follow, and MessageFlags.None leaves the no-reply flag unset, so the peer is expected to
        // answer with the property value.
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        // First body argument is the interface that owns the property, read from Interface.
        // Properties.Get takes the interface name before the property name, so swapping these two
        // writes would ask for a different, almost certainly unknown, property.
        writer.WriteString(Interface);
        // Second argument is the property name, which D-Bus matches case-sensitively. A
        // misspelling here still compiles and only appears as an error reply at run time.
        writer.WriteString("InitRDGeneratorsFinishTimestampMonotonic");
        // CreateMessage packages the header and both strings into a MessageBuffer. It has to run
        // before Dispose, because the writer's content is what becomes the message.
        var message = writer.CreateMessage();
        // The writer is released once its content has been turned into the message; the returned
        // MessageBuffer is all that leaves the method.
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Same Get layout as the factory above, asking for InitRDUnitsLoadStartTimestamp; only the
    /// second body string differs.
    /// </summary>
    private MessageBuffer CreateGetInitRDUnitsLoadStartTimestampMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("InitRDUnitsLoadStartTimestamp");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Requests InitRDUnitsLoadStartTimestampMonotonic, a separate property from
    /// InitRDUnitsLoadStartTimestamp, so reading both values takes two separate Get messages built
    /// by two factories.
    /// </summary>
    private MessageBuffer CreateGetInitRDUnitsLoadStartTimestampMonotonicMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("InitRDUnitsLoadStartTimestampMonotonic");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for InitRDUnitsLoadFinishTimestamp. Destination and path come from the proxy's fields,
    /// so this message addresses the same object as every sibling factory.
    /// </summary>
    private MessageBuffer CreateGetInitRDUnitsLoadFinishTimestampMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("InitRDUnitsLoadFinishTimestamp");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for InitRDUnitsLoadFinishTimestampMonotonic. The property literal has to stay
    /// byte-for-byte identical to the name the peer publishes, including case.
    /// </summary>
    private MessageBuffer CreateGetInitRDUnitsLoadFinishTimestampMonotonicMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("InitRDUnitsLoadFinishTimestampMonotonic");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for LogLevel, the read half of the pair with CreateSetLogLevelMessage below. Both must
    /// use the same property string, or a value written by one could not be read back by the other.
    /// </summary>
    private MessageBuffer CreateGetLogLevelMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("LogLevel");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for LogLevel: the member becomes Set and the signature "ssv", adding a variant after the
    /// interface and property names. The string is passed through without any check here; whether
    /// the value is accepted is decided by the peer and shows up in its reply.
    /// </summary>
    private MessageBuffer CreateSetLogLevelMessage(string value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("LogLevel");
        // The variant carries its own inner type signature, s for a string here, so the peer
        // learns the value's type from the variant itself and not from the outer "ssv".
        writer.WriteVariant_s(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for LogTarget, read side of the setter that follows.
    /// </summary>
    private MessageBuffer CreateGetLogTargetMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("LogTarget");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for LogTarget, built exactly like the LogLevel setter. The value is written as a string
    /// variant after the two name strings, and MessageFlags.None still asks for a reply, which is
    /// how a rejected value becomes visible to whoever sends this message.
    /// </summary>
    private MessageBuffer CreateSetLogTargetMessage(string value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("LogTarget");
        writer.WriteVariant_s(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for NNames. Properties.Get always answers with a variant, so the request itself does not
    /// depend on the property's type and carries only the two names.
    /// </summary>
    private MessageBuffer CreateGetNNamesMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("NNames");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for NFailedUnits, encoded with the same two-string body as the other Get factories.
    /// </summary>
    private MessageBuffer CreateGetNFailedUnitsMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("NFailedUnits");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for NJobs. Get factories take no parameters, so for a given Interface value the body
    /// they write is always the same two strings.
    /// </summary>
    private MessageBuffer CreateGetNJobsMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("NJobs");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for NInstalledJobs; identical in shape to the NJobs request, differing only in the
    /// property literal.
    /// </summary>
    private MessageBuffer CreateGetNInstalledJobsMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("NInstalledJobs");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for NFailedJobs. The "ss" signature only says two strings follow; the order
    /// interface-then-property is fixed by the Properties interface, not by the signature.
    /// </summary>
    private MessageBuffer CreateGetNFailedJobsMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("NFailedJobs");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for Progress. The header signature stays "ss" whatever type the property has, because
    /// the value only comes back in the reply.
    /// </summary>
    private MessageBuffer CreateGetProgressMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("Progress");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for Environment. Even for a property holding several entries the request is the same two
    /// strings; turning the result into usable data happens outside these factories.
    /// </summary>
    private MessageBuffer CreateGetEnvironmentMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("Environment");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for ConfirmSpawn, with no arguments beyond the interface and property names.
    /// </summary>
    private MessageBuffer CreateGetConfirmSpawnMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ConfirmSpawn");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for ShowStatus; as with every Get here, nothing in the body changes between calls.
    /// </summary>
    private MessageBuffer CreateGetShowStatusMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ShowStatus");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for UnitPath, built with the same header fields and flags as its siblings.
    /// </summary>
    private MessageBuffer CreateGetUnitPathMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("UnitPath");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultStandardOutput. The next factory does the same for DefaultStandardError, and
    /// the two differ in the property literal alone.
    /// </summary>
    private MessageBuffer CreateGetDefaultStandardOutputMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultStandardOutput");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultStandardError; reading it and DefaultStandardOutput means building and
    /// sending two messages.
    /// </summary>
    private MessageBuffer CreateGetDefaultStandardErrorMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultStandardError");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for RuntimeWatchdogUSec, the read side of the setter right below.
    /// </summary>
    private MessageBuffer CreateGetRuntimeWatchdogUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("RuntimeWatchdogUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for RuntimeWatchdogUSec taking a ulong, which is written with no scaling or range check:
    /// passing 30000000 puts exactly 30000000 into the variant, and ulong.MaxValue is sent
    /// unchanged as well.
    /// </summary>
    private MessageBuffer CreateSetRuntimeWatchdogUSecMessage(ulong value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("RuntimeWatchdogUSec");
        // The _t suffix is the D-Bus type code for an unsigned 64-bit integer, matching the ulong
        // parameter; it becomes the variant's inner signature.
        writer.WriteVariant_t(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for RebootWatchdogUSec, read side of the setter that follows.
    /// </summary>
    private MessageBuffer CreateGetRebootWatchdogUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("RebootWatchdogUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for RebootWatchdogUSec, encoded like the RuntimeWatchdogUSec setter above. Only the
    /// property literal differs, so copying one into the other without changing that literal would
    /// target the wrong property.
    /// </summary>
    private MessageBuffer CreateSetRebootWatchdogUSecMessage(ulong value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("RebootWatchdogUSec");
        writer.WriteVariant_t(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for KExecWatchdogUSec, third of the Get/Set pairs with a ulong value.
    /// </summary>
    private MessageBuffer CreateGetKExecWatchdogUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("KExecWatchdogUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for KExecWatchdogUSec, again one unsigned 64-bit variant after the two names, passed
    /// through exactly as given.
    /// </summary>
    private MessageBuffer CreateSetKExecWatchdogUSecMessage(ulong value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("KExecWatchdogUSec");
        writer.WriteVariant_t(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for ServiceWatchdogs, paired with the bool setter below.
    /// </summary>
    private MessageBuffer CreateGetServiceWatchdogsMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ServiceWatchdogs");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Set for ServiceWatchdogs with a bool argument. The header still declares "ssv", because the
    /// variant hides the boolean type from the outer signature.
    /// </summary>
    private MessageBuffer CreateSetServiceWatchdogsMessage(bool value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Set",
            signature: "ssv",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ServiceWatchdogs");
        // The inner type here is b, the D-Bus boolean; on the wire it is a 32-bit value limited to
        // 0 or 1, and a C# bool can only map to one of those two.
        writer.WriteVariant_b(value);
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for ControlGroup, using the same two-string body as the other reads.
    /// </summary>
    private MessageBuffer CreateGetControlGroupMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ControlGroup");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for SystemState. Each request asks for exactly one property, so a caller wanting several
    /// values sends one message per property built by these factories.
    /// </summary>
    private MessageBuffer CreateGetSystemStateMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("SystemState");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for ExitCode; the reply, not this request, determines the value's type.
    /// </summary>
    private MessageBuffer CreateGetExitCodeMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("ExitCode");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultTimerAccuracyUSec. This and the following Default...USec factories differ
    /// only in their property literal.
    /// </summary>
    private MessageBuffer CreateGetDefaultTimerAccuracyUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultTimerAccuracyUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultTimeoutStartUSec, paired in naming with the stop and abort timeouts below but
    /// a separate property and message.
    /// </summary>
    private MessageBuffer CreateGetDefaultTimeoutStartUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultTimeoutStartUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultTimeoutStopUSec.
    /// </summary>
    private MessageBuffer CreateGetDefaultTimeoutStopUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultTimeoutStopUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultTimeoutAbortUSec.
    /// </summary>
    private MessageBuffer CreateGetDefaultTimeoutAbortUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultTimeoutAbortUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultRestartUSec.
    /// </summary>
    private MessageBuffer CreateGetDefaultRestartUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultRestartUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultStartLimitIntervalUSec, read independently of DefaultStartLimitBurst below
    /// even though the names suggest the two go together.
    /// </summary>
    private MessageBuffer CreateGetDefaultStartLimitIntervalUSecMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultStartLimitIntervalUSec");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultStartLimitBurst.
    /// </summary>
    private MessageBuffer CreateGetDefaultStartLimitBurstMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultStartLimitBurst");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultCPUAccounting; the four accounting factories that start here share everything
    /// but the literal.
    /// </summary>
    private MessageBuffer CreateGetDefaultCPUAccountingMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultCPUAccounting");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultBlockIOAccounting.
    /// </summary>
    private MessageBuffer CreateGetDefaultBlockIOAccountingMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultBlockIOAccounting");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultMemoryAccounting.
    /// </summary>
    private MessageBuffer CreateGetDefaultMemoryAccountingMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultMemoryAccounting");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultTasksAccounting.
    /// </summary>
    private MessageBuffer CreateGetDefaultTasksAccountingMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultTasksAccounting");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitCPU. The plain and Soft names are distinct properties, so each has its
    /// own factory and message.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitCPUMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitCPU");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitCPUSoft, the Soft counterpart of the request above.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitCPUSoftMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitCPUSoft");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitFSIZE.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitFSIZEMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitFSIZE");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitFSIZESoft.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitFSIZESoftMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitFSIZESoft");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitDATA.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitDATAMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitDATA");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitDATASoft.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitDATASoftMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitDATASoft");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitSTACK.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitSTACKMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitSTACK");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitSTACKSoft.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitSTACKSoftMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitSTACKSoft");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Get for DefaultLimitCORE, built with the same writer, header, body and dispose sequence as
    /// every other Get factory in this class.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitCOREMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            member: "Get",
            signature: "ss",
            flags : global::Tmds.DBus.Protocol.MessageFlags.None);
        writer.WriteString(Interface);
        writer.WriteString("DefaultLimitCORE");
        var message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }
}
