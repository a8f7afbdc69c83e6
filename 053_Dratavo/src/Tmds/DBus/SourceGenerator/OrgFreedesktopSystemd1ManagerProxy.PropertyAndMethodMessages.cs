/*
 * Builds the outgoing D-Bus messages for a systemd manager proxy and decodes its property-change
 * signal. One group of factories wraps a standard org.freedesktop.DBus.Properties.Get call that
 * names one property of the proxy's Interface. A second group builds direct method calls on
 * Interface from small Args structs, passed by ref, and writes each argument in the order and type
 * its signature string declares. Every factory takes a writer from the shared _connection, targets
 * the same _destination and _path, produces a MessageBuffer and then disposes the writer.
 * __Handler_PropertiesChanged works in the other direction, turning a received PropertiesChanged
 * body into a PropertyChanges value.
 */
using System.Collections.Generic;
using Tmds.DBus;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal partial class OrgFreedesktopSystemd1ManagerProxy
{
    /// <summary>
    /// Builds a Properties.Get request. The "ss" signature declares two string arguments, so
    /// exactly two WriteString calls must follow, in this order: the interface name first, then the
    /// property name. Swapping them would ask the service for a property named after the interface.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitCORESoftMessage()
    {
        // `using var` disposes the writer when the method returns. The return expression, and so
        // CreateMessage, is evaluated before that disposal, so the buffer is built from a live
        // writer.
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        // The proxy's Interface value is sent as data here, while the header's @interface is the
        // fixed Properties interface. Get is defined there, not on the manager interface itself.
        __writer.WriteString(Interface);
        // D-Bus member and property names are matched exactly, including case. A misspelled name
        // is not caught here and only shows up as an error reply.
        __writer.WriteString("DefaultLimitCORESoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Follows the same two-string Get shape as the method above. Only the property-name literal
    /// differs.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitRSSMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        // "DefaultLimitRSS" and "DefaultLimitRSSSoft" differ only by the suffix. A name edited
        // into the other valid property would quietly return that property's value instead of an
        // error.
        __writer.WriteString("DefaultLimitRSS");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitRSSSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitRSSSoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// For the NOFILE request, the body holds two D-Bus strings. Each is a 4-byte length, the UTF-8
    /// bytes and a trailing NUL.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitNOFILEMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        // Worked size: "DefaultLimitNOFILE" has 18 characters, so it takes 4 + 18 + 1 = 23 bytes.
        // It starts on a 4-byte boundary after the padded Interface string.
        __writer.WriteString("DefaultLimitNOFILE");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitNOFILESoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitNOFILESoft");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitASMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitAS");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitASSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitASSoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// The NPROC pair repeats the Hard/Soft pattern: this method names the plain property, and the
    /// next one appends "Soft".
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitNPROCMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitNPROC");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitNPROCSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitNPROCSoft");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitMEMLOCKMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitMEMLOCK");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitMEMLOCKSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitMEMLOCKSoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Same Get layout. Keeping each property in its own factory leaves no shared helper to
    /// parameterize, so a new property means copying one of these methods and changing only the
    /// literal.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitLOCKSMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitLOCKS");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitLOCKSSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitLOCKSSoft");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitSIGPENDINGMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitSIGPENDING");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitSIGPENDINGSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitSIGPENDINGSoft");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitMSGQUEUEMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitMSGQUEUE");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitMSGQUEUESoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitMSGQUEUESoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Requests DefaultLimitNICE. The request never declares what type the reply holds, because
    /// Properties.Get returns a variant whose type is chosen by the service.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitNICEMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitNICE");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitNICESoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitNICESoft");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitRTPRIOMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitRTPRIO");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitRTPRIOSoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitRTPRIOSoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Same Get construction for the RTTIME limit. Its Soft counterpart follows and differs only in
    /// the property literal.
    /// </summary>
    private MessageBuffer CreateGetDefaultLimitRTTIMEMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitRTTIME");
        return __writer.CreateMessage();
    }

    private MessageBuffer CreateGetDefaultLimitRTTIMESoftMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultLimitRTTIMESoft");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// The remaining Get factories name properties outside the DefaultLimit family. The message
    /// shape is unchanged, so only the literal decides which value comes back.
    /// </summary>
    private MessageBuffer CreateGetDefaultTasksMaxMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultTasksMax");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Requests TimerSlackNSec. Decoding the reply variant into the right CLR type happens outside
    /// this builder.
    /// </summary>
    private MessageBuffer CreateGetTimerSlackNSecMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("TimerSlackNSec");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Builds the Get call for DefaultOOMPolicy with the same header and two-string body.
    /// </summary>
    private MessageBuffer CreateGetDefaultOOMPolicyMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("DefaultOOMPolicy");
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Builds the Get call for CtrlAltDelBurstAction, the last property factory before the signal
    /// handler and the method-call builders.
    /// </summary>
    private MessageBuffer CreateGetCtrlAltDelBurstActionMessage()
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: "org.freedesktop.DBus.Properties",
            signature: "ss",
            member: "Get");
        __writer.WriteString(Interface);
        __writer.WriteString("CtrlAltDelBurstAction");
        return __writer.CreateMessage();
    }
    /// <summary>
    /// Decodes a PropertiesChanged signal body, which under the D-Bus standard has signature
    /// "sa{sv}as". The second parameter takes a state object that this handler ignores.
    /// </summary>
    internal static PropertyChanges<OrgFreedesktopSystemd1ManagerProperties> __Handler_PropertiesChanged(Message __message, object _)
    {
        // The body reader is a ref struct cursor. Every read below advances it, so the reads must
        // follow the signature order exactly.
        var __reader = __message.GetBodyReader();
        // The first string, the interface name under the PropertiesChanged signature, is read only
        // to move the cursor past it. Its value is discarded.
        __reader.ReadString();
        // An empty list that ReadProperties receives while it decodes the a{sv} dictionary.
        // Whatever it adds becomes the changed-names array.
        var __changed = new List<string>();
        // C# evaluates arguments left to right, so ReadProperties consumes the dictionary first.
        // __changed.ToArray() then snapshots the names it added, and ReadArray_as reads the
        // trailing array of invalidated names last. Reordering these arguments would read the
        // wrong section of the body, or take the snapshot before the list is filled.
        return new PropertyChanges<OrgFreedesktopSystemd1ManagerProperties>(
            ReadProperties(ref __reader, __changed), __changed.ToArray(), __reader.ReadArray_as());
    }

    /// <summary>
    /// From here on, the builders call methods on the proxy's own Interface rather than on the
    /// Properties interface. Each signature string must match the sequence of Write calls below it.
    /// </summary>
    private MessageBuffer __CreateMessage_GetUnit(ref GetUnitArgs args)
    {
        // Unlike the property factories, this writer is not in a using declaration. It is disposed
        // explicitly only after CreateMessage has produced the buffer.
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "GetUnit");
        // The single "s" argument is written with WriteNullableString, which takes args.name
        // straight from the struct.
        __writer.WriteNullableString(args.name);
        var __message = __writer.CreateMessage();
        // Disposal comes after CreateMessage. Moving it earlier would release the writer before
        // its content is turned into a message.
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// This builder uses a using declaration instead of an explicit Dispose call. The order is
    /// still the same: the message is created first, then the writer is disposed.
    /// </summary>
    private MessageBuffer __CreateMessage_GetUnitByPID(ref GetUnitByPIDArgs args)
    {
        using var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "u",
            member: "GetUnitByPID");
        // The "u" signature is an unsigned 32-bit integer, matching the uint pid field. It is
        // written as 4 bytes on a 4-byte boundary.
        __writer.WriteUInt32(args.pid);
        return __writer.CreateMessage();
    }

    /// <summary>
    /// Sends one "ay" argument, a byte array. The header signature and the WriteArray_ay call must
    /// agree on that single argument.
    /// </summary>
    private MessageBuffer __CreateMessage_GetUnitByInvocationID(ref GetUnitByInvocationIDArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ay",
            member: "GetUnitByInvocationID");
        // A D-Bus byte array is a 4-byte length followed by the bytes. For example, a 16-byte
        // array takes 4 + 16 = 20 bytes of body.
        __writer.WriteArray_ay(args.invocationId);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Same single-string shape as GetUnit. Only the member name and the source field (cgroup)
    /// differ.
    /// </summary>
    private MessageBuffer __CreateMessage_GetUnitByControlGroup(ref GetUnitByControlGroupArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "GetUnitByControlGroup");
        __writer.WriteNullableString(args.cgroup);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// LoadUnit also takes one string. Its message is identical to GetUnit's except for the member
    /// name.
    /// </summary>
    private MessageBuffer __CreateMessage_LoadUnit(ref LoadUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "LoadUnit");
        __writer.WriteNullableString(args.name);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Writes two positional strings, name then mode. StopUnit, ReloadUnit, RestartUnit,
    /// TryRestartUnit, ReloadOrRestartUnit and ReloadOrTryRestartUnit below use this same "ss" body
    /// and differ only in member.
    /// </summary>
    private MessageBuffer __CreateMessage_StartUnit(ref StartUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "StartUnit");
        __writer.WriteNullableString(args.name);
        // Arguments travel by position, not by name. Writing mode before name would send the mode
        // text as the unit name.
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Three positional strings: oldUnit, newUnit, mode. The order of the three writes is the only
    /// thing that tells the receiver which is which.
    /// </summary>
    private MessageBuffer __CreateMessage_StartUnitReplace(ref StartUnitReplaceArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "sss",
            member: "StartUnitReplace");
        __writer.WriteNullableString(args.oldUnit);
        __writer.WriteNullableString(args.newUnit);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Same two-string layout as StartUnit, sent as the StopUnit member.
    /// </summary>
    private MessageBuffer __CreateMessage_StopUnit(ref StopUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "StopUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    private MessageBuffer __CreateMessage_ReloadUnit(ref ReloadUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "ReloadUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Two-string body for RestartUnit. The header member string is the only difference from the
    /// neighbouring builders.
    /// </summary>
    private MessageBuffer __CreateMessage_RestartUnit(ref RestartUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "RestartUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    private MessageBuffer __CreateMessage_TryRestartUnit(ref TryRestartUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "TryRestartUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    private MessageBuffer __CreateMessage_ReloadOrRestartUnit(ref ReloadOrRestartUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "ReloadOrRestartUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    private MessageBuffer __CreateMessage_ReloadOrTryRestartUnit(ref ReloadOrTryRestartUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ss",
            member: "ReloadOrTryRestartUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.mode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// Three strings again, here name, jobType and jobMode in that order, matching the "sss"
    /// signature.
    /// </summary>
    private MessageBuffer __CreateMessage_EnqueueUnitJob(ref EnqueueUnitJobArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "sss",
            member: "EnqueueUnitJob");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.jobType);
        __writer.WriteNullableString(args.jobMode);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// The "ssi" signature mixes two strings with a signed 32-bit integer. The Write calls follow
    /// that order.
    /// </summary>
    private MessageBuffer __CreateMessage_KillUnit(ref KillUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "ssi",
            member: "KillUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.whom);
        // WriteInt32 matches the 'i' code. The integer is aligned to 4 bytes after the padded
        // second string.
        __writer.WriteInt32(args.signal);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// "sas" is one string followed by an array of strings. The mask array is written as a single
    /// D-Bus array argument, not as separate strings.
    /// </summary>
    private MessageBuffer __CreateMessage_CleanUnit(ref CleanUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "sas",
            member: "CleanUnit");
        __writer.WriteNullableString(args.name);
        // A D-Bus string array carries its own byte-length prefix. An empty mask is written as a
        // zero-length array.
        __writer.WriteArray_as(args.mask);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// FreezeUnit and the ThawUnit builder below send the same single-string body, one name each.
    /// </summary>
    private MessageBuffer __CreateMessage_FreezeUnit(ref FreezeUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "FreezeUnit");
        __writer.WriteNullableString(args.name);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    private MessageBuffer __CreateMessage_ThawUnit(ref ThawUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "ThawUnit");
        __writer.WriteNullableString(args.name);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// One-string body for ResetFailedUnit, built and disposed in the same order as the other
    /// builders.
    /// </summary>
    private MessageBuffer __CreateMessage_ResetFailedUnit(ref ResetFailedUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "s",
            member: "ResetFailedUnit");
        __writer.WriteNullableString(args.name);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// "sba(sv)" is a string, a boolean, and an array of (string, variant) structs. The three Write
    /// calls below map one to one onto those parts.
    /// </summary>
    private MessageBuffer __CreateMessage_SetUnitProperties(ref SetUnitPropertiesArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "sba(sv)",
            member: "SetUnitProperties");
        __writer.WriteNullableString(args.name);
        // A D-Bus boolean occupies 4 bytes holding 0 or 1, so WriteBool is needed rather than
        // writing a single byte.
        __writer.WriteBool(args.runtime);
        // Each (Key, Value) tuple becomes one struct entry. Structs align to 8 bytes, and each
        // variant carries its own type signature, so entries of different value types can share
        // the array.
        __writer.WriteArray_arsvz(args.properties);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    /// <summary>
    /// "sssbb" is three strings followed by two booleans. The five writes below must stay in this
    /// order.
    /// </summary>
    private MessageBuffer __CreateMessage_BindMountUnit(ref BindMountUnitArgs args)
    {
        var __writer = _connection.GetMessageWriter();
        __writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            signature: "sssbb",
            member: "BindMountUnit");
        __writer.WriteNullableString(args.name);
        __writer.WriteNullableString(args.source);
        // args.destination is a string argument of the call. It is separate from the _destination
        // bus name used in the header above.
        __writer.WriteNullableString(args.destination);
        __writer.WriteBool(args.readOnly);
        // readOnly is written before mkdir. Swapping the two bools would not fail, because both
        // are 'b', and the receiver would silently read each flag as the other.
        __writer.WriteBool(args.mkdir);
        var __message = __writer.CreateMessage();
        __writer.Dispose();
        return __message;
    }

    // The proxy's callers (OrgFreedesktopSystemd1ManagerProxy.ReadProperties.cs, .Methods.cs) pass
    // plain arguments; these pack them into the Args structs that the builders above take.
    private MessageBuffer CreateGetUnitMessage(string name) { var args = new GetUnitArgs { proxy = this, name = name }; return __CreateMessage_GetUnit(ref args); }
    /// <summary>
    /// The uint parameter matches the "u" wire type, so a negative pid cannot reach the builder.
    /// </summary>
    private MessageBuffer CreateGetUnitByPIDMessage(uint pid) { var args = new GetUnitByPIDArgs { proxy = this, pid = pid }; return __CreateMessage_GetUnitByPID(ref args); }
    /// <summary>
    /// Only the array reference is stored in the struct. The builder writes its bytes into the
    /// message before this method returns.
    /// </summary>
    private MessageBuffer CreateGetUnitByInvocationIDMessage(byte[] invocationId) { var args = new GetUnitByInvocationIDArgs { proxy = this, invocationId = invocationId }; return __CreateMessage_GetUnitByInvocationID(ref args); }
    private MessageBuffer CreateGetUnitByControlGroupMessage(string cgroup) { var args = new GetUnitByControlGroupArgs { proxy = this, cgroup = cgroup }; return __CreateMessage_GetUnitByControlGroup(ref args); }
    private MessageBuffer CreateLoadUnitMessage(string name) { var args = new LoadUnitArgs { proxy = this, name = name }; return __CreateMessage_LoadUnit(ref args); }
    private MessageBuffer CreateStartUnitMessage(string name, string mode) { var args = new StartUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_StartUnit(ref args); }
    /// <summary>
    /// The parameter order here is carried into the field assignments, and then into the write
    /// order in __CreateMessage_StartUnitReplace.
    /// </summary>
    private MessageBuffer CreateStartUnitReplaceMessage(string oldUnit, string newUnit, string mode) { var args = new StartUnitReplaceArgs { proxy = this, oldUnit = oldUnit, newUnit = newUnit, mode = mode }; return __CreateMessage_StartUnitReplace(ref args); }
    private MessageBuffer CreateStopUnitMessage(string name, string mode) { var args = new StopUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_StopUnit(ref args); }
    private MessageBuffer CreateReloadUnitMessage(string name, string mode) { var args = new ReloadUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_ReloadUnit(ref args); }
    private MessageBuffer CreateRestartUnitMessage(string name, string mode) { var args = new RestartUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_RestartUnit(ref args); }
    private MessageBuffer CreateTryRestartUnitMessage(string name, string mode) { var args = new TryRestartUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_TryRestartUnit(ref args); }
    private MessageBuffer CreateReloadOrRestartUnitMessage(string name, string mode) { var args = new ReloadOrRestartUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_ReloadOrRestartUnit(ref args); }
    private MessageBuffer CreateReloadOrTryRestartUnitMessage(string name, string mode) { var args = new ReloadOrTryRestartUnitArgs { proxy = this, name = name, mode = mode }; return __CreateMessage_ReloadOrTryRestartUnit(ref args); }
    /// <summary>
    /// jobType and jobMode are plain strings. The builder writes them positionally after name.
    /// </summary>
    private MessageBuffer CreateEnqueueUnitJobMessage(string name, string jobType, string jobMode) { var args = new EnqueueUnitJobArgs { proxy = this, name = name, jobType = jobType, jobMode = jobMode }; return __CreateMessage_EnqueueUnitJob(ref args); }
    /// <summary>
    /// signal is an int, matching the 'i' code written by __CreateMessage_KillUnit.
    /// </summary>
    private MessageBuffer CreateKillUnitMessage(string name, string whom, int signal) { var args = new KillUnitArgs { proxy = this, name = name, whom = whom, signal = signal }; return __CreateMessage_KillUnit(ref args); }
    /// <summary>
    /// mask is passed as a string[] and becomes the "as" argument.
    /// </summary>
    private MessageBuffer CreateCleanUnitMessage(string name, string[] mask) { var args = new CleanUnitArgs { proxy = this, name = name, mask = mask }; return __CreateMessage_CleanUnit(ref args); }
    private MessageBuffer CreateFreezeUnitMessage(string name) { var args = new FreezeUnitArgs { proxy = this, name = name }; return __CreateMessage_FreezeUnit(ref args); }
    private MessageBuffer CreateThawUnitMessage(string name) { var args = new ThawUnitArgs { proxy = this, name = name }; return __CreateMessage_ThawUnit(ref args); }
    private MessageBuffer CreateResetFailedUnitMessage(string name) { var args = new ResetFailedUnitArgs { proxy = this, name = name }; return __CreateMessage_ResetFailedUnit(ref args); }
    /// <summary>
    /// properties is an array of named tuples whose VariantValue entries become the variant half of
    /// each (sv) struct.
    /// </summary>
    private MessageBuffer CreateSetUnitPropertiesMessage(string name, bool runtime, (string Key, VariantValue Value)[] properties) { var args = new SetUnitPropertiesArgs { proxy = this, name = name, runtime = runtime, properties = properties }; return __CreateMessage_SetUnitProperties(ref args); }
    /// <summary>
    /// The destination parameter fills BindMountUnitArgs.destination. It is unrelated to the
    /// proxy's _destination field.
    /// </summary>
    private MessageBuffer CreateBindMountUnitMessage(string name, string source, string destination, bool readOnly, bool mkdir) { var args = new BindMountUnitArgs { proxy = this, name = name, source = source, destination = destination, readOnly = readOnly, mkdir = mkdir }; return __CreateMessage_BindMountUnit(ref args); }
}
