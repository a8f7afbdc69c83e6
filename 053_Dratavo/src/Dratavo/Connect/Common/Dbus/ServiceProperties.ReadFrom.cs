/*
 * Turns a D-Bus dictionary of property names and variant values into a ServiceProperties instance,
 * and can also record which properties were named as invalidated. ReadFrom walks the dictionary
 * one entry at a time. For each entry it reads the key, checks the variant's signature against the
 * expected type, reads the value with the matching Reader call or BodyReaders helper, and assigns
 * it. Keys it does not recognise are read as whole variants and dropped, so the reader stays on
 * entry boundaries. When withInvalidated is true, a string array after the dictionary is read as
 * well, and each recognised name sets that property's bit in the instance's __invalidated bitset.
 */
using System;
using Tmds.DBus.Protocol;
namespace Dratavo.Connect.Common.Dbus;

internal sealed partial class ServiceProperties: IChangedServiceProperties, INullableServiceProperties, IServiceProperties
{
    /// <summary>
    /// Precondition: the reader is at the start of a dictionary of string keys to variants, and
    /// when withInvalidated is true an array of strings comes straight after it. On return the
    /// reader is past everything this call consumed: the whole dictionary and, if requested, the
    /// invalidated list. The method is static and keeps only locals, so it holds no state between
    /// calls; the result carries only what this one call read.
    /// </summary>
    public static ServiceProperties ReadFrom(ref Reader reader, bool withInvalidated)
    {
        // Every case below writes into s. A property whose key is missing from the dictionary is
        // not touched here, so it keeps whatever CreateUninitialized gave it; this method sets no
        // default for it.
        ServiceProperties s = CreateUninitialized();
        // In the D-Bus wire format, dictionary entries are aligned like structs, so the array
        // start is read as DBusType.Struct even though each element is a key and a variant. sa is
        // the marker HasNext checks to tell when the array's bytes run out, because the number of
        // entries is not known up front. With an empty dictionary the loop body never runs and
        // control goes straight to the invalidated step.
        var sa = reader.ReadArrayStart(DBusType.Struct);
        while(reader.HasNext(sa))
        {
            // Each entry is a key string followed by a variant. The key must be read first. The
            // case it selects must then consume the whole variant, both its signature and its
            // value, before the loop reads the next key; any case that leaves bytes behind shifts
            // every later read.
            string key = reader.ReadString();
            // Keys match by exact, case-sensitive string equality, so "mainpid" falls to the
            // default branch rather than to MainPID. If a key appears twice in one dictionary,
            // both entries are read and the second assignment replaces the first, since each case
            // is a plain assignment.
            switch (key)
            {
            // Every case follows the same two steps. First, ReadSignature reads the variant's
            // signature and is handed the expected one as a UTF-8 literal; the u8 suffix makes it
            // a ReadOnlySpan<byte>, so no string is built per entry. Second, the value is read
            // with the call for that type. In D-Bus type codes "s" is a string: an entry with key
            // "Type" and a variant "s" holding "simple" leaves s.Type equal to "simple".
            case "Type":
                reader.ReadSignature("s"u8);
                s.Type = reader.ReadString();
                break;
            // Restart, PIDFile and NotifyAccess repeat the string pattern. The strings are stored
            // exactly as received. Nothing here checks them against a set of allowed words, so an
            // unexpected value still reaches the property unchanged.
            case "Restart":
                reader.ReadSignature("s"u8);
                s.Restart = reader.ReadString();
                break;
            case "PIDFile":
                reader.ReadSignature("s"u8);
                s.PIDFile = reader.ReadString();
                break;
            case "NotifyAccess":
                reader.ReadSignature("s"u8);
                s.NotifyAccess = reader.ReadString();
                break;
            // Type code "t" is an unsigned 64-bit integer, read with ReadUInt64. The raw number is
            // stored: nothing here converts units or treats any value, the largest ulong included,
            // as special. A received 100000 is stored as 100000.
            case "RestartUSec":
                // The signature literal and the Read call must always change together. If they
                // disagree the code still compiles, because the compiler cannot compare a byte
                // literal with a method choice, but the value would then be read with the wrong
                // width or kind.
                reader.ReadSignature("t"u8);
                s.RestartUSec = reader.ReadUInt64();
                break;
            case "TimeoutStartUSec":
                reader.ReadSignature("t"u8);
                s.TimeoutStartUSec = reader.ReadUInt64();
                break;
            case "TimeoutStopUSec":
                reader.ReadSignature("t"u8);
                s.TimeoutStopUSec = reader.ReadUInt64();
                break;
            case "TimeoutAbortUSec":
                reader.ReadSignature("t"u8);
                s.TimeoutAbortUSec = reader.ReadUInt64();
                break;
            // Between the numeric timeout entries these two carry strings, so their signatures are
            // "s". The type of each case follows its property, not its place in the list.
            case "TimeoutStartFailureMode":
                reader.ReadSignature("s"u8);
                s.TimeoutStartFailureMode = reader.ReadString();
                break;
            case "TimeoutStopFailureMode":
                reader.ReadSignature("s"u8);
                s.TimeoutStopFailureMode = reader.ReadString();
                break;
            // RuntimeMaxUSec and WatchdogUSec are separate 64-bit values. Neither is bounded by,
            // or derived from, the timeout values read above.
            case "RuntimeMaxUSec":
                reader.ReadSignature("t"u8);
                s.RuntimeMaxUSec = reader.ReadUInt64();
                break;
            case "WatchdogUSec":
                reader.ReadSignature("t"u8);
                s.WatchdogUSec = reader.ReadUInt64();
                break;
            // The wall-clock and monotonic watchdog timestamps are two independent entries. Each
            // is stored as received, and one arriving without the other leaves the missing one
            // untouched.
            case "WatchdogTimestamp":
                reader.ReadSignature("t"u8);
                s.WatchdogTimestamp = reader.ReadUInt64();
                break;
            case "WatchdogTimestampMonotonic":
                reader.ReadSignature("t"u8);
                s.WatchdogTimestampMonotonic = reader.ReadUInt64();
                break;
            // Code "b" is a D-Bus boolean, which the wire format carries as a 32-bit value.
            // ReadBool hands it back as a C# bool, so the property never sees the raw number.
            case "RootDirectoryStartOnly":
                reader.ReadSignature("b"u8);
                s.RootDirectoryStartOnly = reader.ReadBool();
                break;
            case "RemainAfterExit":
                reader.ReadSignature("b"u8);
                s.RemainAfterExit = reader.ReadBool();
                break;
            case "GuessMainPID":
                reader.ReadSignature("b"u8);
                s.GuessMainPID = reader.ReadBool();
                break;
            // Signature "(aiai)" is a struct of two arrays of signed 32-bit integers.
            // BodyReaders.Read_raiaiz must consume exactly that one struct; if it read less or
            // more, the next ReadString would start inside a value and every later entry would be
            // misparsed. The same helper fills all three exit-status properties, so a change to it
            // affects all three.
            case "RestartPreventExitStatus":
                reader.ReadSignature("(aiai)"u8);
                s.RestartPreventExitStatus = BodyReaders.Read_raiaiz(ref reader);
                break;
            case "RestartForceExitStatus":
                reader.ReadSignature("(aiai)"u8);
                s.RestartForceExitStatus = BodyReaders.Read_raiaiz(ref reader);
                break;
            case "SuccessExitStatus":
                reader.ReadSignature("(aiai)"u8);
                s.SuccessExitStatus = BodyReaders.Read_raiaiz(ref reader);
                break;
            // Code "u" is an unsigned 32-bit integer. A 0 is stored like any other number; no case
            // in this method treats zero as absent.
            case "MainPID":
                reader.ReadSignature("u"u8);
                s.MainPID = reader.ReadUInt32();
                break;
            case "ControlPID":
                reader.ReadSignature("u"u8);
                s.ControlPID = reader.ReadUInt32();
                break;
            case "BusName":
                reader.ReadSignature("s"u8);
                s.BusName = reader.ReadString();
                break;
            // The store limit and the current count are read as two unrelated unsigned 32-bit
            // values. Nothing here checks that the count stays within the limit, so a count above
            // the limit is kept as received.
            case "FileDescriptorStoreMax":
                reader.ReadSignature("u"u8);
                s.FileDescriptorStoreMax = reader.ReadUInt32();
                break;
            case "NFileDescriptorStore":
                reader.ReadSignature("u"u8);
                s.NFileDescriptorStore = reader.ReadUInt32();
                break;
            case "StatusText":
                reader.ReadSignature("s"u8);
                s.StatusText = reader.ReadString();
                break;
            // Code "i" is a signed 32-bit integer, so negative numbers arrive intact: a received
            // -2 is stored as -2. Reading an "i" value with ReadUInt32 would not shift later
            // reads, since both are four bytes wide, but it would change the meaning of negative
            // values.
            case "StatusErrno":
                reader.ReadSignature("i"u8);
                s.StatusErrno = reader.ReadInt32();
                break;
            // Result, ReloadResult and CleanResult are three independent strings. A dictionary
            // that holds only one of them updates only that property and leaves the other two as
            // they were.
            case "Result":
                reader.ReadSignature("s"u8);
                s.Result = reader.ReadString();
                break;
            case "ReloadResult":
                reader.ReadSignature("s"u8);
                s.ReloadResult = reader.ReadString();
                break;
            case "CleanResult":
                reader.ReadSignature("s"u8);
                s.CleanResult = reader.ReadString();
                break;
            case "USBFunctionDescriptors":
                reader.ReadSignature("s"u8);
                s.USBFunctionDescriptors = reader.ReadString();
                break;
            case "USBFunctionStrings":
                reader.ReadSignature("s"u8);
                s.USBFunctionStrings = reader.ReadString();
                break;
            // UID and GID are read as unsigned 32-bit values. The full range up to 4294967295
            // fits, so no value wraps or turns negative on its way into the property.
            case "UID":
                reader.ReadSignature("u"u8);
                s.UID = reader.ReadUInt32();
                break;
            case "GID":
                reader.ReadSignature("u"u8);
                s.GID = reader.ReadUInt32();
                break;
            // NRestarts is stored as a snapshot: each read assigns the received count, so nothing
            // is summed across entries or calls.
            case "NRestarts":
                reader.ReadSignature("u"u8);
                s.NRestarts = reader.ReadUInt32();
                break;
            case "OOMPolicy":
                reader.ReadSignature("s"u8);
                s.OOMPolicy = reader.ReadString();
                break;
            // Each timestamp comes as its own "t" entry and is stored raw. A start or exit
            // timestamp of 0 is kept as 0; nothing here gives a zero any special meaning.
            case "ExecMainStartTimestamp":
                reader.ReadSignature("t"u8);
                s.ExecMainStartTimestamp = reader.ReadUInt64();
                break;
            case "ExecMainStartTimestampMonotonic":
                reader.ReadSignature("t"u8);
                s.ExecMainStartTimestampMonotonic = reader.ReadUInt64();
                break;
            case "ExecMainExitTimestamp":
                reader.ReadSignature("t"u8);
                s.ExecMainExitTimestamp = reader.ReadUInt64();
                break;
            case "ExecMainExitTimestampMonotonic":
                reader.ReadSignature("t"u8);
                s.ExecMainExitTimestampMonotonic = reader.ReadUInt64();
                break;
            // ExecMainPID is unsigned, while ExecMainCode and ExecMainStatus below are signed. All
            // three are 32 bits wide, but they use different Read calls.
            case "ExecMainPID":
                reader.ReadSignature("u"u8);
                s.ExecMainPID = reader.ReadUInt32();
                break;
            case "ExecMainCode":
                reader.ReadSignature("i"u8);
                s.ExecMainCode = reader.ReadInt32();
                break;
            case "ExecMainStatus":
                reader.ReadSignature("i"u8);
                s.ExecMainStatus = reader.ReadInt32();
                break;
            // Signature "a(sasbttttuii)" is an array of structs. Each struct holds a string, an
            // array of strings, a boolean, four unsigned 64-bit values, an unsigned 32-bit value
            // and two signed 32-bit values. BodyReaders.Read_arsasbttttuiiz consumes the whole
            // array, including every element's nested string array. An empty array is still a
            // value, so the assignment still happens.
            case "ExecCondition":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecCondition = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            // The Ex form differs from the plain form only in the third struct field, which is an
            // array of strings instead of a boolean. It therefore has its own signature and its
            // own helper. Swapping the two helpers would read a boolean where an array length is
            // expected and misparse the rest of the entry.
            case "ExecConditionEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecConditionEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            // From ExecStartPre through ExecStopPost, each stage comes as a plain and an Ex pair.
            // Each key fills its own property with its own signature, so when both forms of a
            // stage arrive, two properties are filled and neither is derived from the other.
            case "ExecStartPre":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecStartPre = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecStartPreEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecStartPreEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            // ExecStart uses the same helper as the other plain stages. If the dictionary holds an
            // empty array here, ExecStart is set to the helper's zero-element result rather than
            // left untouched.
            case "ExecStart":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecStart = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecStartEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecStartEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            case "ExecStartPost":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecStartPost = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecStartPostEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecStartPostEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            case "ExecReload":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecReload = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecReloadEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecReloadEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            case "ExecStop":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecStop = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecStopEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecStopEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            // ExecStopPost and ExecStopPostEx close the run of command lists. A new stage needs a
            // pair of cases here and a matching pair in the invalidated switch, each using the
            // signature and helper of its form.
            case "ExecStopPost":
                reader.ReadSignature("a(sasbttttuii)"u8);
                s.ExecStopPost = BodyReaders.Read_arsasbttttuiiz(ref reader);
                break;
            case "ExecStopPostEx":
                reader.ReadSignature("a(sasasttttuii)"u8);
                s.ExecStopPostEx = BodyReaders.Read_arsasasttttuiiz(ref reader);
                break;
            // Slice and ControlGroup are plain strings. A path-like value is stored as received,
            // with no splitting or normalising.
            case "Slice":
                reader.ReadSignature("s"u8);
                s.Slice = reader.ReadString();
                break;
            case "ControlGroup":
                reader.ReadSignature("s"u8);
                s.ControlGroup = reader.ReadString();
                break;
            // The usage counters from here to IOWriteOperations are "t" values, each stored as the
            // single number received. Each is a snapshot; nothing here computes a difference from
            // a previous read.
            case "MemoryCurrent":
                reader.ReadSignature("t"u8);
                s.MemoryCurrent = reader.ReadUInt64();
                break;
            case "MemoryAvailable":
                reader.ReadSignature("t"u8);
                s.MemoryAvailable = reader.ReadUInt64();
                break;
            case "CPUUsageNSec":
                reader.ReadSignature("t"u8);
                s.CPUUsageNSec = reader.ReadUInt64();
                break;
            // Code "ay" is an array of bytes, read in one call by ReadArrayOfByte. The bytes are
            // stored unparsed; this method does not convert them into any other form, so any
            // decoding happens wherever the property is used.
            case "EffectiveCPUs":
                reader.ReadSignature("ay"u8);
                s.EffectiveCPUs = reader.ReadArrayOfByte();
                break;
            case "EffectiveMemoryNodes":
                reader.ReadSignature("ay"u8);
                s.EffectiveMemoryNodes = reader.ReadArrayOfByte();
                break;
            case "TasksCurrent":
                reader.ReadSignature("t"u8);
                s.TasksCurrent = reader.ReadUInt64();
                break;
            // The ingress and egress byte and packet counts are four separate entries. Bytes are
            // not derived from packets, or packets from bytes.
            case "IPIngressBytes":
                reader.ReadSignature("t"u8);
                s.IPIngressBytes = reader.ReadUInt64();
                break;
            case "IPIngressPackets":
                reader.ReadSignature("t"u8);
                s.IPIngressPackets = reader.ReadUInt64();
                break;
            case "IPEgressBytes":
                reader.ReadSignature("t"u8);
                s.IPEgressBytes = reader.ReadUInt64();
                break;
            case "IPEgressPackets":
                reader.ReadSignature("t"u8);
                s.IPEgressPackets = reader.ReadUInt64();
                break;
            case "IOReadBytes":
                reader.ReadSignature("t"u8);
                s.IOReadBytes = reader.ReadUInt64();
                break;
            case "IOReadOperations":
                reader.ReadSignature("t"u8);
                s.IOReadOperations = reader.ReadUInt64();
                break;
            case "IOWriteBytes":
                reader.ReadSignature("t"u8);
                s.IOWriteBytes = reader.ReadUInt64();
                break;
            case "IOWriteOperations":
                reader.ReadSignature("t"u8);
                s.IOWriteOperations = reader.ReadUInt64();
                break;
            // Delegate is a boolean and DelegateControllers right below it is a list, and the two
            // are read independently. A true flag with an empty list, or the reverse, is kept as
            // received.
            case "Delegate":
                reader.ReadSignature("b"u8);
                s.Delegate = reader.ReadBool();
                break;
            // Code "as" is an array of strings, read whole by ReadArrayOfString.
            case "DelegateControllers":
                reader.ReadSignature("as"u8);
                s.DelegateControllers = reader.ReadArrayOfString();
                break;
            // CPUAccounting is a boolean, while the CPU weights, shares and quota values after it
            // are unsigned 64-bit numbers. Each is stored without a range check.
            case "CPUAccounting":
                reader.ReadSignature("b"u8);
                s.CPUAccounting = reader.ReadBool();
                break;
            case "CPUWeight":
                reader.ReadSignature("t"u8);
                s.CPUWeight = reader.ReadUInt64();
                break;
            case "StartupCPUWeight":
                reader.ReadSignature("t"u8);
                s.StartupCPUWeight = reader.ReadUInt64();
                break;
            case "CPUShares":
                reader.ReadSignature("t"u8);
                s.CPUShares = reader.ReadUInt64();
                break;
            case "StartupCPUShares":
                reader.ReadSignature("t"u8);
                s.StartupCPUShares = reader.ReadUInt64();
                break;
            // The quota and its period arrive as two separate values. Nothing here divides one by
            // the other or checks that the period is non-zero.
            case "CPUQuotaPerSecUSec":
                reader.ReadSignature("t"u8);
                s.CPUQuotaPerSecUSec = reader.ReadUInt64();
                break;
            case "CPUQuotaPeriodUSec":
                reader.ReadSignature("t"u8);
                s.CPUQuotaPeriodUSec = reader.ReadUInt64();
                break;
            // AllowedCPUs and AllowedMemoryNodes use the same "ay" pattern as the effective sets
            // above but fill separate properties. An allowed set and an effective set are never
            // merged here.
            case "AllowedCPUs":
                reader.ReadSignature("ay"u8);
                s.AllowedCPUs = reader.ReadArrayOfByte();
                break;
            case "AllowedMemoryNodes":
                reader.ReadSignature("ay"u8);
                s.AllowedMemoryNodes = reader.ReadArrayOfByte();
                break;
            case "IOAccounting":
                reader.ReadSignature("b"u8);
                s.IOAccounting = reader.ReadBool();
                break;
            case "IOWeight":
                reader.ReadSignature("t"u8);
                s.IOWeight = reader.ReadUInt64();
                break;
            case "StartupIOWeight":
                reader.ReadSignature("t"u8);
                s.StartupIOWeight = reader.ReadUInt64();
                break;
            // Signature "a(st)" is an array of structs, each pairing a string with an unsigned
            // 64-bit value, read by BodyReaders.Read_arstz. In this method the helper serves nine
            // properties, the six IO entries here and the three BlockIO entries below, so all
            // their elements have the same shape.
            case "IODeviceWeight":
                reader.ReadSignature("a(st)"u8);
                s.IODeviceWeight = BodyReaders.Read_arstz(ref reader);
                break;
            case "IOReadBandwidthMax":
                reader.ReadSignature("a(st)"u8);
                s.IOReadBandwidthMax = BodyReaders.Read_arstz(ref reader);
                break;
            case "IOWriteBandwidthMax":
                reader.ReadSignature("a(st)"u8);
                s.IOWriteBandwidthMax = BodyReaders.Read_arstz(ref reader);
                break;
            case "IOReadIOPSMax":
                reader.ReadSignature("a(st)"u8);
                s.IOReadIOPSMax = BodyReaders.Read_arstz(ref reader);
                break;
            case "IOWriteIOPSMax":
                reader.ReadSignature("a(st)"u8);
                s.IOWriteIOPSMax = BodyReaders.Read_arstz(ref reader);
                break;
            case "IODeviceLatencyTargetUSec":
                reader.ReadSignature("a(st)"u8);
                s.IODeviceLatencyTargetUSec = BodyReaders.Read_arstz(ref reader);
                break;
            // The BlockIO entries are read independently of the IO entries above. If both families
            // arrive, both sets of properties are filled, and nothing here prefers one over the
            // other.
            case "BlockIOAccounting":
                reader.ReadSignature("b"u8);
                s.BlockIOAccounting = reader.ReadBool();
                break;
            case "BlockIOWeight":
                reader.ReadSignature("t"u8);
                s.BlockIOWeight = reader.ReadUInt64();
                break;
            case "StartupBlockIOWeight":
                reader.ReadSignature("t"u8);
                s.StartupBlockIOWeight = reader.ReadUInt64();
                break;
            case "BlockIODeviceWeight":
                reader.ReadSignature("a(st)"u8);
                s.BlockIODeviceWeight = BodyReaders.Read_arstz(ref reader);
                break;
            case "BlockIOReadBandwidth":
                reader.ReadSignature("a(st)"u8);
                s.BlockIOReadBandwidth = BodyReaders.Read_arstz(ref reader);
                break;
            case "BlockIOWriteBandwidth":
                reader.ReadSignature("a(st)"u8);
                s.BlockIOWriteBandwidth = BodyReaders.Read_arstz(ref reader);
                break;
            // MemoryAccounting is a boolean; the memory limits after it are unsigned 64-bit
            // values, each stored independently. No ordering, such as the minimum not exceeding
            // the maximum, is checked or enforced.
            case "MemoryAccounting":
                reader.ReadSignature("b"u8);
                s.MemoryAccounting = reader.ReadBool();
                break;
            case "DefaultMemoryLow":
                reader.ReadSignature("t"u8);
                s.DefaultMemoryLow = reader.ReadUInt64();
                break;
            case "DefaultMemoryMin":
                reader.ReadSignature("t"u8);
                s.DefaultMemoryMin = reader.ReadUInt64();
                break;
            case "MemoryMin":
                reader.ReadSignature("t"u8);
                s.MemoryMin = reader.ReadUInt64();
                break;
            case "MemoryLow":
                reader.ReadSignature("t"u8);
                s.MemoryLow = reader.ReadUInt64();
                break;
            case "MemoryHigh":
                reader.ReadSignature("t"u8);
                s.MemoryHigh = reader.ReadUInt64();
                break;
            case "MemoryMax":
                reader.ReadSignature("t"u8);
                s.MemoryMax = reader.ReadUInt64();
                break;
            case "MemorySwapMax":
                reader.ReadSignature("t"u8);
                s.MemorySwapMax = reader.ReadUInt64();
                break;
            case "MemoryLimit":
                reader.ReadSignature("t"u8);
                s.MemoryLimit = reader.ReadUInt64();
                break;
            // DevicePolicy is a string, while DeviceAllow below is a list of string pairs. The two
            // are stored separately.
            case "DevicePolicy":
                reader.ReadSignature("s"u8);
                s.DevicePolicy = reader.ReadString();
                break;
            // Signature "a(ss)" is an array of structs of two strings, read by
            // BodyReaders.Read_arssz. In this method it also fills BPFProgram, RootImageOptions,
            // LoadCredential and TemporaryFileSystem, so all five share one element shape and one
            // reader.
            case "DeviceAllow":
                reader.ReadSignature("a(ss)"u8);
                s.DeviceAllow = BodyReaders.Read_arssz(ref reader);
                break;
            case "TasksAccounting":
                reader.ReadSignature("b"u8);
                s.TasksAccounting = reader.ReadBool();
                break;
            // TasksMax is a raw unsigned 64-bit value like the memory limits. No value is treated
            // here as a special marker.
            case "TasksMax":
                reader.ReadSignature("t"u8);
                s.TasksMax = reader.ReadUInt64();
                break;
            case "IPAccounting":
                reader.ReadSignature("b"u8);
                s.IPAccounting = reader.ReadBool();
                break;
            // Signature "a(iayu)" is an array of structs, each holding a signed 32-bit value, an
            // array of bytes and an unsigned 32-bit value. BodyReaders.Read_ariayuz reads it for
            // both the allow and deny lists. Because each element carries a nested,
            // length-prefixed byte array, the helper must consume that array fully for every
            // element.
            case "IPAddressAllow":
                reader.ReadSignature("a(iayu)"u8);
                s.IPAddressAllow = BodyReaders.Read_ariayuz(ref reader);
                break;
            case "IPAddressDeny":
                reader.ReadSignature("a(iayu)"u8);
                s.IPAddressDeny = BodyReaders.Read_ariayuz(ref reader);
                break;
            case "IPIngressFilterPath":
                reader.ReadSignature("as"u8);
                s.IPIngressFilterPath = reader.ReadArrayOfString();
                break;
            case "IPEgressFilterPath":
                reader.ReadSignature("as"u8);
                s.IPEgressFilterPath = reader.ReadArrayOfString();
                break;
            case "DisableControllers":
                reader.ReadSignature("as"u8);
                s.DisableControllers = reader.ReadArrayOfString();
                break;
            // The managed OOM settings mix types. Three are strings, but
            // ManagedOOMMemoryPressureLimit is an unsigned 32-bit value, so that one case uses "u"
            // and ReadUInt32.
            case "ManagedOOMSwap":
                reader.ReadSignature("s"u8);
                s.ManagedOOMSwap = reader.ReadString();
                break;
            case "ManagedOOMMemoryPressure":
                reader.ReadSignature("s"u8);
                s.ManagedOOMMemoryPressure = reader.ReadString();
                break;
            case "ManagedOOMMemoryPressureLimit":
                reader.ReadSignature("u"u8);
                s.ManagedOOMMemoryPressureLimit = reader.ReadUInt32();
                break;
            case "ManagedOOMPreference":
                reader.ReadSignature("s"u8);
                s.ManagedOOMPreference = reader.ReadString();
                break;
            case "BPFProgram":
                reader.ReadSignature("a(ss)"u8);
                s.BPFProgram = BodyReaders.Read_arssz(ref reader);
                break;
            // Signature "a(iiqq)" is an array of structs of two signed 32-bit values and two
            // unsigned 16-bit values (code "q"). BodyReaders.Read_ariiqqz reads it for both the
            // allow and deny lists.
            case "SocketBindAllow":
                reader.ReadSignature("a(iiqq)"u8);
                s.SocketBindAllow = BodyReaders.Read_ariiqqz(ref reader);
                break;
            case "SocketBindDeny":
                reader.ReadSignature("a(iiqq)"u8);
                s.SocketBindDeny = BodyReaders.Read_ariiqqz(ref reader);
                break;
            case "Environment":
                reader.ReadSignature("as"u8);
                s.Environment = reader.ReadArrayOfString();
                break;
            // Signature "a(sb)" is an array of structs of a string and a boolean, read by
            // BodyReaders.Read_arsbz. EnvironmentFiles is the only property here with that shape.
            case "EnvironmentFiles":
                reader.ReadSignature("a(sb)"u8);
                s.EnvironmentFiles = BodyReaders.Read_arsbz(ref reader);
                break;
            // PassEnvironment and UnsetEnvironment are plain string lists, separate from
            // Environment above. Nothing here merges or cross-checks the three lists.
            case "PassEnvironment":
                reader.ReadSignature("as"u8);
                s.PassEnvironment = reader.ReadArrayOfString();
                break;
            case "UnsetEnvironment":
                reader.ReadSignature("as"u8);
                s.UnsetEnvironment = reader.ReadArrayOfString();
                break;
            // UMask arrives as an unsigned 32-bit number and is stored as that number; no octal
            // text form is produced here.
            case "UMask":
                reader.ReadSignature("u"u8);
                s.UMask = reader.ReadUInt32();
                break;
            // Each resource limit comes as a hard value and a Soft value, both unsigned 64-bit and
            // read as separate entries. Nothing checks that the soft value is at most the hard
            // one, and one arriving without the other leaves its partner untouched. This pattern
            // runs through LimitRTTIMESoft.
            case "LimitCPU":
                reader.ReadSignature("t"u8);
                s.LimitCPU = reader.ReadUInt64();
                break;
            case "LimitCPUSoft":
                reader.ReadSignature("t"u8);
                s.LimitCPUSoft = reader.ReadUInt64();
                break;
            case "LimitFSIZE":
                reader.ReadSignature("t"u8);
                s.LimitFSIZE = reader.ReadUInt64();
                break;
            case "LimitFSIZESoft":
                reader.ReadSignature("t"u8);
                s.LimitFSIZESoft = reader.ReadUInt64();
                break;
            case "LimitDATA":
                reader.ReadSignature("t"u8);
                s.LimitDATA = reader.ReadUInt64();
                break;
            case "LimitDATASoft":
                reader.ReadSignature("t"u8);
                s.LimitDATASoft = reader.ReadUInt64();
                break;
            case "LimitSTACK":
                reader.ReadSignature("t"u8);
                s.LimitSTACK = reader.ReadUInt64();
                break;
            case "LimitSTACKSoft":
                reader.ReadSignature("t"u8);
                s.LimitSTACKSoft = reader.ReadUInt64();
                break;
            case "LimitCORE":
                reader.ReadSignature("t"u8);
                s.LimitCORE = reader.ReadUInt64();
                break;
            case "LimitCORESoft":
                reader.ReadSignature("t"u8);
                s.LimitCORESoft = reader.ReadUInt64();
                break;
            case "LimitRSS":
                reader.ReadSignature("t"u8);
                s.LimitRSS = reader.ReadUInt64();
                break;
            case "LimitRSSSoft":
                reader.ReadSignature("t"u8);
                s.LimitRSSSoft = reader.ReadUInt64();
                break;
            case "LimitNOFILE":
                reader.ReadSignature("t"u8);
                s.LimitNOFILE = reader.ReadUInt64();
                break;
            case "LimitNOFILESoft":
                reader.ReadSignature("t"u8);
                s.LimitNOFILESoft = reader.ReadUInt64();
                break;
            case "LimitAS":
                reader.ReadSignature("t"u8);
                s.LimitAS = reader.ReadUInt64();
                break;
            case "LimitASSoft":
                reader.ReadSignature("t"u8);
                s.LimitASSoft = reader.ReadUInt64();
                break;
            case "LimitNPROC":
                reader.ReadSignature("t"u8);
                s.LimitNPROC = reader.ReadUInt64();
                break;
            case "LimitNPROCSoft":
                reader.ReadSignature("t"u8);
                s.LimitNPROCSoft = reader.ReadUInt64();
                break;
            case "LimitMEMLOCK":
                reader.ReadSignature("t"u8);
                s.LimitMEMLOCK = reader.ReadUInt64();
                break;
            case "LimitMEMLOCKSoft":
                reader.ReadSignature("t"u8);
                s.LimitMEMLOCKSoft = reader.ReadUInt64();
                break;
            case "LimitLOCKS":
                reader.ReadSignature("t"u8);
                s.LimitLOCKS = reader.ReadUInt64();
                break;
            case "LimitLOCKSSoft":
                reader.ReadSignature("t"u8);
                s.LimitLOCKSSoft = reader.ReadUInt64();
                break;
            case "LimitSIGPENDING":
                reader.ReadSignature("t"u8);
                s.LimitSIGPENDING = reader.ReadUInt64();
                break;
            case "LimitSIGPENDINGSoft":
                reader.ReadSignature("t"u8);
                s.LimitSIGPENDINGSoft = reader.ReadUInt64();
                break;
            case "LimitMSGQUEUE":
                reader.ReadSignature("t"u8);
                s.LimitMSGQUEUE = reader.ReadUInt64();
                break;
            case "LimitMSGQUEUESoft":
                reader.ReadSignature("t"u8);
                s.LimitMSGQUEUESoft = reader.ReadUInt64();
                break;
            // LimitNICE and LimitRTPRIO use the same unsigned 64-bit read as the other limits. No
            // value is converted to a signed number here.
            case "LimitNICE":
                reader.ReadSignature("t"u8);
                s.LimitNICE = reader.ReadUInt64();
                break;
            case "LimitNICESoft":
                reader.ReadSignature("t"u8);
                s.LimitNICESoft = reader.ReadUInt64();
                break;
            case "LimitRTPRIO":
                reader.ReadSignature("t"u8);
                s.LimitRTPRIO = reader.ReadUInt64();
                break;
            case "LimitRTPRIOSoft":
                reader.ReadSignature("t"u8);
                s.LimitRTPRIOSoft = reader.ReadUInt64();
                break;
            case "LimitRTTIME":
                reader.ReadSignature("t"u8);
                s.LimitRTTIME = reader.ReadUInt64();
                break;
            case "LimitRTTIMESoft":
                reader.ReadSignature("t"u8);
                s.LimitRTTIMESoft = reader.ReadUInt64();
                break;
            // The directory and image path entries are strings stored as received; relative and
            // absolute paths are treated alike.
            case "WorkingDirectory":
                reader.ReadSignature("s"u8);
                s.WorkingDirectory = reader.ReadString();
                break;
            case "RootDirectory":
                reader.ReadSignature("s"u8);
                s.RootDirectory = reader.ReadString();
                break;
            case "RootImage":
                reader.ReadSignature("s"u8);
                s.RootImage = reader.ReadString();
                break;
            case "RootImageOptions":
                reader.ReadSignature("a(ss)"u8);
                s.RootImageOptions = BodyReaders.Read_arssz(ref reader);
                break;
            // RootHash and RootHashSignature are "ay" byte arrays, while their Path companions are
            // strings. A hash and its path are separate properties, and both may be set by the
            // same call.
            case "RootHash":
                reader.ReadSignature("ay"u8);
                s.RootHash = reader.ReadArrayOfByte();
                break;
            case "RootHashPath":
                reader.ReadSignature("s"u8);
                s.RootHashPath = reader.ReadString();
                break;
            case "RootHashSignature":
                reader.ReadSignature("ay"u8);
                s.RootHashSignature = reader.ReadArrayOfByte();
                break;
            case "RootHashSignaturePath":
                reader.ReadSignature("s"u8);
                s.RootHashSignaturePath = reader.ReadString();
                break;
            case "RootVerity":
                reader.ReadSignature("s"u8);
                s.RootVerity = reader.ReadString();
                break;
            // Signature "a(sba(ss))" is an array of structs, each holding a string, a boolean and
            // a nested array of string pairs, read by BodyReaders.Read_arsbarsszz. Because each
            // element contains its own length-prefixed list, the helper must consume that inner
            // list fully before moving to the next element.
            case "ExtensionImages":
                reader.ReadSignature("a(sba(ss))"u8);
                s.ExtensionImages = BodyReaders.Read_arsbarsszz(ref reader);
                break;
            // MountImages has one more string before the boolean, "a(ssba(ss))", so it needs its
            // own helper. Reusing the ExtensionImages helper would read the second string as a
            // boolean.
            case "MountImages":
                reader.ReadSignature("a(ssba(ss))"u8);
                s.MountImages = BodyReaders.Read_arssbarsszz(ref reader);
                break;
            // OOMScoreAdjust is signed, so negative adjustments are kept. CoredumpFilter right
            // after it is an unsigned 64-bit value stored as raw bits.
            case "OOMScoreAdjust":
                reader.ReadSignature("i"u8);
                s.OOMScoreAdjust = reader.ReadInt32();
                break;
            case "CoredumpFilter":
                reader.ReadSignature("t"u8);
                s.CoredumpFilter = reader.ReadUInt64();
                break;
            // Nice and the scheduling class, priority and policy values are signed 32-bit numbers;
            // a received -5 is stored as -5.
            case "Nice":
                reader.ReadSignature("i"u8);
                s.Nice = reader.ReadInt32();
                break;
            case "IOSchedulingClass":
                reader.ReadSignature("i"u8);
                s.IOSchedulingClass = reader.ReadInt32();
                break;
            case "IOSchedulingPriority":
                reader.ReadSignature("i"u8);
                s.IOSchedulingPriority = reader.ReadInt32();
                break;
            case "CPUSchedulingPolicy":
                reader.ReadSignature("i"u8);
                s.CPUSchedulingPolicy = reader.ReadInt32();
                break;
            case "CPUSchedulingPriority":
                reader.ReadSignature("i"u8);
                s.CPUSchedulingPriority = reader.ReadInt32();
                break;
            // CPUAffinity is another unparsed byte array. CPUAffinityFromNUMA and the NUMA entries
            // after it are read separately, so the affinity bytes are not recomputed from the NUMA
            // mask here.
            case "CPUAffinity":
                reader.ReadSignature("ay"u8);
                s.CPUAffinity = reader.ReadArrayOfByte();
                break;
            case "CPUAffinityFromNUMA":
                reader.ReadSignature("b"u8);
                s.CPUAffinityFromNUMA = reader.ReadBool();
                break;
            case "NUMAPolicy":
                reader.ReadSignature("i"u8);
                s.NUMAPolicy = reader.ReadInt32();
                break;
            case "NUMAMask":
                reader.ReadSignature("ay"u8);
                s.NUMAMask = reader.ReadArrayOfByte();
                break;
            case "TimerSlackNSec":
                reader.ReadSignature("t"u8);
                s.TimerSlackNSec = reader.ReadUInt64();
                break;
            case "CPUSchedulingResetOnFork":
                reader.ReadSignature("b"u8);
                s.CPUSchedulingResetOnFork = reader.ReadBool();
                break;
            case "NonBlocking":
                reader.ReadSignature("b"u8);
                s.NonBlocking = reader.ReadBool();
                break;
            // The standard stream settings are strings, except StandardInputData, which is an "ay"
            // byte array kept as raw bytes. Each stream setting and its file descriptor name are
            // separate properties.
            case "StandardInput":
                reader.ReadSignature("s"u8);
                s.StandardInput = reader.ReadString();
                break;
            case "StandardInputFileDescriptorName":
                reader.ReadSignature("s"u8);
                s.StandardInputFileDescriptorName = reader.ReadString();
                break;
            case "StandardInputData":
                reader.ReadSignature("ay"u8);
                s.StandardInputData = reader.ReadArrayOfByte();
                break;
            case "StandardOutput":
                reader.ReadSignature("s"u8);
                s.StandardOutput = reader.ReadString();
                break;
            case "StandardOutputFileDescriptorName":
                reader.ReadSignature("s"u8);
                s.StandardOutputFileDescriptorName = reader.ReadString();
                break;
            case "StandardError":
                reader.ReadSignature("s"u8);
                s.StandardError = reader.ReadString();
                break;
            case "StandardErrorFileDescriptorName":
                reader.ReadSignature("s"u8);
                s.StandardErrorFileDescriptorName = reader.ReadString();
                break;
            // TTYPath is a string, and the three TTY flags after it are booleans, each stored on
            // its own.
            case "TTYPath":
                reader.ReadSignature("s"u8);
                s.TTYPath = reader.ReadString();
                break;
            case "TTYReset":
                reader.ReadSignature("b"u8);
                s.TTYReset = reader.ReadBool();
                break;
            case "TTYVHangup":
                reader.ReadSignature("b"u8);
                s.TTYVHangup = reader.ReadBool();
                break;
            case "TTYVTDisallocate":
                reader.ReadSignature("b"u8);
                s.TTYVTDisallocate = reader.ReadBool();
                break;
            // The syslog entries mix three types: priority, level and facility are signed 32-bit
            // values, the identifier is a string, and the level prefix is a boolean. Each case
            // therefore carries its own signature.
            case "SyslogPriority":
                reader.ReadSignature("i"u8);
                s.SyslogPriority = reader.ReadInt32();
                break;
            case "SyslogIdentifier":
                reader.ReadSignature("s"u8);
                s.SyslogIdentifier = reader.ReadString();
                break;
            case "SyslogLevelPrefix":
                reader.ReadSignature("b"u8);
                s.SyslogLevelPrefix = reader.ReadBool();
                break;
            case "SyslogLevel":
                reader.ReadSignature("i"u8);
                s.SyslogLevel = reader.ReadInt32();
                break;
            case "SyslogFacility":
                reader.ReadSignature("i"u8);
                s.SyslogFacility = reader.ReadInt32();
                break;
            case "LogLevelMax":
                reader.ReadSignature("i"u8);
                s.LogLevelMax = reader.ReadInt32();
                break;
            // The rate-limit interval is unsigned 64-bit and the burst is unsigned 32-bit. Because
            // they differ in width, swapping their Read calls would leave the reader at the wrong
            // offset for every later entry.
            case "LogRateLimitIntervalUSec":
                reader.ReadSignature("t"u8);
                s.LogRateLimitIntervalUSec = reader.ReadUInt64();
                break;
            case "LogRateLimitBurst":
                reader.ReadSignature("u"u8);
                s.LogRateLimitBurst = reader.ReadUInt32();
                break;
            // Signature "aay" is an array of byte arrays, read by BodyReaders.Read_aay. Each
            // element is its own byte array with its own length.
            case "LogExtraFields":
                reader.ReadSignature("aay"u8);
                s.LogExtraFields = BodyReaders.Read_aay(ref reader);
                break;
            case "LogNamespace":
                reader.ReadSignature("s"u8);
                s.LogNamespace = reader.ReadString();
                break;
            // SecureBits is signed 32-bit, and the two capability sets after it are unsigned
            // 64-bit. All three are stored as raw numbers; no bit is decoded here.
            case "SecureBits":
                reader.ReadSignature("i"u8);
                s.SecureBits = reader.ReadInt32();
                break;
            case "CapabilityBoundingSet":
                reader.ReadSignature("t"u8);
                s.CapabilityBoundingSet = reader.ReadUInt64();
                break;
            case "AmbientCapabilities":
                reader.ReadSignature("t"u8);
                s.AmbientCapabilities = reader.ReadUInt64();
                break;
            // User and Group are strings, separate from the numeric UID and GID read earlier;
            // nothing here resolves one into the other.
            case "User":
                reader.ReadSignature("s"u8);
                s.User = reader.ReadString();
                break;
            case "Group":
                reader.ReadSignature("s"u8);
                s.Group = reader.ReadString();
                break;
            case "DynamicUser":
                reader.ReadSignature("b"u8);
                s.DynamicUser = reader.ReadBool();
                break;
            case "RemoveIPC":
                reader.ReadSignature("b"u8);
                s.RemoveIPC = reader.ReadBool();
                break;
            // Signature "a(say)" is an array of structs of a string and an array of bytes, read by
            // BodyReaders.Read_arsayz. SetCredential is the only property here with that shape.
            case "SetCredential":
                reader.ReadSignature("a(say)"u8);
                s.SetCredential = BodyReaders.Read_arsayz(ref reader);
                break;
            case "LoadCredential":
                reader.ReadSignature("a(ss)"u8);
                s.LoadCredential = BodyReaders.Read_arssz(ref reader);
                break;
            // SupplementaryGroups is a plain string list, independent of Group above.
            case "SupplementaryGroups":
                reader.ReadSignature("as"u8);
                s.SupplementaryGroups = reader.ReadArrayOfString();
                break;
            case "PAMName":
                reader.ReadSignature("s"u8);
                s.PAMName = reader.ReadString();
                break;
            // The path lists from ReadWritePaths to NoExecPaths are five separate "as" entries.
            // Nothing here checks whether a path appears in more than one of them.
            case "ReadWritePaths":
                reader.ReadSignature("as"u8);
                s.ReadWritePaths = reader.ReadArrayOfString();
                break;
            case "ReadOnlyPaths":
                reader.ReadSignature("as"u8);
                s.ReadOnlyPaths = reader.ReadArrayOfString();
                break;
            case "InaccessiblePaths":
                reader.ReadSignature("as"u8);
                s.InaccessiblePaths = reader.ReadArrayOfString();
                break;
            case "ExecPaths":
                reader.ReadSignature("as"u8);
                s.ExecPaths = reader.ReadArrayOfString();
                break;
            case "NoExecPaths":
                reader.ReadSignature("as"u8);
                s.NoExecPaths = reader.ReadArrayOfString();
                break;
            // MountFlags is an unsigned 64-bit value stored as a raw number; no flag is decoded
            // here.
            case "MountFlags":
                reader.ReadSignature("t"u8);
                s.MountFlags = reader.ReadUInt64();
                break;
            // A run of boolean entries follows, each read with "b" and ReadBool and stored
            // independently. ProtectHome and ProtectSystem, in the middle of the run, are strings
            // rather than booleans and keep "s".
            case "PrivateTmp":
                reader.ReadSignature("b"u8);
                s.PrivateTmp = reader.ReadBool();
                break;
            case "PrivateDevices":
                reader.ReadSignature("b"u8);
                s.PrivateDevices = reader.ReadBool();
                break;
            case "ProtectClock":
                reader.ReadSignature("b"u8);
                s.ProtectClock = reader.ReadBool();
                break;
            case "ProtectKernelTunables":
                reader.ReadSignature("b"u8);
                s.ProtectKernelTunables = reader.ReadBool();
                break;
            case "ProtectKernelModules":
                reader.ReadSignature("b"u8);
                s.ProtectKernelModules = reader.ReadBool();
                break;
            case "ProtectKernelLogs":
                reader.ReadSignature("b"u8);
                s.ProtectKernelLogs = reader.ReadBool();
                break;
            case "ProtectControlGroups":
                reader.ReadSignature("b"u8);
                s.ProtectControlGroups = reader.ReadBool();
                break;
            case "PrivateNetwork":
                reader.ReadSignature("b"u8);
                s.PrivateNetwork = reader.ReadBool();
                break;
            case "PrivateUsers":
                reader.ReadSignature("b"u8);
                s.PrivateUsers = reader.ReadBool();
                break;
            case "PrivateMounts":
                reader.ReadSignature("b"u8);
                s.PrivateMounts = reader.ReadBool();
                break;
            case "PrivateIPC":
                reader.ReadSignature("b"u8);
                s.PrivateIPC = reader.ReadBool();
                break;
            // These two break the boolean run: their signatures are "s" and they use ReadString.
            // Copying a neighbouring boolean case here would read the wrong type.
            case "ProtectHome":
                reader.ReadSignature("s"u8);
                s.ProtectHome = reader.ReadString();
                break;
            case "ProtectSystem":
                reader.ReadSignature("s"u8);
                s.ProtectSystem = reader.ReadString();
                break;
            case "SameProcessGroup":
                reader.ReadSignature("b"u8);
                s.SameProcessGroup = reader.ReadBool();
                break;
            case "UtmpIdentifier":
                reader.ReadSignature("s"u8);
                s.UtmpIdentifier = reader.ReadString();
                break;
            case "UtmpMode":
                reader.ReadSignature("s"u8);
                s.UtmpMode = reader.ReadString();
                break;
            // Signature "(bs)" is a single struct of a boolean and a string, not an array, read by
            // BodyReaders.Read_rbsz. The SELinux, AppArmor and Smack entries all share it.
            case "SELinuxContext":
                reader.ReadSignature("(bs)"u8);
                s.SELinuxContext = BodyReaders.Read_rbsz(ref reader);
                break;
            case "AppArmorProfile":
                reader.ReadSignature("(bs)"u8);
                s.AppArmorProfile = BodyReaders.Read_rbsz(ref reader);
                break;
            case "SmackProcessLabel":
                reader.ReadSignature("(bs)"u8);
                s.SmackProcessLabel = BodyReaders.Read_rbsz(ref reader);
                break;
            case "IgnoreSIGPIPE":
                reader.ReadSignature("b"u8);
                s.IgnoreSIGPIPE = reader.ReadBool();
                break;
            case "NoNewPrivileges":
                reader.ReadSignature("b"u8);
                s.NoNewPrivileges = reader.ReadBool();
                break;
            // Signature "(bas)" is a single struct of a boolean and an array of strings, read by
            // BodyReaders.Read_rbasz. In this method it fills SystemCallFilter, SystemCallLog and
            // RestrictAddressFamilies.
            case "SystemCallFilter":
                reader.ReadSignature("(bas)"u8);
                s.SystemCallFilter = BodyReaders.Read_rbasz(ref reader);
                break;
            // SystemCallArchitectures is a bare string list and SystemCallErrorNumber a signed
            // 32-bit value. Unlike the filter above, they carry no boolean.
            case "SystemCallArchitectures":
                reader.ReadSignature("as"u8);
                s.SystemCallArchitectures = reader.ReadArrayOfString();
                break;
            case "SystemCallErrorNumber":
                reader.ReadSignature("i"u8);
                s.SystemCallErrorNumber = reader.ReadInt32();
                break;
            case "SystemCallLog":
                reader.ReadSignature("(bas)"u8);
                s.SystemCallLog = BodyReaders.Read_rbasz(ref reader);
                break;
            // Personality is a string and LockPersonality a boolean; the two are read as separate
            // entries.
            case "Personality":
                reader.ReadSignature("s"u8);
                s.Personality = reader.ReadString();
                break;
            case "LockPersonality":
                reader.ReadSignature("b"u8);
                s.LockPersonality = reader.ReadBool();
                break;
            case "RestrictAddressFamilies":
                reader.ReadSignature("(bas)"u8);
                s.RestrictAddressFamilies = BodyReaders.Read_rbasz(ref reader);
                break;
            // RuntimeDirectoryPreserve, a string, comes first. After it the directory entries come
            // in pairs: a "u" mode read with ReadUInt32 and an "as" list read with
            // ReadArrayOfString. A mode such as 493 is stored as that number; nothing converts it
            // to octal text.
            case "RuntimeDirectoryPreserve":
                reader.ReadSignature("s"u8);
                s.RuntimeDirectoryPreserve = reader.ReadString();
                break;
            case "RuntimeDirectoryMode":
                reader.ReadSignature("u"u8);
                s.RuntimeDirectoryMode = reader.ReadUInt32();
                break;
            case "RuntimeDirectory":
                reader.ReadSignature("as"u8);
                s.RuntimeDirectory = reader.ReadArrayOfString();
                break;
            case "StateDirectoryMode":
                reader.ReadSignature("u"u8);
                s.StateDirectoryMode = reader.ReadUInt32();
                break;
            case "StateDirectory":
                reader.ReadSignature("as"u8);
                s.StateDirectory = reader.ReadArrayOfString();
                break;
            case "CacheDirectoryMode":
                reader.ReadSignature("u"u8);
                s.CacheDirectoryMode = reader.ReadUInt32();
                break;
            case "CacheDirectory":
                reader.ReadSignature("as"u8);
                s.CacheDirectory = reader.ReadArrayOfString();
                break;
            case "LogsDirectoryMode":
                reader.ReadSignature("u"u8);
                s.LogsDirectoryMode = reader.ReadUInt32();
                break;
            case "LogsDirectory":
                reader.ReadSignature("as"u8);
                s.LogsDirectory = reader.ReadArrayOfString();
                break;
            case "ConfigurationDirectoryMode":
                reader.ReadSignature("u"u8);
                s.ConfigurationDirectoryMode = reader.ReadUInt32();
                break;
            case "ConfigurationDirectory":
                reader.ReadSignature("as"u8);
                s.ConfigurationDirectory = reader.ReadArrayOfString();
                break;
            // TimeoutCleanUSec sits apart from the other timeouts but is read the same way, as a
            // raw unsigned 64-bit value.
            case "TimeoutCleanUSec":
                reader.ReadSignature("t"u8);
                s.TimeoutCleanUSec = reader.ReadUInt64();
                break;
            case "MemoryDenyWriteExecute":
                reader.ReadSignature("b"u8);
                s.MemoryDenyWriteExecute = reader.ReadBool();
                break;
            case "RestrictRealtime":
                reader.ReadSignature("b"u8);
                s.RestrictRealtime = reader.ReadBool();
                break;
            case "RestrictSUIDSGID":
                reader.ReadSignature("b"u8);
                s.RestrictSUIDSGID = reader.ReadBool();
                break;
            // RestrictNamespaces is an unsigned 64-bit value, not a boolean like its neighbours,
            // so its case uses "t"; the number is stored raw.
            case "RestrictNamespaces":
                reader.ReadSignature("t"u8);
                s.RestrictNamespaces = reader.ReadUInt64();
                break;
            // Signature "a(ssbt)" is an array of structs of two strings, a boolean and an unsigned
            // 64-bit value. BodyReaders.Read_arssbtz reads it for both BindPaths and
            // BindReadOnlyPaths.
            case "BindPaths":
                reader.ReadSignature("a(ssbt)"u8);
                s.BindPaths = BodyReaders.Read_arssbtz(ref reader);
                break;
            case "BindReadOnlyPaths":
                reader.ReadSignature("a(ssbt)"u8);
                s.BindReadOnlyPaths = BodyReaders.Read_arssbtz(ref reader);
                break;
            case "TemporaryFileSystem":
                reader.ReadSignature("a(ss)"u8);
                s.TemporaryFileSystem = BodyReaders.Read_arssz(ref reader);
                break;
            case "MountAPIVFS":
                reader.ReadSignature("b"u8);
                s.MountAPIVFS = reader.ReadBool();
                break;
            // KeyringMode, ProtectProc and ProcSubset are strings; ProtectHostname after them is a
            // boolean.
            case "KeyringMode":
                reader.ReadSignature("s"u8);
                s.KeyringMode = reader.ReadString();
                break;
            case "ProtectProc":
                reader.ReadSignature("s"u8);
                s.ProtectProc = reader.ReadString();
                break;
            case "ProcSubset":
                reader.ReadSignature("s"u8);
                s.ProcSubset = reader.ReadString();
                break;
            case "ProtectHostname":
                reader.ReadSignature("b"u8);
                s.ProtectHostname = reader.ReadBool();
                break;
            // The two namespace paths are strings stored as received.
            case "NetworkNamespacePath":
                reader.ReadSignature("s"u8);
                s.NetworkNamespacePath = reader.ReadString();
                break;
            case "IPCNamespacePath":
                reader.ReadSignature("s"u8);
                s.IPCNamespacePath = reader.ReadString();
                break;
            // KillMode is a string. The three kill signals after it are signed 32-bit numbers
            // stored as received, with no check that they are valid signal numbers.
            case "KillMode":
                reader.ReadSignature("s"u8);
                s.KillMode = reader.ReadString();
                break;
            case "KillSignal":
                reader.ReadSignature("i"u8);
                s.KillSignal = reader.ReadInt32();
                break;
            case "RestartKillSignal":
                reader.ReadSignature("i"u8);
                s.RestartKillSignal = reader.ReadInt32();
                break;
            case "FinalKillSignal":
                reader.ReadSignature("i"u8);
                s.FinalKillSignal = reader.ReadInt32();
                break;
            // SendSIGKILL and SendSIGHUP are booleans. WatchdogSignal below, the last known key,
            // is again a signed 32-bit number.
            case "SendSIGKILL":
                reader.ReadSignature("b"u8);
                s.SendSIGKILL = reader.ReadBool();
                break;
            case "SendSIGHUP":
                reader.ReadSignature("b"u8);
                s.SendSIGHUP = reader.ReadBool();
                break;
            case "WatchdogSignal":
                reader.ReadSignature("i"u8);
                s.WatchdogSignal = reader.ReadInt32();
                break;
            // Any key not listed above lands here. ReadVariantValue reads the variant's signature
            // and its whole value, and the result is discarded; this keeps the reader on the next
            // entry, whereas without it the next ReadString would start inside this value.
            // Example: an entry "Foo" holding the string "x" is consumed and no property changes.
            default:
                reader.ReadVariantValue();
                break;
            }
        }

        // The list is read only when the caller says one follows, because reading a string array
        // that isn't there would consume bytes that belong to something else. When withInvalidated
        // is false, the reader stops right after the dictionary.
        if (withInvalidated)
        {
            // The trailing list is a plain array of strings, so the array start uses
            // DBusType.String. invalidated is the end marker HasNext checks, as sa was for the
            // dictionary. An empty list sets no bits.
            var invalidated = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(invalidated))
            {
                // Each name is read and matched against the same names the dictionary switch
                // knows. There is no default branch, so an unknown name, already consumed by
                // ReadString, is simply dropped and sets no bit. The list holds names only, so no
                // value is read here.
                switch (reader.ReadString())
                {
                // Every case passes the same ServiceProperty member to FlagIndex and FlagMask.
                // FlagIndex picks the element of __invalidated to update, and FlagMask gives the
                // bits to set in it. Passing different members to the two calls would mark the
                // wrong property.
                case "Type":
                    // The |= sets this property's bits and leaves every other bit in that element
                    // alone. So the order of names doesn't matter, and a name listed twice has the
                    // same effect as once. Example: a list of "Type" and "Result" sets the bits
                    // for those two properties and no others.
                    s.__invalidated[FlagIndex(ServiceProperty.Type)] |= FlagMask(ServiceProperty.Type);
                    break;
                case "Restart":
                    s.__invalidated[FlagIndex(ServiceProperty.Restart)] |= FlagMask(ServiceProperty.Restart);
                    break;
                case "PIDFile":
                    s.__invalidated[FlagIndex(ServiceProperty.PIDFile)] |= FlagMask(ServiceProperty.PIDFile);
                    break;
                case "NotifyAccess":
                    s.__invalidated[FlagIndex(ServiceProperty.NotifyAccess)] |= FlagMask(ServiceProperty.NotifyAccess);
                    break;
                case "RestartUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.RestartUSec)] |= FlagMask(ServiceProperty.RestartUSec);
                    break;
                case "TimeoutStartUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutStartUSec)] |= FlagMask(ServiceProperty.TimeoutStartUSec);
                    break;
                case "TimeoutStopUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutStopUSec)] |= FlagMask(ServiceProperty.TimeoutStopUSec);
                    break;
                case "TimeoutAbortUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutAbortUSec)] |= FlagMask(ServiceProperty.TimeoutAbortUSec);
                    break;
                case "TimeoutStartFailureMode":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutStartFailureMode)] |= FlagMask(ServiceProperty.TimeoutStartFailureMode);
                    break;
                case "TimeoutStopFailureMode":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutStopFailureMode)] |= FlagMask(ServiceProperty.TimeoutStopFailureMode);
                    break;
                case "RuntimeMaxUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.RuntimeMaxUSec)] |= FlagMask(ServiceProperty.RuntimeMaxUSec);
                    break;
                case "WatchdogUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.WatchdogUSec)] |= FlagMask(ServiceProperty.WatchdogUSec);
                    break;
                case "WatchdogTimestamp":
                    s.__invalidated[FlagIndex(ServiceProperty.WatchdogTimestamp)] |= FlagMask(ServiceProperty.WatchdogTimestamp);
                    break;
                case "WatchdogTimestampMonotonic":
                    s.__invalidated[FlagIndex(ServiceProperty.WatchdogTimestampMonotonic)] |= FlagMask(ServiceProperty.WatchdogTimestampMonotonic);
                    break;
                case "RootDirectoryStartOnly":
                    s.__invalidated[FlagIndex(ServiceProperty.RootDirectoryStartOnly)] |= FlagMask(ServiceProperty.RootDirectoryStartOnly);
                    break;
                case "RemainAfterExit":
                    s.__invalidated[FlagIndex(ServiceProperty.RemainAfterExit)] |= FlagMask(ServiceProperty.RemainAfterExit);
                    break;
                case "GuessMainPID":
                    s.__invalidated[FlagIndex(ServiceProperty.GuessMainPID)] |= FlagMask(ServiceProperty.GuessMainPID);
                    break;
                case "RestartPreventExitStatus":
                    s.__invalidated[FlagIndex(ServiceProperty.RestartPreventExitStatus)] |= FlagMask(ServiceProperty.RestartPreventExitStatus);
                    break;
                case "RestartForceExitStatus":
                    s.__invalidated[FlagIndex(ServiceProperty.RestartForceExitStatus)] |= FlagMask(ServiceProperty.RestartForceExitStatus);
                    break;
                case "SuccessExitStatus":
                    s.__invalidated[FlagIndex(ServiceProperty.SuccessExitStatus)] |= FlagMask(ServiceProperty.SuccessExitStatus);
                    break;
                case "MainPID":
                    // A name can appear both in the dictionary and in this list. The property then
                    // has its value assigned above and its bit set here; this method does nothing
                    // to reconcile the two.
                    s.__invalidated[FlagIndex(ServiceProperty.MainPID)] |= FlagMask(ServiceProperty.MainPID);
                    break;
                case "ControlPID":
                    s.__invalidated[FlagIndex(ServiceProperty.ControlPID)] |= FlagMask(ServiceProperty.ControlPID);
                    break;
                case "BusName":
                    s.__invalidated[FlagIndex(ServiceProperty.BusName)] |= FlagMask(ServiceProperty.BusName);
                    break;
                case "FileDescriptorStoreMax":
                    s.__invalidated[FlagIndex(ServiceProperty.FileDescriptorStoreMax)] |= FlagMask(ServiceProperty.FileDescriptorStoreMax);
                    break;
                case "NFileDescriptorStore":
                    s.__invalidated[FlagIndex(ServiceProperty.NFileDescriptorStore)] |= FlagMask(ServiceProperty.NFileDescriptorStore);
                    break;
                case "StatusText":
                    s.__invalidated[FlagIndex(ServiceProperty.StatusText)] |= FlagMask(ServiceProperty.StatusText);
                    break;
                case "StatusErrno":
                    s.__invalidated[FlagIndex(ServiceProperty.StatusErrno)] |= FlagMask(ServiceProperty.StatusErrno);
                    break;
                case "Result":
                    s.__invalidated[FlagIndex(ServiceProperty.Result)] |= FlagMask(ServiceProperty.Result);
                    break;
                case "ReloadResult":
                    s.__invalidated[FlagIndex(ServiceProperty.ReloadResult)] |= FlagMask(ServiceProperty.ReloadResult);
                    break;
                case "CleanResult":
                    s.__invalidated[FlagIndex(ServiceProperty.CleanResult)] |= FlagMask(ServiceProperty.CleanResult);
                    break;
                case "USBFunctionDescriptors":
                    s.__invalidated[FlagIndex(ServiceProperty.USBFunctionDescriptors)] |= FlagMask(ServiceProperty.USBFunctionDescriptors);
                    break;
                case "USBFunctionStrings":
                    s.__invalidated[FlagIndex(ServiceProperty.USBFunctionStrings)] |= FlagMask(ServiceProperty.USBFunctionStrings);
                    break;
                case "UID":
                    s.__invalidated[FlagIndex(ServiceProperty.UID)] |= FlagMask(ServiceProperty.UID);
                    break;
                case "GID":
                    s.__invalidated[FlagIndex(ServiceProperty.GID)] |= FlagMask(ServiceProperty.GID);
                    break;
                case "NRestarts":
                    s.__invalidated[FlagIndex(ServiceProperty.NRestarts)] |= FlagMask(ServiceProperty.NRestarts);
                    break;
                case "OOMPolicy":
                    s.__invalidated[FlagIndex(ServiceProperty.OOMPolicy)] |= FlagMask(ServiceProperty.OOMPolicy);
                    break;
                case "ExecMainStartTimestamp":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainStartTimestamp)] |= FlagMask(ServiceProperty.ExecMainStartTimestamp);
                    break;
                case "ExecMainStartTimestampMonotonic":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainStartTimestampMonotonic)] |= FlagMask(ServiceProperty.ExecMainStartTimestampMonotonic);
                    break;
                case "ExecMainExitTimestamp":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainExitTimestamp)] |= FlagMask(ServiceProperty.ExecMainExitTimestamp);
                    break;
                case "ExecMainExitTimestampMonotonic":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainExitTimestampMonotonic)] |= FlagMask(ServiceProperty.ExecMainExitTimestampMonotonic);
                    break;
                case "ExecMainPID":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainPID)] |= FlagMask(ServiceProperty.ExecMainPID);
                    break;
                case "ExecMainCode":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainCode)] |= FlagMask(ServiceProperty.ExecMainCode);
                    break;
                case "ExecMainStatus":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecMainStatus)] |= FlagMask(ServiceProperty.ExecMainStatus);
                    break;
                case "ExecCondition":
                    // The plain and Ex forms of a command list have separate ServiceProperty
                    // members, so invalidating one leaves the other's bit untouched.
                    s.__invalidated[FlagIndex(ServiceProperty.ExecCondition)] |= FlagMask(ServiceProperty.ExecCondition);
                    break;
                case "ExecConditionEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecConditionEx)] |= FlagMask(ServiceProperty.ExecConditionEx);
                    break;
                case "ExecStartPre":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStartPre)] |= FlagMask(ServiceProperty.ExecStartPre);
                    break;
                case "ExecStartPreEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStartPreEx)] |= FlagMask(ServiceProperty.ExecStartPreEx);
                    break;
                case "ExecStart":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStart)] |= FlagMask(ServiceProperty.ExecStart);
                    break;
                case "ExecStartEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStartEx)] |= FlagMask(ServiceProperty.ExecStartEx);
                    break;
                case "ExecStartPost":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStartPost)] |= FlagMask(ServiceProperty.ExecStartPost);
                    break;
                case "ExecStartPostEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStartPostEx)] |= FlagMask(ServiceProperty.ExecStartPostEx);
                    break;
                case "ExecReload":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecReload)] |= FlagMask(ServiceProperty.ExecReload);
                    break;
                case "ExecReloadEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecReloadEx)] |= FlagMask(ServiceProperty.ExecReloadEx);
                    break;
                case "ExecStop":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStop)] |= FlagMask(ServiceProperty.ExecStop);
                    break;
                case "ExecStopEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStopEx)] |= FlagMask(ServiceProperty.ExecStopEx);
                    break;
                case "ExecStopPost":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStopPost)] |= FlagMask(ServiceProperty.ExecStopPost);
                    break;
                case "ExecStopPostEx":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecStopPostEx)] |= FlagMask(ServiceProperty.ExecStopPostEx);
                    break;
                case "Slice":
                    s.__invalidated[FlagIndex(ServiceProperty.Slice)] |= FlagMask(ServiceProperty.Slice);
                    break;
                case "ControlGroup":
                    s.__invalidated[FlagIndex(ServiceProperty.ControlGroup)] |= FlagMask(ServiceProperty.ControlGroup);
                    break;
                case "MemoryCurrent":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryCurrent)] |= FlagMask(ServiceProperty.MemoryCurrent);
                    break;
                case "MemoryAvailable":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryAvailable)] |= FlagMask(ServiceProperty.MemoryAvailable);
                    break;
                case "CPUUsageNSec":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUUsageNSec)] |= FlagMask(ServiceProperty.CPUUsageNSec);
                    break;
                case "EffectiveCPUs":
                    s.__invalidated[FlagIndex(ServiceProperty.EffectiveCPUs)] |= FlagMask(ServiceProperty.EffectiveCPUs);
                    break;
                case "EffectiveMemoryNodes":
                    s.__invalidated[FlagIndex(ServiceProperty.EffectiveMemoryNodes)] |= FlagMask(ServiceProperty.EffectiveMemoryNodes);
                    break;
                case "TasksCurrent":
                    s.__invalidated[FlagIndex(ServiceProperty.TasksCurrent)] |= FlagMask(ServiceProperty.TasksCurrent);
                    break;
                case "IPIngressBytes":
                    s.__invalidated[FlagIndex(ServiceProperty.IPIngressBytes)] |= FlagMask(ServiceProperty.IPIngressBytes);
                    break;
                case "IPIngressPackets":
                    s.__invalidated[FlagIndex(ServiceProperty.IPIngressPackets)] |= FlagMask(ServiceProperty.IPIngressPackets);
                    break;
                case "IPEgressBytes":
                    s.__invalidated[FlagIndex(ServiceProperty.IPEgressBytes)] |= FlagMask(ServiceProperty.IPEgressBytes);
                    break;
                case "IPEgressPackets":
                    s.__invalidated[FlagIndex(ServiceProperty.IPEgressPackets)] |= FlagMask(ServiceProperty.IPEgressPackets);
                    break;
                case "IOReadBytes":
                    s.__invalidated[FlagIndex(ServiceProperty.IOReadBytes)] |= FlagMask(ServiceProperty.IOReadBytes);
                    break;
                case "IOReadOperations":
                    s.__invalidated[FlagIndex(ServiceProperty.IOReadOperations)] |= FlagMask(ServiceProperty.IOReadOperations);
                    break;
                case "IOWriteBytes":
                    s.__invalidated[FlagIndex(ServiceProperty.IOWriteBytes)] |= FlagMask(ServiceProperty.IOWriteBytes);
                    break;
                case "IOWriteOperations":
                    s.__invalidated[FlagIndex(ServiceProperty.IOWriteOperations)] |= FlagMask(ServiceProperty.IOWriteOperations);
                    break;
                case "Delegate":
                    s.__invalidated[FlagIndex(ServiceProperty.Delegate)] |= FlagMask(ServiceProperty.Delegate);
                    break;
                case "DelegateControllers":
                    s.__invalidated[FlagIndex(ServiceProperty.DelegateControllers)] |= FlagMask(ServiceProperty.DelegateControllers);
                    break;
                case "CPUAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUAccounting)] |= FlagMask(ServiceProperty.CPUAccounting);
                    break;
                case "CPUWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUWeight)] |= FlagMask(ServiceProperty.CPUWeight);
                    break;
                case "StartupCPUWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.StartupCPUWeight)] |= FlagMask(ServiceProperty.StartupCPUWeight);
                    break;
                case "CPUShares":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUShares)] |= FlagMask(ServiceProperty.CPUShares);
                    break;
                case "StartupCPUShares":
                    s.__invalidated[FlagIndex(ServiceProperty.StartupCPUShares)] |= FlagMask(ServiceProperty.StartupCPUShares);
                    break;
                case "CPUQuotaPerSecUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUQuotaPerSecUSec)] |= FlagMask(ServiceProperty.CPUQuotaPerSecUSec);
                    break;
                case "CPUQuotaPeriodUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUQuotaPeriodUSec)] |= FlagMask(ServiceProperty.CPUQuotaPeriodUSec);
                    break;
                case "AllowedCPUs":
                    s.__invalidated[FlagIndex(ServiceProperty.AllowedCPUs)] |= FlagMask(ServiceProperty.AllowedCPUs);
                    break;
                case "AllowedMemoryNodes":
                    s.__invalidated[FlagIndex(ServiceProperty.AllowedMemoryNodes)] |= FlagMask(ServiceProperty.AllowedMemoryNodes);
                    break;
                case "IOAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.IOAccounting)] |= FlagMask(ServiceProperty.IOAccounting);
                    break;
                case "IOWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.IOWeight)] |= FlagMask(ServiceProperty.IOWeight);
                    break;
                case "StartupIOWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.StartupIOWeight)] |= FlagMask(ServiceProperty.StartupIOWeight);
                    break;
                case "IODeviceWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.IODeviceWeight)] |= FlagMask(ServiceProperty.IODeviceWeight);
                    break;
                case "IOReadBandwidthMax":
                    s.__invalidated[FlagIndex(ServiceProperty.IOReadBandwidthMax)] |= FlagMask(ServiceProperty.IOReadBandwidthMax);
                    break;
                case "IOWriteBandwidthMax":
                    s.__invalidated[FlagIndex(ServiceProperty.IOWriteBandwidthMax)] |= FlagMask(ServiceProperty.IOWriteBandwidthMax);
                    break;
                case "IOReadIOPSMax":
                    s.__invalidated[FlagIndex(ServiceProperty.IOReadIOPSMax)] |= FlagMask(ServiceProperty.IOReadIOPSMax);
                    break;
                case "IOWriteIOPSMax":
                    s.__invalidated[FlagIndex(ServiceProperty.IOWriteIOPSMax)] |= FlagMask(ServiceProperty.IOWriteIOPSMax);
                    break;
                case "IODeviceLatencyTargetUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.IODeviceLatencyTargetUSec)] |= FlagMask(ServiceProperty.IODeviceLatencyTargetUSec);
                    break;
                case "BlockIOAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.BlockIOAccounting)] |= FlagMask(ServiceProperty.BlockIOAccounting);
                    break;
                case "BlockIOWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.BlockIOWeight)] |= FlagMask(ServiceProperty.BlockIOWeight);
                    break;
                case "StartupBlockIOWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.StartupBlockIOWeight)] |= FlagMask(ServiceProperty.StartupBlockIOWeight);
                    break;
                case "BlockIODeviceWeight":
                    s.__invalidated[FlagIndex(ServiceProperty.BlockIODeviceWeight)] |= FlagMask(ServiceProperty.BlockIODeviceWeight);
                    break;
                case "BlockIOReadBandwidth":
                    s.__invalidated[FlagIndex(ServiceProperty.BlockIOReadBandwidth)] |= FlagMask(ServiceProperty.BlockIOReadBandwidth);
                    break;
                case "BlockIOWriteBandwidth":
                    s.__invalidated[FlagIndex(ServiceProperty.BlockIOWriteBandwidth)] |= FlagMask(ServiceProperty.BlockIOWriteBandwidth);
                    break;
                case "MemoryAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryAccounting)] |= FlagMask(ServiceProperty.MemoryAccounting);
                    break;
                case "DefaultMemoryLow":
                    s.__invalidated[FlagIndex(ServiceProperty.DefaultMemoryLow)] |= FlagMask(ServiceProperty.DefaultMemoryLow);
                    break;
                case "DefaultMemoryMin":
                    s.__invalidated[FlagIndex(ServiceProperty.DefaultMemoryMin)] |= FlagMask(ServiceProperty.DefaultMemoryMin);
                    break;
                case "MemoryMin":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryMin)] |= FlagMask(ServiceProperty.MemoryMin);
                    break;
                case "MemoryLow":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryLow)] |= FlagMask(ServiceProperty.MemoryLow);
                    break;
                case "MemoryHigh":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryHigh)] |= FlagMask(ServiceProperty.MemoryHigh);
                    break;
                case "MemoryMax":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryMax)] |= FlagMask(ServiceProperty.MemoryMax);
                    break;
                case "MemorySwapMax":
                    s.__invalidated[FlagIndex(ServiceProperty.MemorySwapMax)] |= FlagMask(ServiceProperty.MemorySwapMax);
                    break;
                case "MemoryLimit":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryLimit)] |= FlagMask(ServiceProperty.MemoryLimit);
                    break;
                case "DevicePolicy":
                    s.__invalidated[FlagIndex(ServiceProperty.DevicePolicy)] |= FlagMask(ServiceProperty.DevicePolicy);
                    break;
                case "DeviceAllow":
                    s.__invalidated[FlagIndex(ServiceProperty.DeviceAllow)] |= FlagMask(ServiceProperty.DeviceAllow);
                    break;
                case "TasksAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.TasksAccounting)] |= FlagMask(ServiceProperty.TasksAccounting);
                    break;
                case "TasksMax":
                    s.__invalidated[FlagIndex(ServiceProperty.TasksMax)] |= FlagMask(ServiceProperty.TasksMax);
                    break;
                case "IPAccounting":
                    s.__invalidated[FlagIndex(ServiceProperty.IPAccounting)] |= FlagMask(ServiceProperty.IPAccounting);
                    break;
                case "IPAddressAllow":
                    s.__invalidated[FlagIndex(ServiceProperty.IPAddressAllow)] |= FlagMask(ServiceProperty.IPAddressAllow);
                    break;
                case "IPAddressDeny":
                    s.__invalidated[FlagIndex(ServiceProperty.IPAddressDeny)] |= FlagMask(ServiceProperty.IPAddressDeny);
                    break;
                case "IPIngressFilterPath":
                    s.__invalidated[FlagIndex(ServiceProperty.IPIngressFilterPath)] |= FlagMask(ServiceProperty.IPIngressFilterPath);
                    break;
                case "IPEgressFilterPath":
                    s.__invalidated[FlagIndex(ServiceProperty.IPEgressFilterPath)] |= FlagMask(ServiceProperty.IPEgressFilterPath);
                    break;
                case "DisableControllers":
                    s.__invalidated[FlagIndex(ServiceProperty.DisableControllers)] |= FlagMask(ServiceProperty.DisableControllers);
                    break;
                case "ManagedOOMSwap":
                    s.__invalidated[FlagIndex(ServiceProperty.ManagedOOMSwap)] |= FlagMask(ServiceProperty.ManagedOOMSwap);
                    break;
                case "ManagedOOMMemoryPressure":
                    s.__invalidated[FlagIndex(ServiceProperty.ManagedOOMMemoryPressure)] |= FlagMask(ServiceProperty.ManagedOOMMemoryPressure);
                    break;
                case "ManagedOOMMemoryPressureLimit":
                    s.__invalidated[FlagIndex(ServiceProperty.ManagedOOMMemoryPressureLimit)] |= FlagMask(ServiceProperty.ManagedOOMMemoryPressureLimit);
                    break;
                case "ManagedOOMPreference":
                    s.__invalidated[FlagIndex(ServiceProperty.ManagedOOMPreference)] |= FlagMask(ServiceProperty.ManagedOOMPreference);
                    break;
                case "BPFProgram":
                    s.__invalidated[FlagIndex(ServiceProperty.BPFProgram)] |= FlagMask(ServiceProperty.BPFProgram);
                    break;
                case "SocketBindAllow":
                    s.__invalidated[FlagIndex(ServiceProperty.SocketBindAllow)] |= FlagMask(ServiceProperty.SocketBindAllow);
                    break;
                case "SocketBindDeny":
                    s.__invalidated[FlagIndex(ServiceProperty.SocketBindDeny)] |= FlagMask(ServiceProperty.SocketBindDeny);
                    break;
                case "Environment":
                    s.__invalidated[FlagIndex(ServiceProperty.Environment)] |= FlagMask(ServiceProperty.Environment);
                    break;
                case "EnvironmentFiles":
                    s.__invalidated[FlagIndex(ServiceProperty.EnvironmentFiles)] |= FlagMask(ServiceProperty.EnvironmentFiles);
                    break;
                case "PassEnvironment":
                    s.__invalidated[FlagIndex(ServiceProperty.PassEnvironment)] |= FlagMask(ServiceProperty.PassEnvironment);
                    break;
                case "UnsetEnvironment":
                    s.__invalidated[FlagIndex(ServiceProperty.UnsetEnvironment)] |= FlagMask(ServiceProperty.UnsetEnvironment);
                    break;
                case "UMask":
                    s.__invalidated[FlagIndex(ServiceProperty.UMask)] |= FlagMask(ServiceProperty.UMask);
                    break;
                // Hard and Soft limits likewise have separate members; invalidating LimitCPU does
                // not mark LimitCPUSoft.
                case "LimitCPU":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitCPU)] |= FlagMask(ServiceProperty.LimitCPU);
                    break;
                case "LimitCPUSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitCPUSoft)] |= FlagMask(ServiceProperty.LimitCPUSoft);
                    break;
                case "LimitFSIZE":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitFSIZE)] |= FlagMask(ServiceProperty.LimitFSIZE);
                    break;
                case "LimitFSIZESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitFSIZESoft)] |= FlagMask(ServiceProperty.LimitFSIZESoft);
                    break;
                case "LimitDATA":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitDATA)] |= FlagMask(ServiceProperty.LimitDATA);
                    break;
                case "LimitDATASoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitDATASoft)] |= FlagMask(ServiceProperty.LimitDATASoft);
                    break;
                case "LimitSTACK":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitSTACK)] |= FlagMask(ServiceProperty.LimitSTACK);
                    break;
                case "LimitSTACKSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitSTACKSoft)] |= FlagMask(ServiceProperty.LimitSTACKSoft);
                    break;
                case "LimitCORE":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitCORE)] |= FlagMask(ServiceProperty.LimitCORE);
                    break;
                case "LimitCORESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitCORESoft)] |= FlagMask(ServiceProperty.LimitCORESoft);
                    break;
                case "LimitRSS":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRSS)] |= FlagMask(ServiceProperty.LimitRSS);
                    break;
                case "LimitRSSSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRSSSoft)] |= FlagMask(ServiceProperty.LimitRSSSoft);
                    break;
                case "LimitNOFILE":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNOFILE)] |= FlagMask(ServiceProperty.LimitNOFILE);
                    break;
                case "LimitNOFILESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNOFILESoft)] |= FlagMask(ServiceProperty.LimitNOFILESoft);
                    break;
                case "LimitAS":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitAS)] |= FlagMask(ServiceProperty.LimitAS);
                    break;
                case "LimitASSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitASSoft)] |= FlagMask(ServiceProperty.LimitASSoft);
                    break;
                case "LimitNPROC":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNPROC)] |= FlagMask(ServiceProperty.LimitNPROC);
                    break;
                case "LimitNPROCSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNPROCSoft)] |= FlagMask(ServiceProperty.LimitNPROCSoft);
                    break;
                case "LimitMEMLOCK":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitMEMLOCK)] |= FlagMask(ServiceProperty.LimitMEMLOCK);
                    break;
                case "LimitMEMLOCKSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitMEMLOCKSoft)] |= FlagMask(ServiceProperty.LimitMEMLOCKSoft);
                    break;
                case "LimitLOCKS":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitLOCKS)] |= FlagMask(ServiceProperty.LimitLOCKS);
                    break;
                case "LimitLOCKSSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitLOCKSSoft)] |= FlagMask(ServiceProperty.LimitLOCKSSoft);
                    break;
                case "LimitSIGPENDING":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitSIGPENDING)] |= FlagMask(ServiceProperty.LimitSIGPENDING);
                    break;
                case "LimitSIGPENDINGSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitSIGPENDINGSoft)] |= FlagMask(ServiceProperty.LimitSIGPENDINGSoft);
                    break;
                case "LimitMSGQUEUE":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitMSGQUEUE)] |= FlagMask(ServiceProperty.LimitMSGQUEUE);
                    break;
                case "LimitMSGQUEUESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitMSGQUEUESoft)] |= FlagMask(ServiceProperty.LimitMSGQUEUESoft);
                    break;
                case "LimitNICE":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNICE)] |= FlagMask(ServiceProperty.LimitNICE);
                    break;
                case "LimitNICESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitNICESoft)] |= FlagMask(ServiceProperty.LimitNICESoft);
                    break;
                case "LimitRTPRIO":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRTPRIO)] |= FlagMask(ServiceProperty.LimitRTPRIO);
                    break;
                case "LimitRTPRIOSoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRTPRIOSoft)] |= FlagMask(ServiceProperty.LimitRTPRIOSoft);
                    break;
                case "LimitRTTIME":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRTTIME)] |= FlagMask(ServiceProperty.LimitRTTIME);
                    break;
                case "LimitRTTIMESoft":
                    s.__invalidated[FlagIndex(ServiceProperty.LimitRTTIMESoft)] |= FlagMask(ServiceProperty.LimitRTTIMESoft);
                    break;
                case "WorkingDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.WorkingDirectory)] |= FlagMask(ServiceProperty.WorkingDirectory);
                    break;
                case "RootDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.RootDirectory)] |= FlagMask(ServiceProperty.RootDirectory);
                    break;
                case "RootImage":
                    s.__invalidated[FlagIndex(ServiceProperty.RootImage)] |= FlagMask(ServiceProperty.RootImage);
                    break;
                case "RootImageOptions":
                    s.__invalidated[FlagIndex(ServiceProperty.RootImageOptions)] |= FlagMask(ServiceProperty.RootImageOptions);
                    break;
                case "RootHash":
                    s.__invalidated[FlagIndex(ServiceProperty.RootHash)] |= FlagMask(ServiceProperty.RootHash);
                    break;
                case "RootHashPath":
                    s.__invalidated[FlagIndex(ServiceProperty.RootHashPath)] |= FlagMask(ServiceProperty.RootHashPath);
                    break;
                case "RootHashSignature":
                    s.__invalidated[FlagIndex(ServiceProperty.RootHashSignature)] |= FlagMask(ServiceProperty.RootHashSignature);
                    break;
                case "RootHashSignaturePath":
                    s.__invalidated[FlagIndex(ServiceProperty.RootHashSignaturePath)] |= FlagMask(ServiceProperty.RootHashSignaturePath);
                    break;
                case "RootVerity":
                    s.__invalidated[FlagIndex(ServiceProperty.RootVerity)] |= FlagMask(ServiceProperty.RootVerity);
                    break;
                case "ExtensionImages":
                    s.__invalidated[FlagIndex(ServiceProperty.ExtensionImages)] |= FlagMask(ServiceProperty.ExtensionImages);
                    break;
                case "MountImages":
                    s.__invalidated[FlagIndex(ServiceProperty.MountImages)] |= FlagMask(ServiceProperty.MountImages);
                    break;
                case "OOMScoreAdjust":
                    s.__invalidated[FlagIndex(ServiceProperty.OOMScoreAdjust)] |= FlagMask(ServiceProperty.OOMScoreAdjust);
                    break;
                case "CoredumpFilter":
                    s.__invalidated[FlagIndex(ServiceProperty.CoredumpFilter)] |= FlagMask(ServiceProperty.CoredumpFilter);
                    break;
                case "Nice":
                    s.__invalidated[FlagIndex(ServiceProperty.Nice)] |= FlagMask(ServiceProperty.Nice);
                    break;
                case "IOSchedulingClass":
                    s.__invalidated[FlagIndex(ServiceProperty.IOSchedulingClass)] |= FlagMask(ServiceProperty.IOSchedulingClass);
                    break;
                case "IOSchedulingPriority":
                    s.__invalidated[FlagIndex(ServiceProperty.IOSchedulingPriority)] |= FlagMask(ServiceProperty.IOSchedulingPriority);
                    break;
                case "CPUSchedulingPolicy":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUSchedulingPolicy)] |= FlagMask(ServiceProperty.CPUSchedulingPolicy);
                    break;
                case "CPUSchedulingPriority":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUSchedulingPriority)] |= FlagMask(ServiceProperty.CPUSchedulingPriority);
                    break;
                case "CPUAffinity":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUAffinity)] |= FlagMask(ServiceProperty.CPUAffinity);
                    break;
                case "CPUAffinityFromNUMA":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUAffinityFromNUMA)] |= FlagMask(ServiceProperty.CPUAffinityFromNUMA);
                    break;
                case "NUMAPolicy":
                    s.__invalidated[FlagIndex(ServiceProperty.NUMAPolicy)] |= FlagMask(ServiceProperty.NUMAPolicy);
                    break;
                case "NUMAMask":
                    s.__invalidated[FlagIndex(ServiceProperty.NUMAMask)] |= FlagMask(ServiceProperty.NUMAMask);
                    break;
                case "TimerSlackNSec":
                    s.__invalidated[FlagIndex(ServiceProperty.TimerSlackNSec)] |= FlagMask(ServiceProperty.TimerSlackNSec);
                    break;
                case "CPUSchedulingResetOnFork":
                    s.__invalidated[FlagIndex(ServiceProperty.CPUSchedulingResetOnFork)] |= FlagMask(ServiceProperty.CPUSchedulingResetOnFork);
                    break;
                case "NonBlocking":
                    s.__invalidated[FlagIndex(ServiceProperty.NonBlocking)] |= FlagMask(ServiceProperty.NonBlocking);
                    break;
                case "StandardInput":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardInput)] |= FlagMask(ServiceProperty.StandardInput);
                    break;
                case "StandardInputFileDescriptorName":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardInputFileDescriptorName)] |= FlagMask(ServiceProperty.StandardInputFileDescriptorName);
                    break;
                case "StandardInputData":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardInputData)] |= FlagMask(ServiceProperty.StandardInputData);
                    break;
                case "StandardOutput":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardOutput)] |= FlagMask(ServiceProperty.StandardOutput);
                    break;
                case "StandardOutputFileDescriptorName":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardOutputFileDescriptorName)] |= FlagMask(ServiceProperty.StandardOutputFileDescriptorName);
                    break;
                case "StandardError":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardError)] |= FlagMask(ServiceProperty.StandardError);
                    break;
                case "StandardErrorFileDescriptorName":
                    s.__invalidated[FlagIndex(ServiceProperty.StandardErrorFileDescriptorName)] |= FlagMask(ServiceProperty.StandardErrorFileDescriptorName);
                    break;
                case "TTYPath":
                    s.__invalidated[FlagIndex(ServiceProperty.TTYPath)] |= FlagMask(ServiceProperty.TTYPath);
                    break;
                case "TTYReset":
                    s.__invalidated[FlagIndex(ServiceProperty.TTYReset)] |= FlagMask(ServiceProperty.TTYReset);
                    break;
                case "TTYVHangup":
                    s.__invalidated[FlagIndex(ServiceProperty.TTYVHangup)] |= FlagMask(ServiceProperty.TTYVHangup);
                    break;
                case "TTYVTDisallocate":
                    s.__invalidated[FlagIndex(ServiceProperty.TTYVTDisallocate)] |= FlagMask(ServiceProperty.TTYVTDisallocate);
                    break;
                case "SyslogPriority":
                    s.__invalidated[FlagIndex(ServiceProperty.SyslogPriority)] |= FlagMask(ServiceProperty.SyslogPriority);
                    break;
                case "SyslogIdentifier":
                    s.__invalidated[FlagIndex(ServiceProperty.SyslogIdentifier)] |= FlagMask(ServiceProperty.SyslogIdentifier);
                    break;
                case "SyslogLevelPrefix":
                    s.__invalidated[FlagIndex(ServiceProperty.SyslogLevelPrefix)] |= FlagMask(ServiceProperty.SyslogLevelPrefix);
                    break;
                case "SyslogLevel":
                    s.__invalidated[FlagIndex(ServiceProperty.SyslogLevel)] |= FlagMask(ServiceProperty.SyslogLevel);
                    break;
                case "SyslogFacility":
                    s.__invalidated[FlagIndex(ServiceProperty.SyslogFacility)] |= FlagMask(ServiceProperty.SyslogFacility);
                    break;
                case "LogLevelMax":
                    s.__invalidated[FlagIndex(ServiceProperty.LogLevelMax)] |= FlagMask(ServiceProperty.LogLevelMax);
                    break;
                case "LogRateLimitIntervalUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.LogRateLimitIntervalUSec)] |= FlagMask(ServiceProperty.LogRateLimitIntervalUSec);
                    break;
                case "LogRateLimitBurst":
                    s.__invalidated[FlagIndex(ServiceProperty.LogRateLimitBurst)] |= FlagMask(ServiceProperty.LogRateLimitBurst);
                    break;
                case "LogExtraFields":
                    s.__invalidated[FlagIndex(ServiceProperty.LogExtraFields)] |= FlagMask(ServiceProperty.LogExtraFields);
                    break;
                case "LogNamespace":
                    s.__invalidated[FlagIndex(ServiceProperty.LogNamespace)] |= FlagMask(ServiceProperty.LogNamespace);
                    break;
                case "SecureBits":
                    s.__invalidated[FlagIndex(ServiceProperty.SecureBits)] |= FlagMask(ServiceProperty.SecureBits);
                    break;
                case "CapabilityBoundingSet":
                    s.__invalidated[FlagIndex(ServiceProperty.CapabilityBoundingSet)] |= FlagMask(ServiceProperty.CapabilityBoundingSet);
                    break;
                case "AmbientCapabilities":
                    s.__invalidated[FlagIndex(ServiceProperty.AmbientCapabilities)] |= FlagMask(ServiceProperty.AmbientCapabilities);
                    break;
                // Marking User does not mark UID, and marking Group does not mark GID, because the
                // names and the numbers are separate members.
                case "User":
                    s.__invalidated[FlagIndex(ServiceProperty.User)] |= FlagMask(ServiceProperty.User);
                    break;
                case "Group":
                    s.__invalidated[FlagIndex(ServiceProperty.Group)] |= FlagMask(ServiceProperty.Group);
                    break;
                case "DynamicUser":
                    s.__invalidated[FlagIndex(ServiceProperty.DynamicUser)] |= FlagMask(ServiceProperty.DynamicUser);
                    break;
                case "RemoveIPC":
                    s.__invalidated[FlagIndex(ServiceProperty.RemoveIPC)] |= FlagMask(ServiceProperty.RemoveIPC);
                    break;
                case "SetCredential":
                    s.__invalidated[FlagIndex(ServiceProperty.SetCredential)] |= FlagMask(ServiceProperty.SetCredential);
                    break;
                case "LoadCredential":
                    s.__invalidated[FlagIndex(ServiceProperty.LoadCredential)] |= FlagMask(ServiceProperty.LoadCredential);
                    break;
                case "SupplementaryGroups":
                    s.__invalidated[FlagIndex(ServiceProperty.SupplementaryGroups)] |= FlagMask(ServiceProperty.SupplementaryGroups);
                    break;
                case "PAMName":
                    s.__invalidated[FlagIndex(ServiceProperty.PAMName)] |= FlagMask(ServiceProperty.PAMName);
                    break;
                case "ReadWritePaths":
                    s.__invalidated[FlagIndex(ServiceProperty.ReadWritePaths)] |= FlagMask(ServiceProperty.ReadWritePaths);
                    break;
                case "ReadOnlyPaths":
                    s.__invalidated[FlagIndex(ServiceProperty.ReadOnlyPaths)] |= FlagMask(ServiceProperty.ReadOnlyPaths);
                    break;
                case "InaccessiblePaths":
                    s.__invalidated[FlagIndex(ServiceProperty.InaccessiblePaths)] |= FlagMask(ServiceProperty.InaccessiblePaths);
                    break;
                case "ExecPaths":
                    s.__invalidated[FlagIndex(ServiceProperty.ExecPaths)] |= FlagMask(ServiceProperty.ExecPaths);
                    break;
                case "NoExecPaths":
                    s.__invalidated[FlagIndex(ServiceProperty.NoExecPaths)] |= FlagMask(ServiceProperty.NoExecPaths);
                    break;
                case "MountFlags":
                    s.__invalidated[FlagIndex(ServiceProperty.MountFlags)] |= FlagMask(ServiceProperty.MountFlags);
                    break;
                case "PrivateTmp":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateTmp)] |= FlagMask(ServiceProperty.PrivateTmp);
                    break;
                case "PrivateDevices":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateDevices)] |= FlagMask(ServiceProperty.PrivateDevices);
                    break;
                case "ProtectClock":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectClock)] |= FlagMask(ServiceProperty.ProtectClock);
                    break;
                case "ProtectKernelTunables":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectKernelTunables)] |= FlagMask(ServiceProperty.ProtectKernelTunables);
                    break;
                case "ProtectKernelModules":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectKernelModules)] |= FlagMask(ServiceProperty.ProtectKernelModules);
                    break;
                case "ProtectKernelLogs":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectKernelLogs)] |= FlagMask(ServiceProperty.ProtectKernelLogs);
                    break;
                case "ProtectControlGroups":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectControlGroups)] |= FlagMask(ServiceProperty.ProtectControlGroups);
                    break;
                case "PrivateNetwork":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateNetwork)] |= FlagMask(ServiceProperty.PrivateNetwork);
                    break;
                case "PrivateUsers":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateUsers)] |= FlagMask(ServiceProperty.PrivateUsers);
                    break;
                case "PrivateMounts":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateMounts)] |= FlagMask(ServiceProperty.PrivateMounts);
                    break;
                case "PrivateIPC":
                    s.__invalidated[FlagIndex(ServiceProperty.PrivateIPC)] |= FlagMask(ServiceProperty.PrivateIPC);
                    break;
                case "ProtectHome":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectHome)] |= FlagMask(ServiceProperty.ProtectHome);
                    break;
                case "ProtectSystem":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectSystem)] |= FlagMask(ServiceProperty.ProtectSystem);
                    break;
                case "SameProcessGroup":
                    s.__invalidated[FlagIndex(ServiceProperty.SameProcessGroup)] |= FlagMask(ServiceProperty.SameProcessGroup);
                    break;
                case "UtmpIdentifier":
                    s.__invalidated[FlagIndex(ServiceProperty.UtmpIdentifier)] |= FlagMask(ServiceProperty.UtmpIdentifier);
                    break;
                case "UtmpMode":
                    s.__invalidated[FlagIndex(ServiceProperty.UtmpMode)] |= FlagMask(ServiceProperty.UtmpMode);
                    break;
                // Struct-valued properties are flagged exactly like scalars. Marking a name never
                // depends on its value type, because no value is read in this loop.
                case "SELinuxContext":
                    s.__invalidated[FlagIndex(ServiceProperty.SELinuxContext)] |= FlagMask(ServiceProperty.SELinuxContext);
                    break;
                case "AppArmorProfile":
                    s.__invalidated[FlagIndex(ServiceProperty.AppArmorProfile)] |= FlagMask(ServiceProperty.AppArmorProfile);
                    break;
                case "SmackProcessLabel":
                    s.__invalidated[FlagIndex(ServiceProperty.SmackProcessLabel)] |= FlagMask(ServiceProperty.SmackProcessLabel);
                    break;
                case "IgnoreSIGPIPE":
                    s.__invalidated[FlagIndex(ServiceProperty.IgnoreSIGPIPE)] |= FlagMask(ServiceProperty.IgnoreSIGPIPE);
                    break;
                case "NoNewPrivileges":
                    s.__invalidated[FlagIndex(ServiceProperty.NoNewPrivileges)] |= FlagMask(ServiceProperty.NoNewPrivileges);
                    break;
                case "SystemCallFilter":
                    s.__invalidated[FlagIndex(ServiceProperty.SystemCallFilter)] |= FlagMask(ServiceProperty.SystemCallFilter);
                    break;
                case "SystemCallArchitectures":
                    s.__invalidated[FlagIndex(ServiceProperty.SystemCallArchitectures)] |= FlagMask(ServiceProperty.SystemCallArchitectures);
                    break;
                case "SystemCallErrorNumber":
                    s.__invalidated[FlagIndex(ServiceProperty.SystemCallErrorNumber)] |= FlagMask(ServiceProperty.SystemCallErrorNumber);
                    break;
                case "SystemCallLog":
                    s.__invalidated[FlagIndex(ServiceProperty.SystemCallLog)] |= FlagMask(ServiceProperty.SystemCallLog);
                    break;
                case "Personality":
                    s.__invalidated[FlagIndex(ServiceProperty.Personality)] |= FlagMask(ServiceProperty.Personality);
                    break;
                case "LockPersonality":
                    s.__invalidated[FlagIndex(ServiceProperty.LockPersonality)] |= FlagMask(ServiceProperty.LockPersonality);
                    break;
                case "RestrictAddressFamilies":
                    s.__invalidated[FlagIndex(ServiceProperty.RestrictAddressFamilies)] |= FlagMask(ServiceProperty.RestrictAddressFamilies);
                    break;
                case "RuntimeDirectoryPreserve":
                    s.__invalidated[FlagIndex(ServiceProperty.RuntimeDirectoryPreserve)] |= FlagMask(ServiceProperty.RuntimeDirectoryPreserve);
                    break;
                case "RuntimeDirectoryMode":
                    s.__invalidated[FlagIndex(ServiceProperty.RuntimeDirectoryMode)] |= FlagMask(ServiceProperty.RuntimeDirectoryMode);
                    break;
                case "RuntimeDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.RuntimeDirectory)] |= FlagMask(ServiceProperty.RuntimeDirectory);
                    break;
                case "StateDirectoryMode":
                    s.__invalidated[FlagIndex(ServiceProperty.StateDirectoryMode)] |= FlagMask(ServiceProperty.StateDirectoryMode);
                    break;
                case "StateDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.StateDirectory)] |= FlagMask(ServiceProperty.StateDirectory);
                    break;
                case "CacheDirectoryMode":
                    s.__invalidated[FlagIndex(ServiceProperty.CacheDirectoryMode)] |= FlagMask(ServiceProperty.CacheDirectoryMode);
                    break;
                case "CacheDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.CacheDirectory)] |= FlagMask(ServiceProperty.CacheDirectory);
                    break;
                case "LogsDirectoryMode":
                    s.__invalidated[FlagIndex(ServiceProperty.LogsDirectoryMode)] |= FlagMask(ServiceProperty.LogsDirectoryMode);
                    break;
                case "LogsDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.LogsDirectory)] |= FlagMask(ServiceProperty.LogsDirectory);
                    break;
                case "ConfigurationDirectoryMode":
                    s.__invalidated[FlagIndex(ServiceProperty.ConfigurationDirectoryMode)] |= FlagMask(ServiceProperty.ConfigurationDirectoryMode);
                    break;
                case "ConfigurationDirectory":
                    s.__invalidated[FlagIndex(ServiceProperty.ConfigurationDirectory)] |= FlagMask(ServiceProperty.ConfigurationDirectory);
                    break;
                case "TimeoutCleanUSec":
                    s.__invalidated[FlagIndex(ServiceProperty.TimeoutCleanUSec)] |= FlagMask(ServiceProperty.TimeoutCleanUSec);
                    break;
                case "MemoryDenyWriteExecute":
                    s.__invalidated[FlagIndex(ServiceProperty.MemoryDenyWriteExecute)] |= FlagMask(ServiceProperty.MemoryDenyWriteExecute);
                    break;
                case "RestrictRealtime":
                    s.__invalidated[FlagIndex(ServiceProperty.RestrictRealtime)] |= FlagMask(ServiceProperty.RestrictRealtime);
                    break;
                case "RestrictSUIDSGID":
                    s.__invalidated[FlagIndex(ServiceProperty.RestrictSUIDSGID)] |= FlagMask(ServiceProperty.RestrictSUIDSGID);
                    break;
                case "RestrictNamespaces":
                    s.__invalidated[FlagIndex(ServiceProperty.RestrictNamespaces)] |= FlagMask(ServiceProperty.RestrictNamespaces);
                    break;
                case "BindPaths":
                    s.__invalidated[FlagIndex(ServiceProperty.BindPaths)] |= FlagMask(ServiceProperty.BindPaths);
                    break;
                case "BindReadOnlyPaths":
                    s.__invalidated[FlagIndex(ServiceProperty.BindReadOnlyPaths)] |= FlagMask(ServiceProperty.BindReadOnlyPaths);
                    break;
                case "TemporaryFileSystem":
                    s.__invalidated[FlagIndex(ServiceProperty.TemporaryFileSystem)] |= FlagMask(ServiceProperty.TemporaryFileSystem);
                    break;
                case "MountAPIVFS":
                    s.__invalidated[FlagIndex(ServiceProperty.MountAPIVFS)] |= FlagMask(ServiceProperty.MountAPIVFS);
                    break;
                case "KeyringMode":
                    s.__invalidated[FlagIndex(ServiceProperty.KeyringMode)] |= FlagMask(ServiceProperty.KeyringMode);
                    break;
                case "ProtectProc":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectProc)] |= FlagMask(ServiceProperty.ProtectProc);
                    break;
                case "ProcSubset":
                    s.__invalidated[FlagIndex(ServiceProperty.ProcSubset)] |= FlagMask(ServiceProperty.ProcSubset);
                    break;
                case "ProtectHostname":
                    s.__invalidated[FlagIndex(ServiceProperty.ProtectHostname)] |= FlagMask(ServiceProperty.ProtectHostname);
                    break;
                case "NetworkNamespacePath":
                    s.__invalidated[FlagIndex(ServiceProperty.NetworkNamespacePath)] |= FlagMask(ServiceProperty.NetworkNamespacePath);
                    break;
                case "IPCNamespacePath":
                    s.__invalidated[FlagIndex(ServiceProperty.IPCNamespacePath)] |= FlagMask(ServiceProperty.IPCNamespacePath);
                    break;
                case "KillMode":
                    s.__invalidated[FlagIndex(ServiceProperty.KillMode)] |= FlagMask(ServiceProperty.KillMode);
                    break;
                case "KillSignal":
                    s.__invalidated[FlagIndex(ServiceProperty.KillSignal)] |= FlagMask(ServiceProperty.KillSignal);
                    break;
                case "RestartKillSignal":
                    s.__invalidated[FlagIndex(ServiceProperty.RestartKillSignal)] |= FlagMask(ServiceProperty.RestartKillSignal);
                    break;
                case "FinalKillSignal":
                    s.__invalidated[FlagIndex(ServiceProperty.FinalKillSignal)] |= FlagMask(ServiceProperty.FinalKillSignal);
                    break;
                case "SendSIGKILL":
                    s.__invalidated[FlagIndex(ServiceProperty.SendSIGKILL)] |= FlagMask(ServiceProperty.SendSIGKILL);
                    break;
                case "SendSIGHUP":
                    s.__invalidated[FlagIndex(ServiceProperty.SendSIGHUP)] |= FlagMask(ServiceProperty.SendSIGHUP);
                    break;
                // The last name in this list matches the last key in the dictionary switch. Adding
                // a property means adding a ServiceProperty member plus a case in both switches,
                // spelled identically. A name present only in the first switch would have its
                // invalidation silently ignored.
                case "WatchdogSignal":
                    s.__invalidated[FlagIndex(ServiceProperty.WatchdogSignal)] |= FlagMask(ServiceProperty.WatchdogSignal);
                    break;
                }
            }
        }

        // s is returned on every path that does not throw. With an empty dictionary and no
        // invalidated names, this call neither assigned nor flagged anything.
        return s;
    }
}
