/*
 * Decodes the systemd manager's property dictionary into a typed
 * OrgFreedesktopSystemd1ManagerProperties object, and exposes a signal subscription and three
 * lookup calls on the same proxy. ReadProperties walks a D-Bus a{sv} dictionary held in a Reader.
 * It matches each entry name to a field of a fresh properties object, reads the variant value with
 * the wire type that field expects, and can record the names it saw in a caller-supplied list.
 * Entries with unknown names are consumed and dropped so the reader stays lined up on the next
 * entry. WatchPropertiesChangedAsync passes this proxy's connection, destination, path, interface
 * and a static handler to SignalHelper, and each GetUnit method builds a request with a helper of
 * this class, sends it over the shared _connection and decodes the reply as one object path.
 */
namespace Tmds.DBus.SourceGenerator;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

partial class OrgFreedesktopSystemd1ManagerProxy
{
        /// <summary>
        /// Builds a properties object from the dictionary starting at the reader's current
        /// position, which must be the start of the array. The reader is passed by ref, so its
        /// position moves past the whole array and the caller carries on from there. When changed
        /// is non-null, the name of each recognised entry is appended in wire order. The list is
        /// not cleared first, so anything already in it stays. For a dictionary carrying Version
        /// and then NJobs, the result has those two fields set and changed gains "Version" followed
        /// by "NJobs".
        /// </summary>
        private static OrgFreedesktopSystemd1ManagerProperties ReadProperties(ref Reader reader, List<string>? changed = null)
        {
            // A new object is made on every call, so no value carries over from an earlier
            // message; any field whose name is absent from the dictionary keeps whatever the
            // object held after construction.
            var value = new OrgFreedesktopSystemd1ManagerProperties();

            // ReadArrayStart reads the array's byte length and returns a marker for where the
            // array ends. Dictionary entries are aligned like structs on 8-byte boundaries, which
            // is why DBusType.Struct is given as the element type. For an empty dictionary the end
            // equals the start, the loop body never runs and a fresh object is returned unchanged.
            var dictEnd_p = reader.ReadArrayStart(DBusType.Struct);
            // HasNext compares the reader's position with the saved end. Each pass must therefore
            // consume a whole entry, name and variant alike, or the next pass would start in the
            // middle of a value and misread it as a key.
            while (reader.HasNext(dictEnd_p))
            {
                // The entry key is a D-Bus string: a 32-bit length, the UTF-8 bytes and a
                // terminating NUL. ReadString consumes all three, leaving the reader at the
                // variant.
                var key_p = reader.ReadString();
                // C# matches string cases by exact, case-sensitive ordinal comparison, so a key
                // "version" would not match "Version" and would go to the default branch. If the
                // same key appears twice, the later value overwrites the earlier one and its name
                // is added to changed twice.
                switch (key_p)
                {
                    // Each known case reads the variant's signature before its value. On the wire
                    // a variant is a one-byte-length signature followed by the value aligned for
                    // that type, so the signature bytes must be consumed before the value can be
                    // read at the right offset.
                    case "Version":
                    {
                        // "s" is the D-Bus string type code, so the value that follows is read
                        // with ReadString, the same way as the key.
                        reader.ReadSignature("s");
                        value.Version = reader.ReadString();
                        if (changed != null)
                        {
                            // The name is recorded only after the value has been read and stored,
                            // so a read that throws leaves this name out of the list.
                            changed.Add("Version");
                        }
                        break;
                    }
                    // Features is matched and read like Version; only its own field is assigned,
                    // and no other field is touched by this case.
                    case "Features":
                    {
                        reader.ReadSignature("s");
                        value.Features = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("Features");
                        }
                        break;
                    }
                    // Virtualization is stored as the exact string from the wire, including an
                    // empty string if one was sent; nothing here parses or checks its contents.
                    case "Virtualization":
                    {
                        reader.ReadSignature("s");
                        value.Virtualization = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("Virtualization");
                        }
                        break;
                    }
                    case "Architecture":
                    {
                        reader.ReadSignature("s");
                        value.Architecture = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("Architecture");
                        }
                        break;
                    }
                    // A message carrying both Tainted and Version sets both fields and appends
                    // both names in the order they arrive, independent of the order of the cases
                    // in this switch.
                    case "Tainted":
                    {
                        reader.ReadSignature("s");
                        value.Tainted = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("Tainted");
                        }
                        break;
                    }
                    // "t" is the D-Bus unsigned 64-bit type, read into a ulong and aligned on 8
                    // bytes after the signature. Any wire value up to 18446744073709551615 fits
                    // without conversion or overflow.
                    case "FirmwareTimestamp":
                    {
                        reader.ReadSignature("t");
                        // No scaling is applied: a variant "t" holding 1500000 stores exactly
                        // 1500000 in FirmwareTimestamp.
                        value.FirmwareTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("FirmwareTimestamp");
                        }
                        break;
                    }
                    // Each Monotonic key is a separate entry from its partner without the suffix;
                    // reading one leaves the other field unchanged.
                    case "FirmwareTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.FirmwareTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("FirmwareTimestampMonotonic");
                        }
                        break;
                    }
                    case "LoaderTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.LoaderTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("LoaderTimestamp");
                        }
                        break;
                    }
                    // If a message sends LoaderTimestampMonotonic before LoaderTimestamp, changed
                    // lists them in that order too, because names are appended as entries are
                    // read.
                    case "LoaderTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.LoaderTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("LoaderTimestampMonotonic");
                        }
                        break;
                    }
                    case "KernelTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.KernelTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("KernelTimestamp");
                        }
                        break;
                    }
                    case "KernelTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.KernelTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("KernelTimestampMonotonic");
                        }
                        break;
                    }
                    // Labels match the full key only, so InitRDTimestamp and
                    // InitRDTimestampMonotonic are distinct cases and neither matches as a prefix
                    // of the other.
                    case "InitRDTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDTimestamp");
                        }
                        break;
                    }
                    case "InitRDTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDTimestampMonotonic");
                        }
                        break;
                    }
                    case "UserspaceTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.UserspaceTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UserspaceTimestamp");
                        }
                        break;
                    }
                    case "UserspaceTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.UserspaceTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UserspaceTimestampMonotonic");
                        }
                        break;
                    }
                    // A zero is stored as zero. This method does not treat zero as meaning absent,
                    // so a field sent as 0 is still reported in changed.
                    case "FinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.FinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("FinishTimestamp");
                        }
                        break;
                    }
                    case "FinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.FinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("FinishTimestampMonotonic");
                        }
                        break;
                    }
                    case "SecurityStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.SecurityStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("SecurityStartTimestamp");
                        }
                        break;
                    }
                    case "SecurityStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.SecurityStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("SecurityStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "SecurityFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.SecurityFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("SecurityFinishTimestamp");
                        }
                        break;
                    }
                    case "SecurityFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.SecurityFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("SecurityFinishTimestampMonotonic");
                        }
                        break;
                    }
                    // Generator timestamps follow the same "t" pattern; each start and finish
                    // value is read from its own entry with no relation derived between them.
                    case "GeneratorsStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.GeneratorsStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("GeneratorsStartTimestamp");
                        }
                        break;
                    }
                    case "GeneratorsStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.GeneratorsStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("GeneratorsStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "GeneratorsFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.GeneratorsFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("GeneratorsFinishTimestamp");
                        }
                        break;
                    }
                    case "GeneratorsFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.GeneratorsFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("GeneratorsFinishTimestampMonotonic");
                        }
                        break;
                    }
                    case "UnitsLoadStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.UnitsLoadStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UnitsLoadStartTimestamp");
                        }
                        break;
                    }
                    case "UnitsLoadStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.UnitsLoadStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UnitsLoadStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "UnitsLoadFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.UnitsLoadFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UnitsLoadFinishTimestamp");
                        }
                        break;
                    }
                    case "UnitsLoadFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.UnitsLoadFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("UnitsLoadFinishTimestampMonotonic");
                        }
                        break;
                    }
                    // The InitRD-prefixed keys land in their own fields, separate from the
                    // similarly named keys above. The position of a case in this switch has no
                    // effect on which case matches.
                    case "InitRDSecurityStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDSecurityStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDSecurityStartTimestamp");
                        }
                        break;
                    }
                    case "InitRDSecurityStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDSecurityStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDSecurityStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "InitRDSecurityFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDSecurityFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDSecurityFinishTimestamp");
                        }
                        break;
                    }
                    case "InitRDSecurityFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDSecurityFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDSecurityFinishTimestampMonotonic");
                        }
                        break;
                    }
                    case "InitRDGeneratorsStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDGeneratorsStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDGeneratorsStartTimestamp");
                        }
                        break;
                    }
                    case "InitRDGeneratorsStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDGeneratorsStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDGeneratorsStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "InitRDGeneratorsFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDGeneratorsFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDGeneratorsFinishTimestamp");
                        }
                        break;
                    }
                    case "InitRDGeneratorsFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDGeneratorsFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDGeneratorsFinishTimestampMonotonic");
                        }
                        break;
                    }
                    case "InitRDUnitsLoadStartTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDUnitsLoadStartTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDUnitsLoadStartTimestamp");
                        }
                        break;
                    }
                    case "InitRDUnitsLoadStartTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDUnitsLoadStartTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDUnitsLoadStartTimestampMonotonic");
                        }
                        break;
                    }
                    case "InitRDUnitsLoadFinishTimestamp":
                    {
                        reader.ReadSignature("t");
                        value.InitRDUnitsLoadFinishTimestamp = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDUnitsLoadFinishTimestamp");
                        }
                        break;
                    }
                    case "InitRDUnitsLoadFinishTimestampMonotonic":
                    {
                        reader.ReadSignature("t");
                        value.InitRDUnitsLoadFinishTimestampMonotonic = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("InitRDUnitsLoadFinishTimestampMonotonic");
                        }
                        break;
                    }
                    // LogLevel returns to the "s" type code and is read with ReadString like
                    // Version.
                    case "LogLevel":
                    {
                        reader.ReadSignature("s");
                        value.LogLevel = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("LogLevel");
                        }
                        break;
                    }
                    case "LogTarget":
                    {
                        reader.ReadSignature("s");
                        value.LogTarget = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("LogTarget");
                        }
                        break;
                    }
                    // "u" is the D-Bus unsigned 32-bit type, aligned on 4 bytes and read into a
                    // uint, so counts such as NNames range from 0 to 4294967295.
                    case "NNames":
                    {
                        reader.ReadSignature("u");
                        // The read must match the signature's width: a 64-bit read here would
                        // consume four bytes belonging to the next entry and put every later key
                        // out of line.
                        value.NNames = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("NNames");
                        }
                        break;
                    }
                    case "NFailedUnits":
                    {
                        reader.ReadSignature("u");
                        value.NFailedUnits = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("NFailedUnits");
                        }
                        break;
                    }
                    // NJobs and NInstalledJobs come from separate entries into separate uint
                    // fields; no relation between them is checked or derived here.
                    case "NJobs":
                    {
                        reader.ReadSignature("u");
                        value.NJobs = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("NJobs");
                        }
                        break;
                    }
                    case "NInstalledJobs":
                    {
                        reader.ReadSignature("u");
                        value.NInstalledJobs = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("NInstalledJobs");
                        }
                        break;
                    }
                    case "NFailedJobs":
                    {
                        reader.ReadSignature("u");
                        value.NFailedJobs = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("NFailedJobs");
                        }
                        break;
                    }
                    // "d" is an IEEE 754 double aligned on 8 bytes. ReadDouble returns it
                    // unchanged, so any range or scaling of Progress is left to whoever reads the
                    // field.
                    case "Progress":
                    {
                        reader.ReadSignature("d");
                        value.Progress = reader.ReadDouble();
                        if (changed != null)
                        {
                            changed.Add("Progress");
                        }
                        break;
                    }
                    // "as" is an array of strings. ReaderExtensions.ReadArray_as receives the same
                    // reader by ref, so the position moves past every element before the next key
                    // is read.
                    case "Environment":
                    {
                        reader.ReadSignature("as");
                        value.Environment = ReaderExtensions.ReadArray_as(ref reader);
                        if (changed != null)
                        {
                            changed.Add("Environment");
                        }
                        break;
                    }
                    // "b" is the D-Bus boolean, marshalled as a 32-bit 0 or 1; ReadBool turns it
                    // into a bool.
                    case "ConfirmSpawn":
                    {
                        reader.ReadSignature("b");
                        value.ConfirmSpawn = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("ConfirmSpawn");
                        }
                        break;
                    }
                    // A false value is still a real read: the field is set to false and the name
                    // is recorded, which differs from the key being absent, where the field is
                    // left as constructed and nothing is recorded.
                    case "ShowStatus":
                    {
                        reader.ReadSignature("b");
                        value.ShowStatus = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("ShowStatus");
                        }
                        break;
                    }
                    // UnitPath uses the same string-array reader as Environment; the two cases
                    // share no state and fill different fields.
                    case "UnitPath":
                    {
                        reader.ReadSignature("as");
                        value.UnitPath = ReaderExtensions.ReadArray_as(ref reader);
                        if (changed != null)
                        {
                            changed.Add("UnitPath");
                        }
                        break;
                    }
                    case "DefaultStandardOutput":
                    {
                        reader.ReadSignature("s");
                        value.DefaultStandardOutput = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("DefaultStandardOutput");
                        }
                        break;
                    }
                    case "DefaultStandardError":
                    {
                        reader.ReadSignature("s");
                        value.DefaultStandardError = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("DefaultStandardError");
                        }
                        break;
                    }
                    // Watchdog values use "t" like the timestamps and are stored as the raw ulong
                    // with no conversion.
                    case "RuntimeWatchdogUSec":
                    {
                        reader.ReadSignature("t");
                        value.RuntimeWatchdogUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("RuntimeWatchdogUSec");
                        }
                        break;
                    }
                    case "RebootWatchdogUSec":
                    {
                        reader.ReadSignature("t");
                        value.RebootWatchdogUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("RebootWatchdogUSec");
                        }
                        break;
                    }
                    case "KExecWatchdogUSec":
                    {
                        reader.ReadSignature("t");
                        value.KExecWatchdogUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("KExecWatchdogUSec");
                        }
                        break;
                    }
                    // ServiceWatchdogs is a "b" entry. Its name resembles the "t" watchdog keys
                    // above, but it is read as a bool, because the reader must follow the
                    // signature rather than the name.
                    case "ServiceWatchdogs":
                    {
                        reader.ReadSignature("b");
                        value.ServiceWatchdogs = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("ServiceWatchdogs");
                        }
                        break;
                    }
                    case "ControlGroup":
                    {
                        reader.ReadSignature("s");
                        value.ControlGroup = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("ControlGroup");
                        }
                        break;
                    }
                    // SystemState is kept as the raw string; any comparison against particular
                    // state names is left to the consumer of the returned object.
                    case "SystemState":
                    {
                        reader.ReadSignature("s");
                        value.SystemState = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("SystemState");
                        }
                        break;
                    }
                    // "y" is a single byte with no alignment padding; ReadByte gives 0 to 255, so
                    // ExitCode cannot hold any value outside that range.
                    case "ExitCode":
                    {
                        reader.ReadSignature("y");
                        value.ExitCode = reader.ReadByte();
                        if (changed != null)
                        {
                            changed.Add("ExitCode");
                        }
                        break;
                    }
                    case "DefaultTimerAccuracyUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultTimerAccuracyUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultTimerAccuracyUSec");
                        }
                        break;
                    }
                    // The start, stop and abort timeout keys are three separate "t" entries. Each
                    // is stored in its own ulong field exactly as received.
                    case "DefaultTimeoutStartUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultTimeoutStartUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultTimeoutStartUSec");
                        }
                        break;
                    }
                    case "DefaultTimeoutStopUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultTimeoutStopUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultTimeoutStopUSec");
                        }
                        break;
                    }
                    case "DefaultTimeoutAbortUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultTimeoutAbortUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultTimeoutAbortUSec");
                        }
                        break;
                    }
                    case "DefaultRestartUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultRestartUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultRestartUSec");
                        }
                        break;
                    }
                    case "DefaultStartLimitIntervalUSec":
                    {
                        reader.ReadSignature("t");
                        value.DefaultStartLimitIntervalUSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultStartLimitIntervalUSec");
                        }
                        break;
                    }
                    // DefaultStartLimitBurst is the only "u" value among the keys starting with
                    // Default, so it is read into a uint while its neighbour
                    // DefaultStartLimitIntervalUSec is read as a ulong.
                    case "DefaultStartLimitBurst":
                    {
                        reader.ReadSignature("u");
                        value.DefaultStartLimitBurst = reader.ReadUInt32();
                        if (changed != null)
                        {
                            changed.Add("DefaultStartLimitBurst");
                        }
                        break;
                    }
                    // The accounting flags are four separate "b" entries. Each one present sets
                    // only its own bool field, and each one absent leaves its field as
                    // constructed.
                    case "DefaultCPUAccounting":
                    {
                        reader.ReadSignature("b");
                        value.DefaultCPUAccounting = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("DefaultCPUAccounting");
                        }
                        break;
                    }
                    case "DefaultBlockIOAccounting":
                    {
                        reader.ReadSignature("b");
                        value.DefaultBlockIOAccounting = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("DefaultBlockIOAccounting");
                        }
                        break;
                    }
                    case "DefaultMemoryAccounting":
                    {
                        reader.ReadSignature("b");
                        value.DefaultMemoryAccounting = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("DefaultMemoryAccounting");
                        }
                        break;
                    }
                    case "DefaultTasksAccounting":
                    {
                        reader.ReadSignature("b");
                        value.DefaultTasksAccounting = reader.ReadBool();
                        if (changed != null)
                        {
                            changed.Add("DefaultTasksAccounting");
                        }
                        break;
                    }
                    // Each DefaultLimit key and its Soft counterpart are separate entries with
                    // separate fields. A message may carry one without the other, leaving the
                    // other at its initial value.
                    case "DefaultLimitCPU":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitCPU = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitCPU");
                        }
                        break;
                    }
                    // With entries DefaultLimitCPU = 10 and DefaultLimitCPUSoft = 5, the two
                    // fields become 10 and 5, and changed gains both names in wire order.
                    case "DefaultLimitCPUSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitCPUSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitCPUSoft");
                        }
                        break;
                    }
                    case "DefaultLimitFSIZE":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitFSIZE = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitFSIZE");
                        }
                        break;
                    }
                    case "DefaultLimitFSIZESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitFSIZESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitFSIZESoft");
                        }
                        break;
                    }
                    case "DefaultLimitDATA":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitDATA = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitDATA");
                        }
                        break;
                    }
                    case "DefaultLimitDATASoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitDATASoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitDATASoft");
                        }
                        break;
                    }
                    case "DefaultLimitSTACK":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitSTACK = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitSTACK");
                        }
                        break;
                    }
                    case "DefaultLimitSTACKSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitSTACKSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitSTACKSoft");
                        }
                        break;
                    }
                    case "DefaultLimitCORE":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitCORE = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitCORE");
                        }
                        break;
                    }
                    case "DefaultLimitCORESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitCORESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitCORESoft");
                        }
                        break;
                    }
                    case "DefaultLimitRSS":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRSS = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRSS");
                        }
                        break;
                    }
                    case "DefaultLimitRSSSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRSSSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRSSSoft");
                        }
                        break;
                    }
                    case "DefaultLimitNOFILE":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNOFILE = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNOFILE");
                        }
                        break;
                    }
                    case "DefaultLimitNOFILESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNOFILESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNOFILESoft");
                        }
                        break;
                    }
                    case "DefaultLimitAS":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitAS = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitAS");
                        }
                        break;
                    }
                    case "DefaultLimitASSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitASSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitASSoft");
                        }
                        break;
                    }
                    case "DefaultLimitNPROC":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNPROC = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNPROC");
                        }
                        break;
                    }
                    case "DefaultLimitNPROCSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNPROCSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNPROCSoft");
                        }
                        break;
                    }
                    case "DefaultLimitMEMLOCK":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitMEMLOCK = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitMEMLOCK");
                        }
                        break;
                    }
                    case "DefaultLimitMEMLOCKSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitMEMLOCKSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitMEMLOCKSoft");
                        }
                        break;
                    }
                    case "DefaultLimitLOCKS":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitLOCKS = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitLOCKS");
                        }
                        break;
                    }
                    case "DefaultLimitLOCKSSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitLOCKSSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitLOCKSSoft");
                        }
                        break;
                    }
                    case "DefaultLimitSIGPENDING":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitSIGPENDING = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitSIGPENDING");
                        }
                        break;
                    }
                    case "DefaultLimitSIGPENDINGSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitSIGPENDINGSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitSIGPENDINGSoft");
                        }
                        break;
                    }
                    case "DefaultLimitMSGQUEUE":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitMSGQUEUE = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitMSGQUEUE");
                        }
                        break;
                    }
                    case "DefaultLimitMSGQUEUESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitMSGQUEUESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitMSGQUEUESoft");
                        }
                        break;
                    }
                    // Limit values are stored as ulong. A value of 18446744073709551615 passes
                    // through unchanged, and this method gives no special meaning to any
                    // particular number.
                    case "DefaultLimitNICE":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNICE = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNICE");
                        }
                        break;
                    }
                    case "DefaultLimitNICESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitNICESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitNICESoft");
                        }
                        break;
                    }
                    case "DefaultLimitRTPRIO":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRTPRIO = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRTPRIO");
                        }
                        break;
                    }
                    case "DefaultLimitRTPRIOSoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRTPRIOSoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRTPRIOSoft");
                        }
                        break;
                    }
                    case "DefaultLimitRTTIME":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRTTIME = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRTTIME");
                        }
                        break;
                    }
                    case "DefaultLimitRTTIMESoft":
                    {
                        reader.ReadSignature("t");
                        value.DefaultLimitRTTIMESoft = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultLimitRTTIMESoft");
                        }
                        break;
                    }
                    // DefaultTasksMax is a "t" entry stored as received, read the same way as the
                    // limit pairs above but with no Soft partner.
                    case "DefaultTasksMax":
                    {
                        reader.ReadSignature("t");
                        value.DefaultTasksMax = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("DefaultTasksMax");
                        }
                        break;
                    }
                    // TimerSlackNSec is also a "t" value, so it is aligned on 8 bytes and read
                    // into a ulong with no change of unit.
                    case "TimerSlackNSec":
                    {
                        reader.ReadSignature("t");
                        value.TimerSlackNSec = reader.ReadUInt64();
                        if (changed != null)
                        {
                            changed.Add("TimerSlackNSec");
                        }
                        break;
                    }
                    // DefaultOOMPolicy is another "s" entry, read and recorded in the same order
                    // as the other strings: signature, value, then name.
                    case "DefaultOOMPolicy":
                    {
                        reader.ReadSignature("s");
                        value.DefaultOOMPolicy = reader.ReadString();
                        if (changed != null)
                        {
                            changed.Add("DefaultOOMPolicy");
                        }
                        break;
                    }
                    case "CtrlAltDelBurstAction":
                    {
                        reader.ReadSignature("s");
                        value.CtrlAltDelBurstAction = reader.ReadString();
                        // changed?.Add behaves the same as the explicit null checks in the other
                        // cases: nothing is recorded when no list was passed.
                        changed?.Add("CtrlAltDelBurstAction");
                        break;
                    }
                    // Any key without a case lands here, including keys that differ from a known
                    // name only in letter case.
                    default:
                    {
                        // ReadVariantValue reads the variant's own signature and then a value of
                        // whatever type it names, discarding the result. This keeps the reader on
                        // the next entry; without it, the next ReadString would parse this value
                        // as a key. Skipped names are not added to changed.
                        reader.ReadVariantValue();
                        break;
                    }
                }
            }
            // The object is returned even when the dictionary was empty or held only unknown keys.
            // The object alone does not show which fields were set, so callers that need this pass
            // the changed list.
            return value;
        }

        /// <summary>
        /// Subscribes through SignalHelper, passing this proxy's _connection, _destination, _path
        /// and Interface together with the static __Handler_PropertiesChanged and the caller's
        /// handler. The handler's Exception argument is nullable, alongside a PropertyChanges of
        /// the properties type. emitOnCapturedContext and flags are passed on unchanged. The caller
        /// keeps the returned IDisposable and disposes it to end the subscription.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<OrgFreedesktopSystemd1ManagerProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => SignalHelper.WatchPropertiesChangedAsync(_connection, _destination, _path, Interface, __Handler_PropertiesChanged, handler, emitOnCapturedContext, flags);

        /// <summary>
        /// The request is built by CreateGetUnitMessage before anything is sent. CallMethodAsync
        /// then sends it and hands the reply to ReaderExtensions.ReadMessage_o, whose "o" suffix is
        /// the D-Bus object path type code, so the task completes with one ObjectPath. The null
        /// argument is the state object handed to that reader.
        /// </summary>
        public Task<ObjectPath> GetUnitAsync(string name)
        {
            return _connection.CallMethodAsync(CreateGetUnitMessage(name), ReaderExtensions.ReadMessage_o, null);
        }

        /// <summary>
        /// The same call pattern as GetUnitAsync, with a uint pid given to
        /// CreateGetUnitByPIDMessage; D-Bus marshals a uint as the 32-bit "u" type.
        /// </summary>
        public Task<ObjectPath> GetUnitByPIDAsync(uint pid)
        {
            return _connection.CallMethodAsync(CreateGetUnitByPIDMessage(pid), ReaderExtensions.ReadMessage_o, null);
        }

        /// <summary>
        /// The byte array is passed as is to CreateGetUnitByInvocationIDMessage, and the reply is
        /// decoded into an ObjectPath by the same reader as the other two lookups.
        /// </summary>
        public Task<ObjectPath> GetUnitByInvocationIDAsync(byte[] invocationId)
        {
            return _connection.CallMethodAsync(CreateGetUnitByInvocationIDMessage(invocationId), ReaderExtensions.ReadMessage_o, null);
        }
}
