/*
 * Builds a record of a service manager's properties from a D-Bus property dictionary. For each
 * property it tracks two things: whether a value has arrived, and whether the property was
 * reported as invalidated. Each property owns one bit, located by FlagIndex and FlagMask, in two
 * parallel byte arrays: __set, which every setter raises, and __invalidated, which only ReadFrom
 * and SetInvalidated raise. ReadFrom starts from CreateUninitialized, assigns each recognised key
 * through its setter and, on request, records a following list of invalidated names. Callers then
 * pick a view of the same fields: the strict properties throw for missing values, the
 * INullableManagerProperties view yields null, and the IChangedManagerProperties view reports
 * set-or-invalidated. EnsureAllPropertiesSet compares __set against the full mask so a caller can
 * confirm that no strict getter will throw before reading many of them.
 */
using Tmds.DBus.Protocol;
using System;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// The strict accessors are public members, while the nullable and changed views are explicit
/// interface implementations. Those two views are therefore reachable only through a reference
/// typed as the interface. All three views read the same backing fields and the same two flag
/// arrays, so a value assigned through a setter shows up in every view at once. Keeping the views
/// as separate interfaces lets one object answer "throw if missing", "null if missing" and "did it
/// change" without copying any data.
/// </summary>
internal sealed class ManagerProperties : IChangedManagerProperties, INullableManagerProperties, IManagerProperties
{
	// AllSet; must be changed when new properties are added.
	// (byte index, bit) of all the flags combined for all properties are packed into the bytes.
	private static ReadOnlySpan<byte> PropertiesAllSet => [255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 31];
	/// <summary>
	/// Property numbers are treated as starting at 1, so subtracting one packs them from bit zero.
	/// Numbers 1 to 8 land in byte 0, 9 to 16 in byte 1, and 109 in byte 108 / 8 = 13, the last of
	/// the 14 bytes. A number above 112 would index past the arrays. HasFlag and SetInvalidated
	/// screen out the default value before calling this.
	/// </summary>
	private static int FlagIndex(ManagerProperty property) => ((int)property - 1) / 8;
	/// <summary>
	/// The bit inside the byte uses the same zero-based position. For number 10, (10 - 1) % 8 = 1,
	/// so the mask is 1 &lt;&lt; 1 = 2. For number 109, 108 % 8 = 4, so the mask is 16. For number
	/// 8, 7 % 8 = 7, so the mask is 128, the top bit of byte 0. Paired with FlagIndex, every number
	/// from 1 to 112 maps to a distinct (byte, bit) pair.
	/// </summary>
	private static byte FlagMask(ManagerProperty property) => (byte)(1 << (((int)property - 1) % 8));

	/// <summary>
	/// Every property below follows this accessor shape. The getter calls EnsureSet first and
	/// returns the backing field only if the bit for this property is on in __set. The setter
	/// stores the value and then raises that bit. Because the member is marked required, code using
	/// the public constructor must assign it in an object initializer. ReadFrom avoids that
	/// requirement by starting from CreateUninitialized and assigning only the keys that actually
	/// arrive.
	/// </summary>
	public required string Version
	{
		// Reading before any assignment throws InvalidOperationException instead of returning the
		// default null. Code that may face a partly filled instance should read through the
		// nullable view, or call IsSet first.
		get
		{
			// The check comes before the field read because an unassigned string field is still
			// null and an unassigned number is still zero. Without the flag, such a value could
			// not be told apart from a real value that arrived as zero.
			EnsureSet(ManagerProperty.Version);
			return _version;
		}
		// The setter is the only place in the class that raises a bit in __set. Every path that
		// records a value therefore goes through it, including ReadFrom and object initializers.
		set
		{
			// Assigning null is accepted: the field becomes null and the bit still goes on. After
			// that, IsSet reports true while the nullable view yields null, the same as for a
			// property that was never assigned.
			_version = value;
			// The bitwise OR only ever adds the bit. Assigning twice, for example when ReadFrom
			// meets the same key twice, keeps the bit on and leaves the last value in the field.
			// Nothing in the class ever clears a bit in __set.
			__set[FlagIndex(ManagerProperty.Version)] |= FlagMask(ManagerProperty.Version);
		}
	}

	/// <summary>
	/// ReadFrom fills this from the key "Features", whose variant signature must read "s". The
	/// value is then read as a string and passed through this setter, like each string-typed
	/// property.
	/// </summary>
	public required string Features
	{
		get
		{
			EnsureSet(ManagerProperty.Features);
			return _features;
		}
		set
		{
			_features = value;
			__set[FlagIndex(ManagerProperty.Features)] |= FlagMask(ManagerProperty.Features);
		}
	}

	/// <summary>
	/// An empty string counts as set. Only the flag decides whether the getter throws, never the
	/// content of the value.
	/// </summary>
	public required string Virtualization
	{
		get
		{
			EnsureSet(ManagerProperty.Virtualization);
			return _virtualization;
		}
		set
		{
			_virtualization = value;
			__set[FlagIndex(ManagerProperty.Virtualization)] |= FlagMask(ManagerProperty.Virtualization);
		}
	}

	/// <summary>
	/// No validation or normalisation happens in the setter, so whatever string ReadFrom reads is
	/// stored exactly as received.
	/// </summary>
	public required string Architecture
	{
		get
		{
			EnsureSet(ManagerProperty.Architecture);
			return _architecture;
		}
		set
		{
			_architecture = value;
			__set[FlagIndex(ManagerProperty.Architecture)] |= FlagMask(ManagerProperty.Architecture);
		}
	}

	/// <summary>
	/// This and the four string properties before it each have their own case in ReadFrom and in
	/// the invalidated-name switch. A new property therefore needs an accessor, a backing field, a
	/// nullable member, a changed member and two switch cases, plus a bit in PropertiesAllSet.
	/// </summary>
	public required string Tainted
	{
		get
		{
			EnsureSet(ManagerProperty.Tainted);
			return _tainted;
		}
		set
		{
			_tainted = value;
			__set[FlagIndex(ManagerProperty.Tainted)] |= FlagMask(ManagerProperty.Tainted);
		}
	}

	/// <summary>
	/// This is the first unsigned 64-bit property. ReadFrom expects the signature "t" and calls
	/// ReadUInt64. Because an unassigned field already holds 0, only the __set bit distinguishes a
	/// timestamp that arrived as 0 from one that never arrived.
	/// </summary>
	public required ulong FirmwareTimestamp
	{
		get
		{
			// On an instance from CreateUninitialized whose dictionary lacked this key, this line
			// throws. The nullable view returns null for the same state.
			EnsureSet(ManagerProperty.FirmwareTimestamp);
			return _firmwareTimestamp;
		}
		set
		{
			_firmwareTimestamp = value;
			__set[FlagIndex(ManagerProperty.FirmwareTimestamp)] |= FlagMask(ManagerProperty.FirmwareTimestamp);
		}
	}

	/// <summary>
	/// Each timestamp is paired with a Monotonic counterpart that owns its own bit. One of the pair
	/// can be set while the other is missing, so each must be checked or read on its own.
	/// </summary>
	public required ulong FirmwareTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.FirmwareTimestampMonotonic);
			return _firmwareTimestampMonotonic;
		}
		set
		{
			_firmwareTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.FirmwareTimestampMonotonic)] |= FlagMask(ManagerProperty.FirmwareTimestampMonotonic);
		}
	}

	/// <summary>
	/// The switch in ReadFrom matches key strings exactly and case-sensitively. A key spelled
	/// differently on the wire, even only in letter case, falls to the default branch and leaves
	/// this property unset.
	/// </summary>
	public required ulong LoaderTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.LoaderTimestamp);
			return _loaderTimestamp;
		}
		set
		{
			_loaderTimestamp = value;
			__set[FlagIndex(ManagerProperty.LoaderTimestamp)] |= FlagMask(ManagerProperty.LoaderTimestamp);
		}
	}

	public required ulong LoaderTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.LoaderTimestampMonotonic);
			return _loaderTimestampMonotonic;
		}
		set
		{
			_loaderTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.LoaderTimestampMonotonic)] |= FlagMask(ManagerProperty.LoaderTimestampMonotonic);
		}
	}

	/// <summary>
	/// The value is kept exactly as the 64-bit integer read from the wire. No unit conversion or
	/// clock adjustment happens anywhere in this class.
	/// </summary>
	public required ulong KernelTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.KernelTimestamp);
			return _kernelTimestamp;
		}
		set
		{
			_kernelTimestamp = value;
			__set[FlagIndex(ManagerProperty.KernelTimestamp)] |= FlagMask(ManagerProperty.KernelTimestamp);
		}
	}

	public required ulong KernelTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.KernelTimestampMonotonic);
			return _kernelTimestampMonotonic;
		}
		set
		{
			_kernelTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.KernelTimestampMonotonic)] |= FlagMask(ManagerProperty.KernelTimestampMonotonic);
		}
	}

	/// <summary>
	/// The wire key is expected with the same capital "RD" spelling as the member name. That
	/// spelling is exactly what ReadFrom's case label and the invalidated-name case compare
	/// against.
	/// </summary>
	public required ulong InitRDTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDTimestamp);
			return _initRDTimestamp;
		}
		set
		{
			_initRDTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDTimestamp)] |= FlagMask(ManagerProperty.InitRDTimestamp);
		}
	}

	public required ulong InitRDTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDTimestampMonotonic);
			return _initRDTimestampMonotonic;
		}
		set
		{
			_initRDTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDTimestampMonotonic);
		}
	}

	/// <summary>
	/// Like every strict getter, this one turns an absent dictionary entry into an exception rather
	/// than a zero. That matters for callers that subtract one timestamp from another.
	/// </summary>
	public required ulong UserspaceTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.UserspaceTimestamp);
			return _userspaceTimestamp;
		}
		set
		{
			_userspaceTimestamp = value;
			__set[FlagIndex(ManagerProperty.UserspaceTimestamp)] |= FlagMask(ManagerProperty.UserspaceTimestamp);
		}
	}

	public required ulong UserspaceTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.UserspaceTimestampMonotonic);
			return _userspaceTimestampMonotonic;
		}
		set
		{
			_userspaceTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.UserspaceTimestampMonotonic)] |= FlagMask(ManagerProperty.UserspaceTimestampMonotonic);
		}
	}

	/// <summary>
	/// Assigning through this setter after construction also marks the property as set. A
	/// hand-built or test instance can therefore be filled piece by piece, then checked with
	/// AreAllPropertiesSet.
	/// </summary>
	public required ulong FinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.FinishTimestamp);
			return _finishTimestamp;
		}
		set
		{
			_finishTimestamp = value;
			__set[FlagIndex(ManagerProperty.FinishTimestamp)] |= FlagMask(ManagerProperty.FinishTimestamp);
		}
	}

	public required ulong FinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.FinishTimestampMonotonic);
			return _finishTimestampMonotonic;
		}
		set
		{
			_finishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.FinishTimestampMonotonic)] |= FlagMask(ManagerProperty.FinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// If ReadFrom meets this key twice in one dictionary, it overwrites the field with the later
	/// value. No error is raised for the duplicate.
	/// </summary>
	public required ulong SecurityStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.SecurityStartTimestamp);
			return _securityStartTimestamp;
		}
		set
		{
			_securityStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.SecurityStartTimestamp)] |= FlagMask(ManagerProperty.SecurityStartTimestamp);
		}
	}

	public required ulong SecurityStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.SecurityStartTimestampMonotonic);
			return _securityStartTimestampMonotonic;
		}
		set
		{
			_securityStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.SecurityStartTimestampMonotonic)] |= FlagMask(ManagerProperty.SecurityStartTimestampMonotonic);
		}
	}

	public required ulong SecurityFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.SecurityFinishTimestamp);
			return _securityFinishTimestamp;
		}
		set
		{
			_securityFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.SecurityFinishTimestamp)] |= FlagMask(ManagerProperty.SecurityFinishTimestamp);
		}
	}

	public required ulong SecurityFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.SecurityFinishTimestampMonotonic);
			return _securityFinishTimestampMonotonic;
		}
		set
		{
			_securityFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.SecurityFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.SecurityFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// When a dictionary both carries this key and lists it among invalidated names, both the set
	/// bit and the invalidated bit end up on. The changed view then reports true, and the strict
	/// getter still returns the value.
	/// </summary>
	public required ulong GeneratorsStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.GeneratorsStartTimestamp);
			return _generatorsStartTimestamp;
		}
		set
		{
			_generatorsStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.GeneratorsStartTimestamp)] |= FlagMask(ManagerProperty.GeneratorsStartTimestamp);
		}
	}

	public required ulong GeneratorsStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.GeneratorsStartTimestampMonotonic);
			return _generatorsStartTimestampMonotonic;
		}
		set
		{
			_generatorsStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.GeneratorsStartTimestampMonotonic)] |= FlagMask(ManagerProperty.GeneratorsStartTimestampMonotonic);
		}
	}

	public required ulong GeneratorsFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.GeneratorsFinishTimestamp);
			return _generatorsFinishTimestamp;
		}
		set
		{
			_generatorsFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.GeneratorsFinishTimestamp)] |= FlagMask(ManagerProperty.GeneratorsFinishTimestamp);
		}
	}

	public required ulong GeneratorsFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.GeneratorsFinishTimestampMonotonic);
			return _generatorsFinishTimestampMonotonic;
		}
		set
		{
			_generatorsFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.GeneratorsFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.GeneratorsFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// Reading this before ReadFrom has assigned it, for instance on a CreateUninitialized
	/// instance, throws rather than returning zero.
	/// </summary>
	public required ulong UnitsLoadStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.UnitsLoadStartTimestamp);
			return _unitsLoadStartTimestamp;
		}
		set
		{
			_unitsLoadStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.UnitsLoadStartTimestamp)] |= FlagMask(ManagerProperty.UnitsLoadStartTimestamp);
		}
	}

	public required ulong UnitsLoadStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.UnitsLoadStartTimestampMonotonic);
			return _unitsLoadStartTimestampMonotonic;
		}
		set
		{
			_unitsLoadStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.UnitsLoadStartTimestampMonotonic)] |= FlagMask(ManagerProperty.UnitsLoadStartTimestampMonotonic);
		}
	}

	public required ulong UnitsLoadFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.UnitsLoadFinishTimestamp);
			return _unitsLoadFinishTimestamp;
		}
		set
		{
			_unitsLoadFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.UnitsLoadFinishTimestamp)] |= FlagMask(ManagerProperty.UnitsLoadFinishTimestamp);
		}
	}

	public required ulong UnitsLoadFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.UnitsLoadFinishTimestampMonotonic);
			return _unitsLoadFinishTimestampMonotonic;
		}
		set
		{
			_unitsLoadFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.UnitsLoadFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.UnitsLoadFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// This is the first of the twelve InitRD-prefixed start and finish members after the plain
	/// InitRD pair. Each uses the "t" signature and has its own independent bit, like the earlier
	/// timestamps.
	/// </summary>
	public required ulong InitRDSecurityStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDSecurityStartTimestamp);
			return _initRDSecurityStartTimestamp;
		}
		set
		{
			_initRDSecurityStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDSecurityStartTimestamp)] |= FlagMask(ManagerProperty.InitRDSecurityStartTimestamp);
		}
	}

	public required ulong InitRDSecurityStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDSecurityStartTimestampMonotonic);
			return _initRDSecurityStartTimestampMonotonic;
		}
		set
		{
			_initRDSecurityStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDSecurityStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDSecurityStartTimestampMonotonic);
		}
	}

	public required ulong InitRDSecurityFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDSecurityFinishTimestamp);
			return _initRDSecurityFinishTimestamp;
		}
		set
		{
			_initRDSecurityFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDSecurityFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDSecurityFinishTimestamp);
		}
	}

	public required ulong InitRDSecurityFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDSecurityFinishTimestampMonotonic);
			return _initRDSecurityFinishTimestampMonotonic;
		}
		set
		{
			_initRDSecurityFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDSecurityFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDSecurityFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// Signature and reader call match the other timestamps. A change to the wire type would need
	/// the case label's ReadSignature argument and the ReadUInt64 call changed together.
	/// </summary>
	public required ulong InitRDGeneratorsStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDGeneratorsStartTimestamp);
			return _initRDGeneratorsStartTimestamp;
		}
		set
		{
			_initRDGeneratorsStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDGeneratorsStartTimestamp)] |= FlagMask(ManagerProperty.InitRDGeneratorsStartTimestamp);
		}
	}

	public required ulong InitRDGeneratorsStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic);
			return _initRDGeneratorsStartTimestampMonotonic;
		}
		set
		{
			_initRDGeneratorsStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic);
		}
	}

	public required ulong InitRDGeneratorsFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDGeneratorsFinishTimestamp);
			return _initRDGeneratorsFinishTimestamp;
		}
		set
		{
			_initRDGeneratorsFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDGeneratorsFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDGeneratorsFinishTimestamp);
		}
	}

	public required ulong InitRDGeneratorsFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic);
			return _initRDGeneratorsFinishTimestampMonotonic;
		}
		set
		{
			_initRDGeneratorsFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// Like its neighbours, this member has matching entries in the nullable view, the changed view
	/// and both ReadFrom switches. Those entries must be kept in step when it is renamed.
	/// </summary>
	public required ulong InitRDUnitsLoadStartTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDUnitsLoadStartTimestamp);
			return _initRDUnitsLoadStartTimestamp;
		}
		set
		{
			_initRDUnitsLoadStartTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDUnitsLoadStartTimestamp)] |= FlagMask(ManagerProperty.InitRDUnitsLoadStartTimestamp);
		}
	}

	public required ulong InitRDUnitsLoadStartTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic);
			return _initRDUnitsLoadStartTimestampMonotonic;
		}
		set
		{
			_initRDUnitsLoadStartTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic);
		}
	}

	public required ulong InitRDUnitsLoadFinishTimestamp
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDUnitsLoadFinishTimestamp);
			return _initRDUnitsLoadFinishTimestamp;
		}
		set
		{
			_initRDUnitsLoadFinishTimestamp = value;
			__set[FlagIndex(ManagerProperty.InitRDUnitsLoadFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDUnitsLoadFinishTimestamp);
		}
	}

	public required ulong InitRDUnitsLoadFinishTimestampMonotonic
	{
		get
		{
			EnsureSet(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic);
			return _initRDUnitsLoadFinishTimestampMonotonic;
		}
		set
		{
			_initRDUnitsLoadFinishTimestampMonotonic = value;
			__set[FlagIndex(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic);
		}
	}

	/// <summary>
	/// This is a string property placed after the block of timestamps. Its flag is independent of
	/// theirs, so a dictionary carrying only this key leaves every timestamp getter throwing.
	/// </summary>
	public required string LogLevel
	{
		get
		{
			EnsureSet(ManagerProperty.LogLevel);
			return _logLevel;
		}
		set
		{
			_logLevel = value;
			__set[FlagIndex(ManagerProperty.LogLevel)] |= FlagMask(ManagerProperty.LogLevel);
		}
	}

	/// <summary>
	/// This property is read from the "s" signature like the other strings. An invalidated-name
	/// entry for it raises only the __invalidated bit and never changes the stored string.
	/// </summary>
	public required string LogTarget
	{
		get
		{
			EnsureSet(ManagerProperty.LogTarget);
			return _logTarget;
		}
		set
		{
			_logTarget = value;
			__set[FlagIndex(ManagerProperty.LogTarget)] |= FlagMask(ManagerProperty.LogTarget);
		}
	}

	/// <summary>
	/// This is the first unsigned 32-bit property. ReadFrom expects the signature "u" and calls
	/// ReadUInt32, so the stored value ranges from 0 to 4294967295.
	/// </summary>
	public required uint NNames
	{
		get
		{
			EnsureSet(ManagerProperty.NNames);
			return _nNames;
		}
		set
		{
			_nNames = value;
			__set[FlagIndex(ManagerProperty.NNames)] |= FlagMask(ManagerProperty.NNames);
		}
	}

	/// <summary>
	/// The counter is stored exactly as read. No shown code keeps it consistent with any other
	/// counter in this class.
	/// </summary>
	public required uint NFailedUnits
	{
		get
		{
			EnsureSet(ManagerProperty.NFailedUnits);
			return _nFailedUnits;
		}
		set
		{
			_nFailedUnits = value;
			__set[FlagIndex(ManagerProperty.NFailedUnits)] |= FlagMask(ManagerProperty.NFailedUnits);
		}
	}

	/// <summary>
	/// Like the other uint counters, an unassigned value reads as 0 in the field. The __set bit is
	/// what tells a real zero apart from an absent key.
	/// </summary>
	public required uint NJobs
	{
		get
		{
			EnsureSet(ManagerProperty.NJobs);
			return _nJobs;
		}
		set
		{
			_nJobs = value;
			__set[FlagIndex(ManagerProperty.NJobs)] |= FlagMask(ManagerProperty.NJobs);
		}
	}

	public required uint NInstalledJobs
	{
		get
		{
			EnsureSet(ManagerProperty.NInstalledJobs);
			return _nInstalledJobs;
		}
		set
		{
			_nInstalledJobs = value;
			__set[FlagIndex(ManagerProperty.NInstalledJobs)] |= FlagMask(ManagerProperty.NInstalledJobs);
		}
	}

	public required uint NFailedJobs
	{
		get
		{
			EnsureSet(ManagerProperty.NFailedJobs);
			return _nFailedJobs;
		}
		set
		{
			_nFailedJobs = value;
			__set[FlagIndex(ManagerProperty.NFailedJobs)] |= FlagMask(ManagerProperty.NFailedJobs);
		}
	}

	/// <summary>
	/// This is the only double-typed property, read through the "d" signature and ReadDouble. The
	/// setter enforces no range and accepts any double, including NaN or infinities.
	/// </summary>
	public required double Progress
	{
		get
		{
			EnsureSet(ManagerProperty.Progress);
			return _progress;
		}
		set
		{
			_progress = value;
			__set[FlagIndex(ManagerProperty.Progress)] |= FlagMask(ManagerProperty.Progress);
		}
	}

	/// <summary>
	/// This property is filled from the "as" signature by ReadArrayOfString. The setter keeps the
	/// array reference it is given, and the getter and the nullable view hand back that same
	/// reference. A caller that changes the array's elements therefore changes what every later
	/// reader sees.
	/// </summary>
	public required string[] Environment
	{
		get
		{
			EnsureSet(ManagerProperty.Environment);
			return _environment;
		}
		set
		{
			_environment = value;
			__set[FlagIndex(ManagerProperty.Environment)] |= FlagMask(ManagerProperty.Environment);
		}
	}

	/// <summary>
	/// This is a bool read through the "b" signature. An unassigned field already holds false, so
	/// the strict getter throwing is what separates "false" from "not received".
	/// </summary>
	public required bool ConfirmSpawn
	{
		get
		{
			EnsureSet(ManagerProperty.ConfirmSpawn);
			return _confirmSpawn;
		}
		set
		{
			_confirmSpawn = value;
			__set[FlagIndex(ManagerProperty.ConfirmSpawn)] |= FlagMask(ManagerProperty.ConfirmSpawn);
		}
	}

	public required bool ShowStatus
	{
		get
		{
			EnsureSet(ManagerProperty.ShowStatus);
			return _showStatus;
		}
		set
		{
			_showStatus = value;
			__set[FlagIndex(ManagerProperty.ShowStatus)] |= FlagMask(ManagerProperty.ShowStatus);
		}
	}

	/// <summary>
	/// Like Environment, this holds an array reference rather than a copy. Assigning null marks the
	/// property as set while leaving the nullable view returning null.
	/// </summary>
	public required string[] UnitPath
	{
		get
		{
			EnsureSet(ManagerProperty.UnitPath);
			return _unitPath;
		}
		set
		{
			_unitPath = value;
			__set[FlagIndex(ManagerProperty.UnitPath)] |= FlagMask(ManagerProperty.UnitPath);
		}
	}

	/// <summary>
	/// This is a plain string read from "s". Empty and non-empty values alike count as set.
	/// </summary>
	public required string DefaultStandardOutput
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultStandardOutput);
			return _defaultStandardOutput;
		}
		set
		{
			_defaultStandardOutput = value;
			__set[FlagIndex(ManagerProperty.DefaultStandardOutput)] |= FlagMask(ManagerProperty.DefaultStandardOutput);
		}
	}

	public required string DefaultStandardError
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultStandardError);
			return _defaultStandardError;
		}
		set
		{
			_defaultStandardError = value;
			__set[FlagIndex(ManagerProperty.DefaultStandardError)] |= FlagMask(ManagerProperty.DefaultStandardError);
		}
	}

	/// <summary>
	/// Watchdog durations are stored as unsigned 64-bit values from "t". Extremes such as
	/// ulong.MaxValue pass through unchanged, because nothing here interprets them.
	/// </summary>
	public required ulong RuntimeWatchdogUSec
	{
		get
		{
			EnsureSet(ManagerProperty.RuntimeWatchdogUSec);
			return _runtimeWatchdogUSec;
		}
		set
		{
			_runtimeWatchdogUSec = value;
			__set[FlagIndex(ManagerProperty.RuntimeWatchdogUSec)] |= FlagMask(ManagerProperty.RuntimeWatchdogUSec);
		}
	}

	public required ulong RebootWatchdogUSec
	{
		get
		{
			EnsureSet(ManagerProperty.RebootWatchdogUSec);
			return _rebootWatchdogUSec;
		}
		set
		{
			_rebootWatchdogUSec = value;
			__set[FlagIndex(ManagerProperty.RebootWatchdogUSec)] |= FlagMask(ManagerProperty.RebootWatchdogUSec);
		}
	}

	public required ulong KExecWatchdogUSec
	{
		get
		{
			EnsureSet(ManagerProperty.KExecWatchdogUSec);
			return _kExecWatchdogUSec;
		}
		set
		{
			_kExecWatchdogUSec = value;
			__set[FlagIndex(ManagerProperty.KExecWatchdogUSec)] |= FlagMask(ManagerProperty.KExecWatchdogUSec);
		}
	}

	/// <summary>
	/// This bool sits between ulong neighbours and has its own "b" case in ReadFrom. Changing its
	/// type would require matching changes to that case and to the nullable view's bool? member.
	/// </summary>
	public required bool ServiceWatchdogs
	{
		get
		{
			EnsureSet(ManagerProperty.ServiceWatchdogs);
			return _serviceWatchdogs;
		}
		set
		{
			_serviceWatchdogs = value;
			__set[FlagIndex(ManagerProperty.ServiceWatchdogs)] |= FlagMask(ManagerProperty.ServiceWatchdogs);
		}
	}

	/// <summary>
	/// This is a string read from "s" with no path checks. Any string, including an empty one, is
	/// stored as received.
	/// </summary>
	public required string ControlGroup
	{
		get
		{
			EnsureSet(ManagerProperty.ControlGroup);
			return _controlGroup;
		}
		set
		{
			_controlGroup = value;
			__set[FlagIndex(ManagerProperty.ControlGroup)] |= FlagMask(ManagerProperty.ControlGroup);
		}
	}

	/// <summary>
	/// This string is tracked by the same set and invalidated bits as every other property. When it
	/// changes, the changed view can report it even though the dictionary carried no new value.
	/// </summary>
	public required string SystemState
	{
		get
		{
			EnsureSet(ManagerProperty.SystemState);
			return _systemState;
		}
		set
		{
			_systemState = value;
			__set[FlagIndex(ManagerProperty.SystemState)] |= FlagMask(ManagerProperty.SystemState);
		}
	}

	/// <summary>
	/// This is the only byte-typed property. ReadFrom expects the signature "y" and calls ReadByte,
	/// so the value ranges from 0 to 255, and the nullable view widens it to byte?.
	/// </summary>
	public required byte ExitCode
	{
		get
		{
			EnsureSet(ManagerProperty.ExitCode);
			return _exitCode;
		}
		set
		{
			_exitCode = value;
			__set[FlagIndex(ManagerProperty.ExitCode)] |= FlagMask(ManagerProperty.ExitCode);
		}
	}

	/// <summary>
	/// This is the first of several default durations read as "t" unsigned 64-bit values. Each owns
	/// its own bit, so any of them may be missing independently.
	/// </summary>
	public required ulong DefaultTimerAccuracyUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTimerAccuracyUSec);
			return _defaultTimerAccuracyUSec;
		}
		set
		{
			_defaultTimerAccuracyUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultTimerAccuracyUSec)] |= FlagMask(ManagerProperty.DefaultTimerAccuracyUSec);
		}
	}

	public required ulong DefaultTimeoutStartUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTimeoutStartUSec);
			return _defaultTimeoutStartUSec;
		}
		set
		{
			_defaultTimeoutStartUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultTimeoutStartUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutStartUSec);
		}
	}

	public required ulong DefaultTimeoutStopUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTimeoutStopUSec);
			return _defaultTimeoutStopUSec;
		}
		set
		{
			_defaultTimeoutStopUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultTimeoutStopUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutStopUSec);
		}
	}

	public required ulong DefaultTimeoutAbortUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTimeoutAbortUSec);
			return _defaultTimeoutAbortUSec;
		}
		set
		{
			_defaultTimeoutAbortUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultTimeoutAbortUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutAbortUSec);
		}
	}

	public required ulong DefaultRestartUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultRestartUSec);
			return _defaultRestartUSec;
		}
		set
		{
			_defaultRestartUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultRestartUSec)] |= FlagMask(ManagerProperty.DefaultRestartUSec);
		}
	}

	public required ulong DefaultStartLimitIntervalUSec
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultStartLimitIntervalUSec);
			return _defaultStartLimitIntervalUSec;
		}
		set
		{
			_defaultStartLimitIntervalUSec = value;
			__set[FlagIndex(ManagerProperty.DefaultStartLimitIntervalUSec)] |= FlagMask(ManagerProperty.DefaultStartLimitIntervalUSec);
		}
	}

	/// <summary>
	/// This uint sits among ulong neighbours. Its case reads the "u" signature with ReadUInt32, and
	/// using ReadUInt64 there would read the wrong number of bytes and shift every later entry.
	/// </summary>
	public required uint DefaultStartLimitBurst
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultStartLimitBurst);
			return _defaultStartLimitBurst;
		}
		set
		{
			_defaultStartLimitBurst = value;
			__set[FlagIndex(ManagerProperty.DefaultStartLimitBurst)] |= FlagMask(ManagerProperty.DefaultStartLimitBurst);
		}
	}

	/// <summary>
	/// This is the first of four consecutive bool accounting defaults, each read from "b" with its
	/// own flag bit.
	/// </summary>
	public required bool DefaultCPUAccounting
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultCPUAccounting);
			return _defaultCPUAccounting;
		}
		set
		{
			_defaultCPUAccounting = value;
			__set[FlagIndex(ManagerProperty.DefaultCPUAccounting)] |= FlagMask(ManagerProperty.DefaultCPUAccounting);
		}
	}

	public required bool DefaultBlockIOAccounting
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultBlockIOAccounting);
			return _defaultBlockIOAccounting;
		}
		set
		{
			_defaultBlockIOAccounting = value;
			__set[FlagIndex(ManagerProperty.DefaultBlockIOAccounting)] |= FlagMask(ManagerProperty.DefaultBlockIOAccounting);
		}
	}

	public required bool DefaultMemoryAccounting
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultMemoryAccounting);
			return _defaultMemoryAccounting;
		}
		set
		{
			_defaultMemoryAccounting = value;
			__set[FlagIndex(ManagerProperty.DefaultMemoryAccounting)] |= FlagMask(ManagerProperty.DefaultMemoryAccounting);
		}
	}

	public required bool DefaultTasksAccounting
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTasksAccounting);
			return _defaultTasksAccounting;
		}
		set
		{
			_defaultTasksAccounting = value;
			__set[FlagIndex(ManagerProperty.DefaultTasksAccounting)] |= FlagMask(ManagerProperty.DefaultTasksAccounting);
		}
	}

	/// <summary>
	/// Resource limits come in hard and soft pairs, each a separate "t" property with its own bit.
	/// Code comparing the two should check that both are set.
	/// </summary>
	public required ulong DefaultLimitCPU
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitCPU);
			return _defaultLimitCPU;
		}
		set
		{
			_defaultLimitCPU = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitCPU)] |= FlagMask(ManagerProperty.DefaultLimitCPU);
		}
	}

	/// <summary>
	/// The soft half of a pair can arrive without the hard half. In that case this getter succeeds
	/// while its partner's getter throws.
	/// </summary>
	public required ulong DefaultLimitCPUSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitCPUSoft);
			return _defaultLimitCPUSoft;
		}
		set
		{
			_defaultLimitCPUSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitCPUSoft)] |= FlagMask(ManagerProperty.DefaultLimitCPUSoft);
		}
	}

	public required ulong DefaultLimitFSIZE
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitFSIZE);
			return _defaultLimitFSIZE;
		}
		set
		{
			_defaultLimitFSIZE = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitFSIZE)] |= FlagMask(ManagerProperty.DefaultLimitFSIZE);
		}
	}

	public required ulong DefaultLimitFSIZESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitFSIZESoft);
			return _defaultLimitFSIZESoft;
		}
		set
		{
			_defaultLimitFSIZESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitFSIZESoft)] |= FlagMask(ManagerProperty.DefaultLimitFSIZESoft);
		}
	}

	public required ulong DefaultLimitDATA
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitDATA);
			return _defaultLimitDATA;
		}
		set
		{
			_defaultLimitDATA = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitDATA)] |= FlagMask(ManagerProperty.DefaultLimitDATA);
		}
	}

	public required ulong DefaultLimitDATASoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitDATASoft);
			return _defaultLimitDATASoft;
		}
		set
		{
			_defaultLimitDATASoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitDATASoft)] |= FlagMask(ManagerProperty.DefaultLimitDATASoft);
		}
	}

	public required ulong DefaultLimitSTACK
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitSTACK);
			return _defaultLimitSTACK;
		}
		set
		{
			_defaultLimitSTACK = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitSTACK)] |= FlagMask(ManagerProperty.DefaultLimitSTACK);
		}
	}

	public required ulong DefaultLimitSTACKSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitSTACKSoft);
			return _defaultLimitSTACKSoft;
		}
		set
		{
			_defaultLimitSTACKSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitSTACKSoft)] |= FlagMask(ManagerProperty.DefaultLimitSTACKSoft);
		}
	}

	public required ulong DefaultLimitCORE
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitCORE);
			return _defaultLimitCORE;
		}
		set
		{
			_defaultLimitCORE = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitCORE)] |= FlagMask(ManagerProperty.DefaultLimitCORE);
		}
	}

	public required ulong DefaultLimitCORESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitCORESoft);
			return _defaultLimitCORESoft;
		}
		set
		{
			_defaultLimitCORESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitCORESoft)] |= FlagMask(ManagerProperty.DefaultLimitCORESoft);
		}
	}

	public required ulong DefaultLimitRSS
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRSS);
			return _defaultLimitRSS;
		}
		set
		{
			_defaultLimitRSS = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRSS)] |= FlagMask(ManagerProperty.DefaultLimitRSS);
		}
	}

	public required ulong DefaultLimitRSSSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRSSSoft);
			return _defaultLimitRSSSoft;
		}
		set
		{
			_defaultLimitRSSSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRSSSoft)] |= FlagMask(ManagerProperty.DefaultLimitRSSSoft);
		}
	}

	public required ulong DefaultLimitNOFILE
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNOFILE);
			return _defaultLimitNOFILE;
		}
		set
		{
			_defaultLimitNOFILE = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNOFILE)] |= FlagMask(ManagerProperty.DefaultLimitNOFILE);
		}
	}

	public required ulong DefaultLimitNOFILESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNOFILESoft);
			return _defaultLimitNOFILESoft;
		}
		set
		{
			_defaultLimitNOFILESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNOFILESoft)] |= FlagMask(ManagerProperty.DefaultLimitNOFILESoft);
		}
	}

	/// <summary>
	/// Like every limit here, the value is stored as the raw unsigned 64-bit integer. This class
	/// gives no special meaning to very large values.
	/// </summary>
	public required ulong DefaultLimitAS
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitAS);
			return _defaultLimitAS;
		}
		set
		{
			_defaultLimitAS = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitAS)] |= FlagMask(ManagerProperty.DefaultLimitAS);
		}
	}

	public required ulong DefaultLimitASSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitASSoft);
			return _defaultLimitASSoft;
		}
		set
		{
			_defaultLimitASSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitASSoft)] |= FlagMask(ManagerProperty.DefaultLimitASSoft);
		}
	}

	public required ulong DefaultLimitNPROC
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNPROC);
			return _defaultLimitNPROC;
		}
		set
		{
			_defaultLimitNPROC = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNPROC)] |= FlagMask(ManagerProperty.DefaultLimitNPROC);
		}
	}

	public required ulong DefaultLimitNPROCSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNPROCSoft);
			return _defaultLimitNPROCSoft;
		}
		set
		{
			_defaultLimitNPROCSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNPROCSoft)] |= FlagMask(ManagerProperty.DefaultLimitNPROCSoft);
		}
	}

	public required ulong DefaultLimitMEMLOCK
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitMEMLOCK);
			return _defaultLimitMEMLOCK;
		}
		set
		{
			_defaultLimitMEMLOCK = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitMEMLOCK)] |= FlagMask(ManagerProperty.DefaultLimitMEMLOCK);
		}
	}

	public required ulong DefaultLimitMEMLOCKSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitMEMLOCKSoft);
			return _defaultLimitMEMLOCKSoft;
		}
		set
		{
			_defaultLimitMEMLOCKSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitMEMLOCKSoft)] |= FlagMask(ManagerProperty.DefaultLimitMEMLOCKSoft);
		}
	}

	public required ulong DefaultLimitLOCKS
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitLOCKS);
			return _defaultLimitLOCKS;
		}
		set
		{
			_defaultLimitLOCKS = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitLOCKS)] |= FlagMask(ManagerProperty.DefaultLimitLOCKS);
		}
	}

	public required ulong DefaultLimitLOCKSSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitLOCKSSoft);
			return _defaultLimitLOCKSSoft;
		}
		set
		{
			_defaultLimitLOCKSSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitLOCKSSoft)] |= FlagMask(ManagerProperty.DefaultLimitLOCKSSoft);
		}
	}

	public required ulong DefaultLimitSIGPENDING
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitSIGPENDING);
			return _defaultLimitSIGPENDING;
		}
		set
		{
			_defaultLimitSIGPENDING = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitSIGPENDING)] |= FlagMask(ManagerProperty.DefaultLimitSIGPENDING);
		}
	}

	public required ulong DefaultLimitSIGPENDINGSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitSIGPENDINGSoft);
			return _defaultLimitSIGPENDINGSoft;
		}
		set
		{
			_defaultLimitSIGPENDINGSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitSIGPENDINGSoft)] |= FlagMask(ManagerProperty.DefaultLimitSIGPENDINGSoft);
		}
	}

	public required ulong DefaultLimitMSGQUEUE
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitMSGQUEUE);
			return _defaultLimitMSGQUEUE;
		}
		set
		{
			_defaultLimitMSGQUEUE = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitMSGQUEUE)] |= FlagMask(ManagerProperty.DefaultLimitMSGQUEUE);
		}
	}

	public required ulong DefaultLimitMSGQUEUESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitMSGQUEUESoft);
			return _defaultLimitMSGQUEUESoft;
		}
		set
		{
			_defaultLimitMSGQUEUESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitMSGQUEUESoft)] |= FlagMask(ManagerProperty.DefaultLimitMSGQUEUESoft);
		}
	}

	/// <summary>
	/// This limit pair follows the same hard/soft layout and the same "t" reading as every
	/// DefaultLimit member above it.
	/// </summary>
	public required ulong DefaultLimitNICE
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNICE);
			return _defaultLimitNICE;
		}
		set
		{
			_defaultLimitNICE = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNICE)] |= FlagMask(ManagerProperty.DefaultLimitNICE);
		}
	}

	public required ulong DefaultLimitNICESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitNICESoft);
			return _defaultLimitNICESoft;
		}
		set
		{
			_defaultLimitNICESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitNICESoft)] |= FlagMask(ManagerProperty.DefaultLimitNICESoft);
		}
	}

	public required ulong DefaultLimitRTPRIO
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRTPRIO);
			return _defaultLimitRTPRIO;
		}
		set
		{
			_defaultLimitRTPRIO = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRTPRIO)] |= FlagMask(ManagerProperty.DefaultLimitRTPRIO);
		}
	}

	public required ulong DefaultLimitRTPRIOSoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRTPRIOSoft);
			return _defaultLimitRTPRIOSoft;
		}
		set
		{
			_defaultLimitRTPRIOSoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRTPRIOSoft)] |= FlagMask(ManagerProperty.DefaultLimitRTPRIOSoft);
		}
	}

	public required ulong DefaultLimitRTTIME
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRTTIME);
			return _defaultLimitRTTIME;
		}
		set
		{
			_defaultLimitRTTIME = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRTTIME)] |= FlagMask(ManagerProperty.DefaultLimitRTTIME);
		}
	}

	public required ulong DefaultLimitRTTIMESoft
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultLimitRTTIMESoft);
			return _defaultLimitRTTIMESoft;
		}
		set
		{
			_defaultLimitRTTIMESoft = value;
			__set[FlagIndex(ManagerProperty.DefaultLimitRTTIMESoft)] |= FlagMask(ManagerProperty.DefaultLimitRTTIMESoft);
		}
	}

	/// <summary>
	/// This is a ulong read from "t". It is separate from the bool DefaultTasksAccounting, and the
	/// two have independent flags.
	/// </summary>
	public required ulong DefaultTasksMax
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultTasksMax);
			return _defaultTasksMax;
		}
		set
		{
			_defaultTasksMax = value;
			__set[FlagIndex(ManagerProperty.DefaultTasksMax)] |= FlagMask(ManagerProperty.DefaultTasksMax);
		}
	}

	/// <summary>
	/// This is an unsigned 64-bit value from "t". Like every property, it throws from the strict
	/// getter until assigned.
	/// </summary>
	public required ulong TimerSlackNSec
	{
		get
		{
			EnsureSet(ManagerProperty.TimerSlackNSec);
			return _timerSlackNSec;
		}
		set
		{
			_timerSlackNSec = value;
			__set[FlagIndex(ManagerProperty.TimerSlackNSec)] |= FlagMask(ManagerProperty.TimerSlackNSec);
		}
	}

	/// <summary>
	/// This string is read from "s". Its case in ReadFrom and its invalidated-name case both use
	/// the exact key text.
	/// </summary>
	public required string DefaultOOMPolicy
	{
		get
		{
			EnsureSet(ManagerProperty.DefaultOOMPolicy);
			return _defaultOOMPolicy;
		}
		set
		{
			_defaultOOMPolicy = value;
			__set[FlagIndex(ManagerProperty.DefaultOOMPolicy)] |= FlagMask(ManagerProperty.DefaultOOMPolicy);
		}
	}

	/// <summary>
	/// This is the last property declared. Its ReadFrom case is the last one before the default
	/// branch, and its changed-view member closes that list.
	/// </summary>
	public required string CtrlAltDelBurstAction
	{
		get
		{
			EnsureSet(ManagerProperty.CtrlAltDelBurstAction);
			return _ctrlAltDelBurstAction;
		}
		set
		{
			_ctrlAltDelBurstAction = value;
			__set[FlagIndex(ManagerProperty.CtrlAltDelBurstAction)] |= FlagMask(ManagerProperty.CtrlAltDelBurstAction);
		}
	}

	/// <summary>
	/// The length is 109 / 8 + 1 = 14 bytes, the same as PropertiesAllSet. A new array starts all
	/// zero, so a fresh instance has no property marked as set until a setter runs.
	/// </summary>
	private byte[] __set = new byte[(109 /* Last ManagerProperty index */ / 8) + 1];
	/// <summary>
	/// This has the same size and bit layout as __set, but holds invalidation marks instead.
	/// ReadFrom with withInvalidated and SetInvalidated are the only writers, and no shown member
	/// clears it.
	/// </summary>
	private byte[] __invalidated = new byte[(109 /* Last ManagerProperty index */ / 8) + 1];
	/// <summary>
	/// These backing fields hold the raw values. The nullable and changed views read them directly
	/// after doing their own flag check, instead of calling the throwing getters.
	/// </summary>
	private string _version;
	private string _features;
	private string _virtualization;
	private string _architecture;
	private string _tainted;
	private ulong _firmwareTimestamp;
	private ulong _firmwareTimestampMonotonic;
	private ulong _loaderTimestamp;
	private ulong _loaderTimestampMonotonic;
	private ulong _kernelTimestamp;
	private ulong _kernelTimestampMonotonic;
	private ulong _initRDTimestamp;
	private ulong _initRDTimestampMonotonic;
	private ulong _userspaceTimestamp;
	private ulong _userspaceTimestampMonotonic;
	private ulong _finishTimestamp;
	private ulong _finishTimestampMonotonic;
	private ulong _securityStartTimestamp;
	private ulong _securityStartTimestampMonotonic;
	private ulong _securityFinishTimestamp;
	private ulong _securityFinishTimestampMonotonic;
	private ulong _generatorsStartTimestamp;
	private ulong _generatorsStartTimestampMonotonic;
	private ulong _generatorsFinishTimestamp;
	private ulong _generatorsFinishTimestampMonotonic;
	private ulong _unitsLoadStartTimestamp;
	private ulong _unitsLoadStartTimestampMonotonic;
	private ulong _unitsLoadFinishTimestamp;
	private ulong _unitsLoadFinishTimestampMonotonic;
	private ulong _initRDSecurityStartTimestamp;
	private ulong _initRDSecurityStartTimestampMonotonic;
	private ulong _initRDSecurityFinishTimestamp;
	private ulong _initRDSecurityFinishTimestampMonotonic;
	private ulong _initRDGeneratorsStartTimestamp;
	private ulong _initRDGeneratorsStartTimestampMonotonic;
	private ulong _initRDGeneratorsFinishTimestamp;
	private ulong _initRDGeneratorsFinishTimestampMonotonic;
	private ulong _initRDUnitsLoadStartTimestamp;
	private ulong _initRDUnitsLoadStartTimestampMonotonic;
	private ulong _initRDUnitsLoadFinishTimestamp;
	private ulong _initRDUnitsLoadFinishTimestampMonotonic;
	private string _logLevel;
	private string _logTarget;
	private uint _nNames;
	private uint _nFailedUnits;
	private uint _nJobs;
	private uint _nInstalledJobs;
	private uint _nFailedJobs;
	private double _progress;
	/// <summary>
	/// This field holds whatever array reference was last assigned, or null before any assignment.
	/// </summary>
	private string[] _environment;
	private bool _confirmSpawn;
	private bool _showStatus;
	private string[] _unitPath;
	private string _defaultStandardOutput;
	private string _defaultStandardError;
	private ulong _runtimeWatchdogUSec;
	private ulong _rebootWatchdogUSec;
	private ulong _kExecWatchdogUSec;
	private bool _serviceWatchdogs;
	private string _controlGroup;
	private string _systemState;
	/// <summary>
	/// This field is a single byte, matching the "y" wire type read for ExitCode.
	/// </summary>
	private byte _exitCode;
	private ulong _defaultTimerAccuracyUSec;
	private ulong _defaultTimeoutStartUSec;
	private ulong _defaultTimeoutStopUSec;
	private ulong _defaultTimeoutAbortUSec;
	private ulong _defaultRestartUSec;
	private ulong _defaultStartLimitIntervalUSec;
	private uint _defaultStartLimitBurst;
	private bool _defaultCPUAccounting;
	private bool _defaultBlockIOAccounting;
	private bool _defaultMemoryAccounting;
	private bool _defaultTasksAccounting;
	private ulong _defaultLimitCPU;
	private ulong _defaultLimitCPUSoft;
	private ulong _defaultLimitFSIZE;
	private ulong _defaultLimitFSIZESoft;
	private ulong _defaultLimitDATA;
	private ulong _defaultLimitDATASoft;
	private ulong _defaultLimitSTACK;
	private ulong _defaultLimitSTACKSoft;
	private ulong _defaultLimitCORE;
	private ulong _defaultLimitCORESoft;
	private ulong _defaultLimitRSS;
	private ulong _defaultLimitRSSSoft;
	private ulong _defaultLimitNOFILE;
	private ulong _defaultLimitNOFILESoft;
	private ulong _defaultLimitAS;
	private ulong _defaultLimitASSoft;
	private ulong _defaultLimitNPROC;
	private ulong _defaultLimitNPROCSoft;
	private ulong _defaultLimitMEMLOCK;
	private ulong _defaultLimitMEMLOCKSoft;
	private ulong _defaultLimitLOCKS;
	private ulong _defaultLimitLOCKSSoft;
	private ulong _defaultLimitSIGPENDING;
	private ulong _defaultLimitSIGPENDINGSoft;
	private ulong _defaultLimitMSGQUEUE;
	private ulong _defaultLimitMSGQUEUESoft;
	private ulong _defaultLimitNICE;
	private ulong _defaultLimitNICESoft;
	private ulong _defaultLimitRTPRIO;
	private ulong _defaultLimitRTPRIOSoft;
	private ulong _defaultLimitRTTIME;
	private ulong _defaultLimitRTTIMESoft;
	private ulong _defaultTasksMax;
	private ulong _timerSlackNSec;
	private string _defaultOOMPolicy;
	private string _ctrlAltDelBurstAction;

	/// <summary>
	/// Because every property is required, code calling this constructor must assign all of them in
	/// an object initializer. Each assignment runs its setter, so the __set bits fill up as the
	/// mask expects.
	/// </summary>
	public ManagerProperties()
	{ }
	/// <summary>
	/// The attribute tells the compiler that this constructor satisfies the required members, so
	/// CreateUninitialized can build an instance with no initializer. The body assigns nothing, so
	/// every flag bit starts off.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private ManagerProperties(bool m)
	{ }

	/// <summary>
	/// Each member of the nullable view returns the field when its bit in __set is on, and null
	/// otherwise. A missing property therefore never throws here.
	/// </summary>
	string? INullableManagerProperties.Version => IsSet(ManagerProperty.Version) ? _version : null;
	string? INullableManagerProperties.Features => IsSet(ManagerProperty.Features) ? _features : null;
	string? INullableManagerProperties.Virtualization => IsSet(ManagerProperty.Virtualization) ? _virtualization : null;
	string? INullableManagerProperties.Architecture => IsSet(ManagerProperty.Architecture) ? _architecture : null;
	string? INullableManagerProperties.Tainted => IsSet(ManagerProperty.Tainted) ? _tainted : null;
	/// <summary>
	/// For value types the ternary produces a nullable value, so a timestamp that arrived as 0
	/// yields 0 while one that never arrived yields null.
	/// </summary>
	ulong? INullableManagerProperties.FirmwareTimestamp => IsSet(ManagerProperty.FirmwareTimestamp) ? _firmwareTimestamp : null;
	ulong? INullableManagerProperties.FirmwareTimestampMonotonic => IsSet(ManagerProperty.FirmwareTimestampMonotonic) ? _firmwareTimestampMonotonic : null;
	ulong? INullableManagerProperties.LoaderTimestamp => IsSet(ManagerProperty.LoaderTimestamp) ? _loaderTimestamp : null;
	ulong? INullableManagerProperties.LoaderTimestampMonotonic => IsSet(ManagerProperty.LoaderTimestampMonotonic) ? _loaderTimestampMonotonic : null;
	ulong? INullableManagerProperties.KernelTimestamp => IsSet(ManagerProperty.KernelTimestamp) ? _kernelTimestamp : null;
	ulong? INullableManagerProperties.KernelTimestampMonotonic => IsSet(ManagerProperty.KernelTimestampMonotonic) ? _kernelTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDTimestamp => IsSet(ManagerProperty.InitRDTimestamp) ? _initRDTimestamp : null;
	ulong? INullableManagerProperties.InitRDTimestampMonotonic => IsSet(ManagerProperty.InitRDTimestampMonotonic) ? _initRDTimestampMonotonic : null;
	ulong? INullableManagerProperties.UserspaceTimestamp => IsSet(ManagerProperty.UserspaceTimestamp) ? _userspaceTimestamp : null;
	ulong? INullableManagerProperties.UserspaceTimestampMonotonic => IsSet(ManagerProperty.UserspaceTimestampMonotonic) ? _userspaceTimestampMonotonic : null;
	ulong? INullableManagerProperties.FinishTimestamp => IsSet(ManagerProperty.FinishTimestamp) ? _finishTimestamp : null;
	ulong? INullableManagerProperties.FinishTimestampMonotonic => IsSet(ManagerProperty.FinishTimestampMonotonic) ? _finishTimestampMonotonic : null;
	ulong? INullableManagerProperties.SecurityStartTimestamp => IsSet(ManagerProperty.SecurityStartTimestamp) ? _securityStartTimestamp : null;
	ulong? INullableManagerProperties.SecurityStartTimestampMonotonic => IsSet(ManagerProperty.SecurityStartTimestampMonotonic) ? _securityStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.SecurityFinishTimestamp => IsSet(ManagerProperty.SecurityFinishTimestamp) ? _securityFinishTimestamp : null;
	ulong? INullableManagerProperties.SecurityFinishTimestampMonotonic => IsSet(ManagerProperty.SecurityFinishTimestampMonotonic) ? _securityFinishTimestampMonotonic : null;
	ulong? INullableManagerProperties.GeneratorsStartTimestamp => IsSet(ManagerProperty.GeneratorsStartTimestamp) ? _generatorsStartTimestamp : null;
	ulong? INullableManagerProperties.GeneratorsStartTimestampMonotonic => IsSet(ManagerProperty.GeneratorsStartTimestampMonotonic) ? _generatorsStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.GeneratorsFinishTimestamp => IsSet(ManagerProperty.GeneratorsFinishTimestamp) ? _generatorsFinishTimestamp : null;
	ulong? INullableManagerProperties.GeneratorsFinishTimestampMonotonic => IsSet(ManagerProperty.GeneratorsFinishTimestampMonotonic) ? _generatorsFinishTimestampMonotonic : null;
	ulong? INullableManagerProperties.UnitsLoadStartTimestamp => IsSet(ManagerProperty.UnitsLoadStartTimestamp) ? _unitsLoadStartTimestamp : null;
	ulong? INullableManagerProperties.UnitsLoadStartTimestampMonotonic => IsSet(ManagerProperty.UnitsLoadStartTimestampMonotonic) ? _unitsLoadStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.UnitsLoadFinishTimestamp => IsSet(ManagerProperty.UnitsLoadFinishTimestamp) ? _unitsLoadFinishTimestamp : null;
	ulong? INullableManagerProperties.UnitsLoadFinishTimestampMonotonic => IsSet(ManagerProperty.UnitsLoadFinishTimestampMonotonic) ? _unitsLoadFinishTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDSecurityStartTimestamp => IsSet(ManagerProperty.InitRDSecurityStartTimestamp) ? _initRDSecurityStartTimestamp : null;
	ulong? INullableManagerProperties.InitRDSecurityStartTimestampMonotonic => IsSet(ManagerProperty.InitRDSecurityStartTimestampMonotonic) ? _initRDSecurityStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDSecurityFinishTimestamp => IsSet(ManagerProperty.InitRDSecurityFinishTimestamp) ? _initRDSecurityFinishTimestamp : null;
	ulong? INullableManagerProperties.InitRDSecurityFinishTimestampMonotonic => IsSet(ManagerProperty.InitRDSecurityFinishTimestampMonotonic) ? _initRDSecurityFinishTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDGeneratorsStartTimestamp => IsSet(ManagerProperty.InitRDGeneratorsStartTimestamp) ? _initRDGeneratorsStartTimestamp : null;
	ulong? INullableManagerProperties.InitRDGeneratorsStartTimestampMonotonic => IsSet(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic) ? _initRDGeneratorsStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDGeneratorsFinishTimestamp => IsSet(ManagerProperty.InitRDGeneratorsFinishTimestamp) ? _initRDGeneratorsFinishTimestamp : null;
	ulong? INullableManagerProperties.InitRDGeneratorsFinishTimestampMonotonic => IsSet(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic) ? _initRDGeneratorsFinishTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDUnitsLoadStartTimestamp => IsSet(ManagerProperty.InitRDUnitsLoadStartTimestamp) ? _initRDUnitsLoadStartTimestamp : null;
	ulong? INullableManagerProperties.InitRDUnitsLoadStartTimestampMonotonic => IsSet(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic) ? _initRDUnitsLoadStartTimestampMonotonic : null;
	ulong? INullableManagerProperties.InitRDUnitsLoadFinishTimestamp => IsSet(ManagerProperty.InitRDUnitsLoadFinishTimestamp) ? _initRDUnitsLoadFinishTimestamp : null;
	ulong? INullableManagerProperties.InitRDUnitsLoadFinishTimestampMonotonic => IsSet(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic) ? _initRDUnitsLoadFinishTimestampMonotonic : null;
	string? INullableManagerProperties.LogLevel => IsSet(ManagerProperty.LogLevel) ? _logLevel : null;
	string? INullableManagerProperties.LogTarget => IsSet(ManagerProperty.LogTarget) ? _logTarget : null;
	/// <summary>
	/// This is a uint counter shown as uint?. Null means the key never arrived, and 0 means it
	/// arrived as zero.
	/// </summary>
	uint? INullableManagerProperties.NNames => IsSet(ManagerProperty.NNames) ? _nNames : null;
	uint? INullableManagerProperties.NFailedUnits => IsSet(ManagerProperty.NFailedUnits) ? _nFailedUnits : null;
	uint? INullableManagerProperties.NJobs => IsSet(ManagerProperty.NJobs) ? _nJobs : null;
	uint? INullableManagerProperties.NInstalledJobs => IsSet(ManagerProperty.NInstalledJobs) ? _nInstalledJobs : null;
	uint? INullableManagerProperties.NFailedJobs => IsSet(ManagerProperty.NFailedJobs) ? _nFailedJobs : null;
	/// <summary>
	/// Null here means Progress was never assigned. Any double that was stored, including NaN, is
	/// returned as is.
	/// </summary>
	double? INullableManagerProperties.Progress => IsSet(ManagerProperty.Progress) ? _progress : null;
	/// <summary>
	/// Returns the stored array reference when set. Null comes back either when the property was
	/// never assigned or when it was assigned null.
	/// </summary>
	string[]? INullableManagerProperties.Environment => IsSet(ManagerProperty.Environment) ? _environment : null;
	bool? INullableManagerProperties.ConfirmSpawn => IsSet(ManagerProperty.ConfirmSpawn) ? _confirmSpawn : null;
	bool? INullableManagerProperties.ShowStatus => IsSet(ManagerProperty.ShowStatus) ? _showStatus : null;
	string[]? INullableManagerProperties.UnitPath => IsSet(ManagerProperty.UnitPath) ? _unitPath : null;
	string? INullableManagerProperties.DefaultStandardOutput => IsSet(ManagerProperty.DefaultStandardOutput) ? _defaultStandardOutput : null;
	string? INullableManagerProperties.DefaultStandardError => IsSet(ManagerProperty.DefaultStandardError) ? _defaultStandardError : null;
	ulong? INullableManagerProperties.RuntimeWatchdogUSec => IsSet(ManagerProperty.RuntimeWatchdogUSec) ? _runtimeWatchdogUSec : null;
	ulong? INullableManagerProperties.RebootWatchdogUSec => IsSet(ManagerProperty.RebootWatchdogUSec) ? _rebootWatchdogUSec : null;
	ulong? INullableManagerProperties.KExecWatchdogUSec => IsSet(ManagerProperty.KExecWatchdogUSec) ? _kExecWatchdogUSec : null;
	bool? INullableManagerProperties.ServiceWatchdogs => IsSet(ManagerProperty.ServiceWatchdogs) ? _serviceWatchdogs : null;
	string? INullableManagerProperties.ControlGroup => IsSet(ManagerProperty.ControlGroup) ? _controlGroup : null;
	string? INullableManagerProperties.SystemState => IsSet(ManagerProperty.SystemState) ? _systemState : null;
	/// <summary>
	/// The byte is widened to byte?, so an ExitCode of 0 that arrived is still told apart from an
	/// absent one.
	/// </summary>
	byte? INullableManagerProperties.ExitCode => IsSet(ManagerProperty.ExitCode) ? _exitCode : null;
	ulong? INullableManagerProperties.DefaultTimerAccuracyUSec => IsSet(ManagerProperty.DefaultTimerAccuracyUSec) ? _defaultTimerAccuracyUSec : null;
	ulong? INullableManagerProperties.DefaultTimeoutStartUSec => IsSet(ManagerProperty.DefaultTimeoutStartUSec) ? _defaultTimeoutStartUSec : null;
	ulong? INullableManagerProperties.DefaultTimeoutStopUSec => IsSet(ManagerProperty.DefaultTimeoutStopUSec) ? _defaultTimeoutStopUSec : null;
	ulong? INullableManagerProperties.DefaultTimeoutAbortUSec => IsSet(ManagerProperty.DefaultTimeoutAbortUSec) ? _defaultTimeoutAbortUSec : null;
	ulong? INullableManagerProperties.DefaultRestartUSec => IsSet(ManagerProperty.DefaultRestartUSec) ? _defaultRestartUSec : null;
	ulong? INullableManagerProperties.DefaultStartLimitIntervalUSec => IsSet(ManagerProperty.DefaultStartLimitIntervalUSec) ? _defaultStartLimitIntervalUSec : null;
	uint? INullableManagerProperties.DefaultStartLimitBurst => IsSet(ManagerProperty.DefaultStartLimitBurst) ? _defaultStartLimitBurst : null;
	bool? INullableManagerProperties.DefaultCPUAccounting => IsSet(ManagerProperty.DefaultCPUAccounting) ? _defaultCPUAccounting : null;
	bool? INullableManagerProperties.DefaultBlockIOAccounting => IsSet(ManagerProperty.DefaultBlockIOAccounting) ? _defaultBlockIOAccounting : null;
	bool? INullableManagerProperties.DefaultMemoryAccounting => IsSet(ManagerProperty.DefaultMemoryAccounting) ? _defaultMemoryAccounting : null;
	bool? INullableManagerProperties.DefaultTasksAccounting => IsSet(ManagerProperty.DefaultTasksAccounting) ? _defaultTasksAccounting : null;
	ulong? INullableManagerProperties.DefaultLimitCPU => IsSet(ManagerProperty.DefaultLimitCPU) ? _defaultLimitCPU : null;
	ulong? INullableManagerProperties.DefaultLimitCPUSoft => IsSet(ManagerProperty.DefaultLimitCPUSoft) ? _defaultLimitCPUSoft : null;
	ulong? INullableManagerProperties.DefaultLimitFSIZE => IsSet(ManagerProperty.DefaultLimitFSIZE) ? _defaultLimitFSIZE : null;
	ulong? INullableManagerProperties.DefaultLimitFSIZESoft => IsSet(ManagerProperty.DefaultLimitFSIZESoft) ? _defaultLimitFSIZESoft : null;
	ulong? INullableManagerProperties.DefaultLimitDATA => IsSet(ManagerProperty.DefaultLimitDATA) ? _defaultLimitDATA : null;
	ulong? INullableManagerProperties.DefaultLimitDATASoft => IsSet(ManagerProperty.DefaultLimitDATASoft) ? _defaultLimitDATASoft : null;
	ulong? INullableManagerProperties.DefaultLimitSTACK => IsSet(ManagerProperty.DefaultLimitSTACK) ? _defaultLimitSTACK : null;
	ulong? INullableManagerProperties.DefaultLimitSTACKSoft => IsSet(ManagerProperty.DefaultLimitSTACKSoft) ? _defaultLimitSTACKSoft : null;
	ulong? INullableManagerProperties.DefaultLimitCORE => IsSet(ManagerProperty.DefaultLimitCORE) ? _defaultLimitCORE : null;
	ulong? INullableManagerProperties.DefaultLimitCORESoft => IsSet(ManagerProperty.DefaultLimitCORESoft) ? _defaultLimitCORESoft : null;
	ulong? INullableManagerProperties.DefaultLimitRSS => IsSet(ManagerProperty.DefaultLimitRSS) ? _defaultLimitRSS : null;
	ulong? INullableManagerProperties.DefaultLimitRSSSoft => IsSet(ManagerProperty.DefaultLimitRSSSoft) ? _defaultLimitRSSSoft : null;
	ulong? INullableManagerProperties.DefaultLimitNOFILE => IsSet(ManagerProperty.DefaultLimitNOFILE) ? _defaultLimitNOFILE : null;
	ulong? INullableManagerProperties.DefaultLimitNOFILESoft => IsSet(ManagerProperty.DefaultLimitNOFILESoft) ? _defaultLimitNOFILESoft : null;
	ulong? INullableManagerProperties.DefaultLimitAS => IsSet(ManagerProperty.DefaultLimitAS) ? _defaultLimitAS : null;
	ulong? INullableManagerProperties.DefaultLimitASSoft => IsSet(ManagerProperty.DefaultLimitASSoft) ? _defaultLimitASSoft : null;
	ulong? INullableManagerProperties.DefaultLimitNPROC => IsSet(ManagerProperty.DefaultLimitNPROC) ? _defaultLimitNPROC : null;
	ulong? INullableManagerProperties.DefaultLimitNPROCSoft => IsSet(ManagerProperty.DefaultLimitNPROCSoft) ? _defaultLimitNPROCSoft : null;
	ulong? INullableManagerProperties.DefaultLimitMEMLOCK => IsSet(ManagerProperty.DefaultLimitMEMLOCK) ? _defaultLimitMEMLOCK : null;
	ulong? INullableManagerProperties.DefaultLimitMEMLOCKSoft => IsSet(ManagerProperty.DefaultLimitMEMLOCKSoft) ? _defaultLimitMEMLOCKSoft : null;
	ulong? INullableManagerProperties.DefaultLimitLOCKS => IsSet(ManagerProperty.DefaultLimitLOCKS) ? _defaultLimitLOCKS : null;
	ulong? INullableManagerProperties.DefaultLimitLOCKSSoft => IsSet(ManagerProperty.DefaultLimitLOCKSSoft) ? _defaultLimitLOCKSSoft : null;
	ulong? INullableManagerProperties.DefaultLimitSIGPENDING => IsSet(ManagerProperty.DefaultLimitSIGPENDING) ? _defaultLimitSIGPENDING : null;
	ulong? INullableManagerProperties.DefaultLimitSIGPENDINGSoft => IsSet(ManagerProperty.DefaultLimitSIGPENDINGSoft) ? _defaultLimitSIGPENDINGSoft : null;
	ulong? INullableManagerProperties.DefaultLimitMSGQUEUE => IsSet(ManagerProperty.DefaultLimitMSGQUEUE) ? _defaultLimitMSGQUEUE : null;
	ulong? INullableManagerProperties.DefaultLimitMSGQUEUESoft => IsSet(ManagerProperty.DefaultLimitMSGQUEUESoft) ? _defaultLimitMSGQUEUESoft : null;
	ulong? INullableManagerProperties.DefaultLimitNICE => IsSet(ManagerProperty.DefaultLimitNICE) ? _defaultLimitNICE : null;
	ulong? INullableManagerProperties.DefaultLimitNICESoft => IsSet(ManagerProperty.DefaultLimitNICESoft) ? _defaultLimitNICESoft : null;
	ulong? INullableManagerProperties.DefaultLimitRTPRIO => IsSet(ManagerProperty.DefaultLimitRTPRIO) ? _defaultLimitRTPRIO : null;
	ulong? INullableManagerProperties.DefaultLimitRTPRIOSoft => IsSet(ManagerProperty.DefaultLimitRTPRIOSoft) ? _defaultLimitRTPRIOSoft : null;
	ulong? INullableManagerProperties.DefaultLimitRTTIME => IsSet(ManagerProperty.DefaultLimitRTTIME) ? _defaultLimitRTTIME : null;
	ulong? INullableManagerProperties.DefaultLimitRTTIMESoft => IsSet(ManagerProperty.DefaultLimitRTTIMESoft) ? _defaultLimitRTTIMESoft : null;
	ulong? INullableManagerProperties.DefaultTasksMax => IsSet(ManagerProperty.DefaultTasksMax) ? _defaultTasksMax : null;
	ulong? INullableManagerProperties.TimerSlackNSec => IsSet(ManagerProperty.TimerSlackNSec) ? _timerSlackNSec : null;
	string? INullableManagerProperties.DefaultOOMPolicy => IsSet(ManagerProperty.DefaultOOMPolicy) ? _defaultOOMPolicy : null;
	/// <summary>
	/// This is the last nullable member. Like the others, it reads the field without touching
	/// __invalidated, so invalidation alone still gives null.
	/// </summary>
	string? INullableManagerProperties.CtrlAltDelBurstAction => IsSet(ManagerProperty.CtrlAltDelBurstAction) ? _ctrlAltDelBurstAction : null;
	/// <summary>
	/// A property counts as changed when it either carries a value or was listed as invalidated.
	/// For example, a dictionary without Version whose invalidated list names Version leaves IsSet
	/// false and IsInvalidated true, so this returns true, the nullable Version is null and the
	/// strict getter throws.
	/// </summary>
	bool IChangedManagerProperties.HasVersionChanged => IsSet(ManagerProperty.Version) || IsInvalidated(ManagerProperty.Version);
	bool IChangedManagerProperties.HasFeaturesChanged => IsSet(ManagerProperty.Features) || IsInvalidated(ManagerProperty.Features);
	bool IChangedManagerProperties.HasVirtualizationChanged => IsSet(ManagerProperty.Virtualization) || IsInvalidated(ManagerProperty.Virtualization);
	bool IChangedManagerProperties.HasArchitectureChanged => IsSet(ManagerProperty.Architecture) || IsInvalidated(ManagerProperty.Architecture);
	bool IChangedManagerProperties.HasTaintedChanged => IsSet(ManagerProperty.Tainted) || IsInvalidated(ManagerProperty.Tainted);
	bool IChangedManagerProperties.HasFirmwareTimestampChanged => IsSet(ManagerProperty.FirmwareTimestamp) || IsInvalidated(ManagerProperty.FirmwareTimestamp);
	bool IChangedManagerProperties.HasFirmwareTimestampMonotonicChanged => IsSet(ManagerProperty.FirmwareTimestampMonotonic) || IsInvalidated(ManagerProperty.FirmwareTimestampMonotonic);
	bool IChangedManagerProperties.HasLoaderTimestampChanged => IsSet(ManagerProperty.LoaderTimestamp) || IsInvalidated(ManagerProperty.LoaderTimestamp);
	bool IChangedManagerProperties.HasLoaderTimestampMonotonicChanged => IsSet(ManagerProperty.LoaderTimestampMonotonic) || IsInvalidated(ManagerProperty.LoaderTimestampMonotonic);
	bool IChangedManagerProperties.HasKernelTimestampChanged => IsSet(ManagerProperty.KernelTimestamp) || IsInvalidated(ManagerProperty.KernelTimestamp);
	bool IChangedManagerProperties.HasKernelTimestampMonotonicChanged => IsSet(ManagerProperty.KernelTimestampMonotonic) || IsInvalidated(ManagerProperty.KernelTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDTimestampChanged => IsSet(ManagerProperty.InitRDTimestamp) || IsInvalidated(ManagerProperty.InitRDTimestamp);
	bool IChangedManagerProperties.HasInitRDTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDTimestampMonotonic);
	bool IChangedManagerProperties.HasUserspaceTimestampChanged => IsSet(ManagerProperty.UserspaceTimestamp) || IsInvalidated(ManagerProperty.UserspaceTimestamp);
	bool IChangedManagerProperties.HasUserspaceTimestampMonotonicChanged => IsSet(ManagerProperty.UserspaceTimestampMonotonic) || IsInvalidated(ManagerProperty.UserspaceTimestampMonotonic);
	bool IChangedManagerProperties.HasFinishTimestampChanged => IsSet(ManagerProperty.FinishTimestamp) || IsInvalidated(ManagerProperty.FinishTimestamp);
	bool IChangedManagerProperties.HasFinishTimestampMonotonicChanged => IsSet(ManagerProperty.FinishTimestampMonotonic) || IsInvalidated(ManagerProperty.FinishTimestampMonotonic);
	bool IChangedManagerProperties.HasSecurityStartTimestampChanged => IsSet(ManagerProperty.SecurityStartTimestamp) || IsInvalidated(ManagerProperty.SecurityStartTimestamp);
	bool IChangedManagerProperties.HasSecurityStartTimestampMonotonicChanged => IsSet(ManagerProperty.SecurityStartTimestampMonotonic) || IsInvalidated(ManagerProperty.SecurityStartTimestampMonotonic);
	bool IChangedManagerProperties.HasSecurityFinishTimestampChanged => IsSet(ManagerProperty.SecurityFinishTimestamp) || IsInvalidated(ManagerProperty.SecurityFinishTimestamp);
	bool IChangedManagerProperties.HasSecurityFinishTimestampMonotonicChanged => IsSet(ManagerProperty.SecurityFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.SecurityFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasGeneratorsStartTimestampChanged => IsSet(ManagerProperty.GeneratorsStartTimestamp) || IsInvalidated(ManagerProperty.GeneratorsStartTimestamp);
	bool IChangedManagerProperties.HasGeneratorsStartTimestampMonotonicChanged => IsSet(ManagerProperty.GeneratorsStartTimestampMonotonic) || IsInvalidated(ManagerProperty.GeneratorsStartTimestampMonotonic);
	bool IChangedManagerProperties.HasGeneratorsFinishTimestampChanged => IsSet(ManagerProperty.GeneratorsFinishTimestamp) || IsInvalidated(ManagerProperty.GeneratorsFinishTimestamp);
	bool IChangedManagerProperties.HasGeneratorsFinishTimestampMonotonicChanged => IsSet(ManagerProperty.GeneratorsFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.GeneratorsFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasUnitsLoadStartTimestampChanged => IsSet(ManagerProperty.UnitsLoadStartTimestamp) || IsInvalidated(ManagerProperty.UnitsLoadStartTimestamp);
	bool IChangedManagerProperties.HasUnitsLoadStartTimestampMonotonicChanged => IsSet(ManagerProperty.UnitsLoadStartTimestampMonotonic) || IsInvalidated(ManagerProperty.UnitsLoadStartTimestampMonotonic);
	bool IChangedManagerProperties.HasUnitsLoadFinishTimestampChanged => IsSet(ManagerProperty.UnitsLoadFinishTimestamp) || IsInvalidated(ManagerProperty.UnitsLoadFinishTimestamp);
	bool IChangedManagerProperties.HasUnitsLoadFinishTimestampMonotonicChanged => IsSet(ManagerProperty.UnitsLoadFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.UnitsLoadFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDSecurityStartTimestampChanged => IsSet(ManagerProperty.InitRDSecurityStartTimestamp) || IsInvalidated(ManagerProperty.InitRDSecurityStartTimestamp);
	bool IChangedManagerProperties.HasInitRDSecurityStartTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDSecurityStartTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDSecurityStartTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDSecurityFinishTimestampChanged => IsSet(ManagerProperty.InitRDSecurityFinishTimestamp) || IsInvalidated(ManagerProperty.InitRDSecurityFinishTimestamp);
	bool IChangedManagerProperties.HasInitRDSecurityFinishTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDSecurityFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDSecurityFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDGeneratorsStartTimestampChanged => IsSet(ManagerProperty.InitRDGeneratorsStartTimestamp) || IsInvalidated(ManagerProperty.InitRDGeneratorsStartTimestamp);
	bool IChangedManagerProperties.HasInitRDGeneratorsStartTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDGeneratorsFinishTimestampChanged => IsSet(ManagerProperty.InitRDGeneratorsFinishTimestamp) || IsInvalidated(ManagerProperty.InitRDGeneratorsFinishTimestamp);
	bool IChangedManagerProperties.HasInitRDGeneratorsFinishTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDUnitsLoadStartTimestampChanged => IsSet(ManagerProperty.InitRDUnitsLoadStartTimestamp) || IsInvalidated(ManagerProperty.InitRDUnitsLoadStartTimestamp);
	bool IChangedManagerProperties.HasInitRDUnitsLoadStartTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic);
	bool IChangedManagerProperties.HasInitRDUnitsLoadFinishTimestampChanged => IsSet(ManagerProperty.InitRDUnitsLoadFinishTimestamp) || IsInvalidated(ManagerProperty.InitRDUnitsLoadFinishTimestamp);
	bool IChangedManagerProperties.HasInitRDUnitsLoadFinishTimestampMonotonicChanged => IsSet(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic) || IsInvalidated(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic);
	bool IChangedManagerProperties.HasLogLevelChanged => IsSet(ManagerProperty.LogLevel) || IsInvalidated(ManagerProperty.LogLevel);
	bool IChangedManagerProperties.HasLogTargetChanged => IsSet(ManagerProperty.LogTarget) || IsInvalidated(ManagerProperty.LogTarget);
	bool IChangedManagerProperties.HasNNamesChanged => IsSet(ManagerProperty.NNames) || IsInvalidated(ManagerProperty.NNames);
	bool IChangedManagerProperties.HasNFailedUnitsChanged => IsSet(ManagerProperty.NFailedUnits) || IsInvalidated(ManagerProperty.NFailedUnits);
	bool IChangedManagerProperties.HasNJobsChanged => IsSet(ManagerProperty.NJobs) || IsInvalidated(ManagerProperty.NJobs);
	bool IChangedManagerProperties.HasNInstalledJobsChanged => IsSet(ManagerProperty.NInstalledJobs) || IsInvalidated(ManagerProperty.NInstalledJobs);
	bool IChangedManagerProperties.HasNFailedJobsChanged => IsSet(ManagerProperty.NFailedJobs) || IsInvalidated(ManagerProperty.NFailedJobs);
	bool IChangedManagerProperties.HasProgressChanged => IsSet(ManagerProperty.Progress) || IsInvalidated(ManagerProperty.Progress);
	/// <summary>
	/// For this array-valued property, changed means only that the set or invalidated bit is on.
	/// The array contents are never compared with anything earlier.
	/// </summary>
	bool IChangedManagerProperties.HasEnvironmentChanged => IsSet(ManagerProperty.Environment) || IsInvalidated(ManagerProperty.Environment);
	bool IChangedManagerProperties.HasConfirmSpawnChanged => IsSet(ManagerProperty.ConfirmSpawn) || IsInvalidated(ManagerProperty.ConfirmSpawn);
	bool IChangedManagerProperties.HasShowStatusChanged => IsSet(ManagerProperty.ShowStatus) || IsInvalidated(ManagerProperty.ShowStatus);
	bool IChangedManagerProperties.HasUnitPathChanged => IsSet(ManagerProperty.UnitPath) || IsInvalidated(ManagerProperty.UnitPath);
	bool IChangedManagerProperties.HasDefaultStandardOutputChanged => IsSet(ManagerProperty.DefaultStandardOutput) || IsInvalidated(ManagerProperty.DefaultStandardOutput);
	bool IChangedManagerProperties.HasDefaultStandardErrorChanged => IsSet(ManagerProperty.DefaultStandardError) || IsInvalidated(ManagerProperty.DefaultStandardError);
	bool IChangedManagerProperties.HasRuntimeWatchdogUSecChanged => IsSet(ManagerProperty.RuntimeWatchdogUSec) || IsInvalidated(ManagerProperty.RuntimeWatchdogUSec);
	bool IChangedManagerProperties.HasRebootWatchdogUSecChanged => IsSet(ManagerProperty.RebootWatchdogUSec) || IsInvalidated(ManagerProperty.RebootWatchdogUSec);
	bool IChangedManagerProperties.HasKExecWatchdogUSecChanged => IsSet(ManagerProperty.KExecWatchdogUSec) || IsInvalidated(ManagerProperty.KExecWatchdogUSec);
	bool IChangedManagerProperties.HasServiceWatchdogsChanged => IsSet(ManagerProperty.ServiceWatchdogs) || IsInvalidated(ManagerProperty.ServiceWatchdogs);
	bool IChangedManagerProperties.HasControlGroupChanged => IsSet(ManagerProperty.ControlGroup) || IsInvalidated(ManagerProperty.ControlGroup);
	bool IChangedManagerProperties.HasSystemStateChanged => IsSet(ManagerProperty.SystemState) || IsInvalidated(ManagerProperty.SystemState);
	/// <summary>
	/// ExitCode counts as changed whenever its key arrived, even with the same value as before,
	/// because no earlier value is kept for comparison.
	/// </summary>
	bool IChangedManagerProperties.HasExitCodeChanged => IsSet(ManagerProperty.ExitCode) || IsInvalidated(ManagerProperty.ExitCode);
	bool IChangedManagerProperties.HasDefaultTimerAccuracyUSecChanged => IsSet(ManagerProperty.DefaultTimerAccuracyUSec) || IsInvalidated(ManagerProperty.DefaultTimerAccuracyUSec);
	bool IChangedManagerProperties.HasDefaultTimeoutStartUSecChanged => IsSet(ManagerProperty.DefaultTimeoutStartUSec) || IsInvalidated(ManagerProperty.DefaultTimeoutStartUSec);
	bool IChangedManagerProperties.HasDefaultTimeoutStopUSecChanged => IsSet(ManagerProperty.DefaultTimeoutStopUSec) || IsInvalidated(ManagerProperty.DefaultTimeoutStopUSec);
	bool IChangedManagerProperties.HasDefaultTimeoutAbortUSecChanged => IsSet(ManagerProperty.DefaultTimeoutAbortUSec) || IsInvalidated(ManagerProperty.DefaultTimeoutAbortUSec);
	bool IChangedManagerProperties.HasDefaultRestartUSecChanged => IsSet(ManagerProperty.DefaultRestartUSec) || IsInvalidated(ManagerProperty.DefaultRestartUSec);
	bool IChangedManagerProperties.HasDefaultStartLimitIntervalUSecChanged => IsSet(ManagerProperty.DefaultStartLimitIntervalUSec) || IsInvalidated(ManagerProperty.DefaultStartLimitIntervalUSec);
	bool IChangedManagerProperties.HasDefaultStartLimitBurstChanged => IsSet(ManagerProperty.DefaultStartLimitBurst) || IsInvalidated(ManagerProperty.DefaultStartLimitBurst);
	bool IChangedManagerProperties.HasDefaultCPUAccountingChanged => IsSet(ManagerProperty.DefaultCPUAccounting) || IsInvalidated(ManagerProperty.DefaultCPUAccounting);
	bool IChangedManagerProperties.HasDefaultBlockIOAccountingChanged => IsSet(ManagerProperty.DefaultBlockIOAccounting) || IsInvalidated(ManagerProperty.DefaultBlockIOAccounting);
	bool IChangedManagerProperties.HasDefaultMemoryAccountingChanged => IsSet(ManagerProperty.DefaultMemoryAccounting) || IsInvalidated(ManagerProperty.DefaultMemoryAccounting);
	bool IChangedManagerProperties.HasDefaultTasksAccountingChanged => IsSet(ManagerProperty.DefaultTasksAccounting) || IsInvalidated(ManagerProperty.DefaultTasksAccounting);
	bool IChangedManagerProperties.HasDefaultLimitCPUChanged => IsSet(ManagerProperty.DefaultLimitCPU) || IsInvalidated(ManagerProperty.DefaultLimitCPU);
	bool IChangedManagerProperties.HasDefaultLimitCPUSoftChanged => IsSet(ManagerProperty.DefaultLimitCPUSoft) || IsInvalidated(ManagerProperty.DefaultLimitCPUSoft);
	bool IChangedManagerProperties.HasDefaultLimitFSIZEChanged => IsSet(ManagerProperty.DefaultLimitFSIZE) || IsInvalidated(ManagerProperty.DefaultLimitFSIZE);
	bool IChangedManagerProperties.HasDefaultLimitFSIZESoftChanged => IsSet(ManagerProperty.DefaultLimitFSIZESoft) || IsInvalidated(ManagerProperty.DefaultLimitFSIZESoft);
	bool IChangedManagerProperties.HasDefaultLimitDATAChanged => IsSet(ManagerProperty.DefaultLimitDATA) || IsInvalidated(ManagerProperty.DefaultLimitDATA);
	bool IChangedManagerProperties.HasDefaultLimitDATASoftChanged => IsSet(ManagerProperty.DefaultLimitDATASoft) || IsInvalidated(ManagerProperty.DefaultLimitDATASoft);
	bool IChangedManagerProperties.HasDefaultLimitSTACKChanged => IsSet(ManagerProperty.DefaultLimitSTACK) || IsInvalidated(ManagerProperty.DefaultLimitSTACK);
	bool IChangedManagerProperties.HasDefaultLimitSTACKSoftChanged => IsSet(ManagerProperty.DefaultLimitSTACKSoft) || IsInvalidated(ManagerProperty.DefaultLimitSTACKSoft);
	bool IChangedManagerProperties.HasDefaultLimitCOREChanged => IsSet(ManagerProperty.DefaultLimitCORE) || IsInvalidated(ManagerProperty.DefaultLimitCORE);
	bool IChangedManagerProperties.HasDefaultLimitCORESoftChanged => IsSet(ManagerProperty.DefaultLimitCORESoft) || IsInvalidated(ManagerProperty.DefaultLimitCORESoft);
	bool IChangedManagerProperties.HasDefaultLimitRSSChanged => IsSet(ManagerProperty.DefaultLimitRSS) || IsInvalidated(ManagerProperty.DefaultLimitRSS);
	bool IChangedManagerProperties.HasDefaultLimitRSSSoftChanged => IsSet(ManagerProperty.DefaultLimitRSSSoft) || IsInvalidated(ManagerProperty.DefaultLimitRSSSoft);
	bool IChangedManagerProperties.HasDefaultLimitNOFILEChanged => IsSet(ManagerProperty.DefaultLimitNOFILE) || IsInvalidated(ManagerProperty.DefaultLimitNOFILE);
	bool IChangedManagerProperties.HasDefaultLimitNOFILESoftChanged => IsSet(ManagerProperty.DefaultLimitNOFILESoft) || IsInvalidated(ManagerProperty.DefaultLimitNOFILESoft);
	bool IChangedManagerProperties.HasDefaultLimitASChanged => IsSet(ManagerProperty.DefaultLimitAS) || IsInvalidated(ManagerProperty.DefaultLimitAS);
	bool IChangedManagerProperties.HasDefaultLimitASSoftChanged => IsSet(ManagerProperty.DefaultLimitASSoft) || IsInvalidated(ManagerProperty.DefaultLimitASSoft);
	bool IChangedManagerProperties.HasDefaultLimitNPROCChanged => IsSet(ManagerProperty.DefaultLimitNPROC) || IsInvalidated(ManagerProperty.DefaultLimitNPROC);
	bool IChangedManagerProperties.HasDefaultLimitNPROCSoftChanged => IsSet(ManagerProperty.DefaultLimitNPROCSoft) || IsInvalidated(ManagerProperty.DefaultLimitNPROCSoft);
	bool IChangedManagerProperties.HasDefaultLimitMEMLOCKChanged => IsSet(ManagerProperty.DefaultLimitMEMLOCK) || IsInvalidated(ManagerProperty.DefaultLimitMEMLOCK);
	bool IChangedManagerProperties.HasDefaultLimitMEMLOCKSoftChanged => IsSet(ManagerProperty.DefaultLimitMEMLOCKSoft) || IsInvalidated(ManagerProperty.DefaultLimitMEMLOCKSoft);
	bool IChangedManagerProperties.HasDefaultLimitLOCKSChanged => IsSet(ManagerProperty.DefaultLimitLOCKS) || IsInvalidated(ManagerProperty.DefaultLimitLOCKS);
	bool IChangedManagerProperties.HasDefaultLimitLOCKSSoftChanged => IsSet(ManagerProperty.DefaultLimitLOCKSSoft) || IsInvalidated(ManagerProperty.DefaultLimitLOCKSSoft);
	bool IChangedManagerProperties.HasDefaultLimitSIGPENDINGChanged => IsSet(ManagerProperty.DefaultLimitSIGPENDING) || IsInvalidated(ManagerProperty.DefaultLimitSIGPENDING);
	bool IChangedManagerProperties.HasDefaultLimitSIGPENDINGSoftChanged => IsSet(ManagerProperty.DefaultLimitSIGPENDINGSoft) || IsInvalidated(ManagerProperty.DefaultLimitSIGPENDINGSoft);
	bool IChangedManagerProperties.HasDefaultLimitMSGQUEUEChanged => IsSet(ManagerProperty.DefaultLimitMSGQUEUE) || IsInvalidated(ManagerProperty.DefaultLimitMSGQUEUE);
	bool IChangedManagerProperties.HasDefaultLimitMSGQUEUESoftChanged => IsSet(ManagerProperty.DefaultLimitMSGQUEUESoft) || IsInvalidated(ManagerProperty.DefaultLimitMSGQUEUESoft);
	bool IChangedManagerProperties.HasDefaultLimitNICEChanged => IsSet(ManagerProperty.DefaultLimitNICE) || IsInvalidated(ManagerProperty.DefaultLimitNICE);
	bool IChangedManagerProperties.HasDefaultLimitNICESoftChanged => IsSet(ManagerProperty.DefaultLimitNICESoft) || IsInvalidated(ManagerProperty.DefaultLimitNICESoft);
	bool IChangedManagerProperties.HasDefaultLimitRTPRIOChanged => IsSet(ManagerProperty.DefaultLimitRTPRIO) || IsInvalidated(ManagerProperty.DefaultLimitRTPRIO);
	bool IChangedManagerProperties.HasDefaultLimitRTPRIOSoftChanged => IsSet(ManagerProperty.DefaultLimitRTPRIOSoft) || IsInvalidated(ManagerProperty.DefaultLimitRTPRIOSoft);
	bool IChangedManagerProperties.HasDefaultLimitRTTIMEChanged => IsSet(ManagerProperty.DefaultLimitRTTIME) || IsInvalidated(ManagerProperty.DefaultLimitRTTIME);
	bool IChangedManagerProperties.HasDefaultLimitRTTIMESoftChanged => IsSet(ManagerProperty.DefaultLimitRTTIMESoft) || IsInvalidated(ManagerProperty.DefaultLimitRTTIMESoft);
	bool IChangedManagerProperties.HasDefaultTasksMaxChanged => IsSet(ManagerProperty.DefaultTasksMax) || IsInvalidated(ManagerProperty.DefaultTasksMax);
	bool IChangedManagerProperties.HasTimerSlackNSecChanged => IsSet(ManagerProperty.TimerSlackNSec) || IsInvalidated(ManagerProperty.TimerSlackNSec);
	bool IChangedManagerProperties.HasDefaultOOMPolicyChanged => IsSet(ManagerProperty.DefaultOOMPolicy) || IsInvalidated(ManagerProperty.DefaultOOMPolicy);
	/// <summary>
	/// This is the last changed-view member. Both flag arrays are only ever raised, so once any of
	/// these returns true for an instance it stays true.
	/// </summary>
	bool IChangedManagerProperties.HasCtrlAltDelBurstActionChanged => IsSet(ManagerProperty.CtrlAltDelBurstAction) || IsInvalidated(ManagerProperty.CtrlAltDelBurstAction);
	/// <summary>
	/// This method lets a caller holding the nullable view confirm completeness and get the
	/// concrete instance back in one step. It throws when any property is missing and otherwise
	/// returns this same object, whose strict getters can then be read without throwing.
	/// </summary>
	ManagerProperties INullableManagerProperties.EnsureAllPropertiesSet()
	{
		// This delegates to the public EnsureAllPropertiesSet, so both paths raise the same
		// DBusUnexpectedValueException with the same flag dump.
		EnsureAllPropertiesSet();
		// No copy is made. The caller receives this same instance, now typed as the concrete
		// class.
		return this;
	}

	/// <summary>
	/// The bool argument only selects the constructor marked SetsRequiredMembers; its value is not
	/// read. The result has every flag off and is meant to be filled through setters, as ReadFrom
	/// does.
	/// </summary>
	public static ManagerProperties CreateUninitialized()
		=> new(false);

	/// <summary>
	/// The default value of the enum is treated as never set and never invalidated, and returns
	/// false before any array index is computed. For any other value, the result is the one bit
	/// that FlagIndex and FlagMask select in the given array.
	/// </summary>
	private bool HasFlag(byte[] flags, ManagerProperty property)
		=> property != default
		&& (flags[FlagIndex(property)] & FlagMask(property)) != 0;

	/// <summary>
	/// Turns a missing flag into an exception, so every strict getter fails loudly instead of
	/// returning an unfilled field.
	/// </summary>
	private void EnsureSet(ManagerProperty property)
	{
		// Because HasFlag returns false for the default value, passing it here always throws.
		if (!HasFlag(__set, property))
			throw new InvalidOperationException("Property is not set.");
	}

	/// <summary>
	/// This is a non-throwing way to test a single property before using its strict getter. It
	/// returns false for the default value.
	/// </summary>
	public bool IsSet(ManagerProperty property)
		=> HasFlag(__set, property);

	/// <summary>
	/// This reports only the invalidated mark, which is independent of whether a value is also
	/// present.
	/// </summary>
	public bool IsInvalidated(ManagerProperty property)
		=> HasFlag(__invalidated, property);

	/// <summary>
	/// Lets code outside ReadFrom mark a property as invalidated. It raises only the __invalidated
	/// bit and leaves the stored value and its __set bit unchanged.
	/// </summary>
	public void SetInvalidated(ManagerProperty property)
	{
		// The default value is ignored rather than mapped to a bit. The OR makes repeated calls
		// for the same property harmless.
		if (property != default)
			__invalidated[FlagIndex(property)] |= FlagMask(property);
	}

	/// <summary>
	/// Compares all 14 bytes of __set with the mask for exact equality. With one property missing,
	/// its byte differs, for example 254 instead of 255 when the property numbered 1 is absent, and
	/// the result is false. Setters only ever raise mapped bits, so a complete instance matches
	/// exactly.
	/// </summary>
	public bool AreAllPropertiesSet()
		=> PropertiesAllSet.SequenceEqual(__set);

	/// <summary>
	/// This is the check callers use after ReadFrom, because ReadFrom itself returns a partly
	/// filled instance without complaint when keys are missing.
	/// </summary>
	public void EnsureAllPropertiesSet()
	{
		// The message includes __set as hyphen-separated hex bytes. A complete set would print as
		// thirteen "FF" groups followed by "1F", so any other byte shows which group of eight
		// properties has a gap.
		if (!AreAllPropertiesSet())
			throw new DBusUnexpectedValueException($"Not all properties have been set ({BitConverter.ToString(__set)}).");
	}

	/// <summary>
	/// Reads a dictionary of property names to variants from the message that reader walks, and
	/// builds an instance from it. The reader is passed by ref, so its position advances for the
	/// caller: on return it sits just past the dictionary, or past the following string array when
	/// withInvalidated is true. Missing keys are left unset and are not reported here.
	/// </summary>
	public static ManagerProperties ReadFrom(ref Reader reader, bool withInvalidated)
	{
		// This starts from an instance with every flag off, so after the loop exactly the keys
		// that arrived are marked as set.
		var properties = CreateUninitialized();
		// The dictionary is read as an array whose elements are key/variant pairs aligned as
		// structs. The returned end marker lets HasNext tell when the array is used up.
		var arrayEnd = reader.ReadArrayStart(DBusType.Struct);
		// The loop runs once per entry and stops at the array end, so an empty dictionary yields
		// an instance with nothing set.
		while (reader.HasNext(arrayEnd))
		{
			// The key is read first. Every branch of the switch below must then consume exactly
			// one variant so the next iteration starts at the next entry.
			var key = reader.ReadString();
			// The string switch compares case-sensitively and exactly. Only a key spelled exactly
			// like one of the case labels is stored.
			switch (key)
			{
				// Each known key follows the same two steps: read the variant's signature,
				// expected here to be "s", then read the value with the matching reader call and
				// assign it through the setter, which raises the set bit.
				case "Version":
					reader.ReadSignature("s"u8);
					properties.Version = reader.ReadString();
					break;
				case "Features":
					reader.ReadSignature("s"u8);
					properties.Features = reader.ReadString();
					break;
				case "Virtualization":
					reader.ReadSignature("s"u8);
					properties.Virtualization = reader.ReadString();
					break;
				case "Architecture":
					reader.ReadSignature("s"u8);
					properties.Architecture = reader.ReadString();
					break;
				case "Tainted":
					reader.ReadSignature("s"u8);
					properties.Tainted = reader.ReadString();
					break;
				// Timestamp keys expect the signature "t" and are read with ReadUInt64. The
				// signature and the read call must agree, or the reader would consume the wrong
				// number of bytes.
				case "FirmwareTimestamp":
					reader.ReadSignature("t"u8);
					properties.FirmwareTimestamp = reader.ReadUInt64();
					break;
				// Monotonic keys are separate entries with their own case. A dictionary may carry
				// one of a pair without the other.
				case "FirmwareTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.FirmwareTimestampMonotonic = reader.ReadUInt64();
					break;
				case "LoaderTimestamp":
					reader.ReadSignature("t"u8);
					properties.LoaderTimestamp = reader.ReadUInt64();
					break;
				case "LoaderTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.LoaderTimestampMonotonic = reader.ReadUInt64();
					break;
				case "KernelTimestamp":
					reader.ReadSignature("t"u8);
					properties.KernelTimestamp = reader.ReadUInt64();
					break;
				case "KernelTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.KernelTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDTimestamp = reader.ReadUInt64();
					break;
				case "InitRDTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDTimestampMonotonic = reader.ReadUInt64();
					break;
				case "UserspaceTimestamp":
					reader.ReadSignature("t"u8);
					properties.UserspaceTimestamp = reader.ReadUInt64();
					break;
				case "UserspaceTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.UserspaceTimestampMonotonic = reader.ReadUInt64();
					break;
				case "FinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.FinishTimestamp = reader.ReadUInt64();
					break;
				case "FinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.FinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "SecurityStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.SecurityStartTimestamp = reader.ReadUInt64();
					break;
				case "SecurityStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.SecurityStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "SecurityFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.SecurityFinishTimestamp = reader.ReadUInt64();
					break;
				case "SecurityFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.SecurityFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "GeneratorsStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.GeneratorsStartTimestamp = reader.ReadUInt64();
					break;
				case "GeneratorsStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.GeneratorsStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "GeneratorsFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.GeneratorsFinishTimestamp = reader.ReadUInt64();
					break;
				case "GeneratorsFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.GeneratorsFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "UnitsLoadStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.UnitsLoadStartTimestamp = reader.ReadUInt64();
					break;
				case "UnitsLoadStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.UnitsLoadStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "UnitsLoadFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.UnitsLoadFinishTimestamp = reader.ReadUInt64();
					break;
				case "UnitsLoadFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.UnitsLoadFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDSecurityStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDSecurityStartTimestamp = reader.ReadUInt64();
					break;
				case "InitRDSecurityStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDSecurityStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDSecurityFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDSecurityFinishTimestamp = reader.ReadUInt64();
					break;
				case "InitRDSecurityFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDSecurityFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDGeneratorsStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDGeneratorsStartTimestamp = reader.ReadUInt64();
					break;
				case "InitRDGeneratorsStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDGeneratorsStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDGeneratorsFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDGeneratorsFinishTimestamp = reader.ReadUInt64();
					break;
				case "InitRDGeneratorsFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDGeneratorsFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDUnitsLoadStartTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDUnitsLoadStartTimestamp = reader.ReadUInt64();
					break;
				case "InitRDUnitsLoadStartTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDUnitsLoadStartTimestampMonotonic = reader.ReadUInt64();
					break;
				case "InitRDUnitsLoadFinishTimestamp":
					reader.ReadSignature("t"u8);
					properties.InitRDUnitsLoadFinishTimestamp = reader.ReadUInt64();
					break;
				case "InitRDUnitsLoadFinishTimestampMonotonic":
					reader.ReadSignature("t"u8);
					properties.InitRDUnitsLoadFinishTimestampMonotonic = reader.ReadUInt64();
					break;
				// This is the first string key after the timestamps, read with the same "s"
				// signature and ReadString as the leading strings.
				case "LogLevel":
					reader.ReadSignature("s"u8);
					properties.LogLevel = reader.ReadString();
					break;
				case "LogTarget":
					reader.ReadSignature("s"u8);
					properties.LogTarget = reader.ReadString();
					break;
				// Counter keys expect "u" and use ReadUInt32, a four-byte value, unlike the
				// eight-byte "t" values around them.
				case "NNames":
					reader.ReadSignature("u"u8);
					properties.NNames = reader.ReadUInt32();
					break;
				case "NFailedUnits":
					reader.ReadSignature("u"u8);
					properties.NFailedUnits = reader.ReadUInt32();
					break;
				case "NJobs":
					reader.ReadSignature("u"u8);
					properties.NJobs = reader.ReadUInt32();
					break;
				case "NInstalledJobs":
					reader.ReadSignature("u"u8);
					properties.NInstalledJobs = reader.ReadUInt32();
					break;
				case "NFailedJobs":
					reader.ReadSignature("u"u8);
					properties.NFailedJobs = reader.ReadUInt32();
					break;
				// The only "d" key. ReadDouble consumes an eight-byte floating point value.
				case "Progress":
					reader.ReadSignature("d"u8);
					properties.Progress = reader.ReadDouble();
					break;
				// "as" is an array of strings. ReadArrayOfString reads the whole array at once and
				// the setter keeps the resulting reference.
				case "Environment":
					reader.ReadSignature("as"u8);
					properties.Environment = reader.ReadArrayOfString();
					break;
				// Bool keys expect "b" and use ReadBool.
				case "ConfirmSpawn":
					reader.ReadSignature("b"u8);
					properties.ConfirmSpawn = reader.ReadBool();
					break;
				case "ShowStatus":
					reader.ReadSignature("b"u8);
					properties.ShowStatus = reader.ReadBool();
					break;
				// This is the second array-of-strings key, read the same way as Environment.
				case "UnitPath":
					reader.ReadSignature("as"u8);
					properties.UnitPath = reader.ReadArrayOfString();
					break;
				case "DefaultStandardOutput":
					reader.ReadSignature("s"u8);
					properties.DefaultStandardOutput = reader.ReadString();
					break;
				case "DefaultStandardError":
					reader.ReadSignature("s"u8);
					properties.DefaultStandardError = reader.ReadString();
					break;
				case "RuntimeWatchdogUSec":
					reader.ReadSignature("t"u8);
					properties.RuntimeWatchdogUSec = reader.ReadUInt64();
					break;
				case "RebootWatchdogUSec":
					reader.ReadSignature("t"u8);
					properties.RebootWatchdogUSec = reader.ReadUInt64();
					break;
				case "KExecWatchdogUSec":
					reader.ReadSignature("t"u8);
					properties.KExecWatchdogUSec = reader.ReadUInt64();
					break;
				case "ServiceWatchdogs":
					reader.ReadSignature("b"u8);
					properties.ServiceWatchdogs = reader.ReadBool();
					break;
				case "ControlGroup":
					reader.ReadSignature("s"u8);
					properties.ControlGroup = reader.ReadString();
					break;
				case "SystemState":
					reader.ReadSignature("s"u8);
					properties.SystemState = reader.ReadString();
					break;
				// The only "y" key. ReadByte reads a single byte, which fits the byte-typed
				// property.
				case "ExitCode":
					reader.ReadSignature("y"u8);
					properties.ExitCode = reader.ReadByte();
					break;
				case "DefaultTimerAccuracyUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultTimerAccuracyUSec = reader.ReadUInt64();
					break;
				case "DefaultTimeoutStartUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultTimeoutStartUSec = reader.ReadUInt64();
					break;
				case "DefaultTimeoutStopUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultTimeoutStopUSec = reader.ReadUInt64();
					break;
				case "DefaultTimeoutAbortUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultTimeoutAbortUSec = reader.ReadUInt64();
					break;
				case "DefaultRestartUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultRestartUSec = reader.ReadUInt64();
					break;
				case "DefaultStartLimitIntervalUSec":
					reader.ReadSignature("t"u8);
					properties.DefaultStartLimitIntervalUSec = reader.ReadUInt64();
					break;
				// This case uses "u" and ReadUInt32 even though the cases around it use "t".
				case "DefaultStartLimitBurst":
					reader.ReadSignature("u"u8);
					properties.DefaultStartLimitBurst = reader.ReadUInt32();
					break;
				case "DefaultCPUAccounting":
					reader.ReadSignature("b"u8);
					properties.DefaultCPUAccounting = reader.ReadBool();
					break;
				case "DefaultBlockIOAccounting":
					reader.ReadSignature("b"u8);
					properties.DefaultBlockIOAccounting = reader.ReadBool();
					break;
				case "DefaultMemoryAccounting":
					reader.ReadSignature("b"u8);
					properties.DefaultMemoryAccounting = reader.ReadBool();
					break;
				case "DefaultTasksAccounting":
					reader.ReadSignature("b"u8);
					properties.DefaultTasksAccounting = reader.ReadBool();
					break;
				// Each limit key, hard or soft, is its own entry read as "t".
				case "DefaultLimitCPU":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitCPU = reader.ReadUInt64();
					break;
				case "DefaultLimitCPUSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitCPUSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitFSIZE":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitFSIZE = reader.ReadUInt64();
					break;
				case "DefaultLimitFSIZESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitFSIZESoft = reader.ReadUInt64();
					break;
				case "DefaultLimitDATA":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitDATA = reader.ReadUInt64();
					break;
				case "DefaultLimitDATASoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitDATASoft = reader.ReadUInt64();
					break;
				case "DefaultLimitSTACK":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitSTACK = reader.ReadUInt64();
					break;
				case "DefaultLimitSTACKSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitSTACKSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitCORE":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitCORE = reader.ReadUInt64();
					break;
				case "DefaultLimitCORESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitCORESoft = reader.ReadUInt64();
					break;
				case "DefaultLimitRSS":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRSS = reader.ReadUInt64();
					break;
				case "DefaultLimitRSSSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRSSSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitNOFILE":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNOFILE = reader.ReadUInt64();
					break;
				case "DefaultLimitNOFILESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNOFILESoft = reader.ReadUInt64();
					break;
				case "DefaultLimitAS":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitAS = reader.ReadUInt64();
					break;
				case "DefaultLimitASSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitASSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitNPROC":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNPROC = reader.ReadUInt64();
					break;
				case "DefaultLimitNPROCSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNPROCSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitMEMLOCK":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitMEMLOCK = reader.ReadUInt64();
					break;
				case "DefaultLimitMEMLOCKSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitMEMLOCKSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitLOCKS":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitLOCKS = reader.ReadUInt64();
					break;
				case "DefaultLimitLOCKSSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitLOCKSSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitSIGPENDING":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitSIGPENDING = reader.ReadUInt64();
					break;
				case "DefaultLimitSIGPENDINGSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitSIGPENDINGSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitMSGQUEUE":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitMSGQUEUE = reader.ReadUInt64();
					break;
				case "DefaultLimitMSGQUEUESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitMSGQUEUESoft = reader.ReadUInt64();
					break;
				case "DefaultLimitNICE":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNICE = reader.ReadUInt64();
					break;
				case "DefaultLimitNICESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitNICESoft = reader.ReadUInt64();
					break;
				case "DefaultLimitRTPRIO":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRTPRIO = reader.ReadUInt64();
					break;
				case "DefaultLimitRTPRIOSoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRTPRIOSoft = reader.ReadUInt64();
					break;
				case "DefaultLimitRTTIME":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRTTIME = reader.ReadUInt64();
					break;
				case "DefaultLimitRTTIMESoft":
					reader.ReadSignature("t"u8);
					properties.DefaultLimitRTTIMESoft = reader.ReadUInt64();
					break;
				case "DefaultTasksMax":
					reader.ReadSignature("t"u8);
					properties.DefaultTasksMax = reader.ReadUInt64();
					break;
				case "TimerSlackNSec":
					reader.ReadSignature("t"u8);
					properties.TimerSlackNSec = reader.ReadUInt64();
					break;
				case "DefaultOOMPolicy":
					reader.ReadSignature("s"u8);
					properties.DefaultOOMPolicy = reader.ReadString();
					break;
				// This is the last known key. Anything after it in the switch is handled by the
				// default branch.
				case "CtrlAltDelBurstAction":
					reader.ReadSignature("s"u8);
					properties.CtrlAltDelBurstAction = reader.ReadString();
					break;
				// Unrecognised keys are tolerated rather than rejected. Their values are skipped
				// and nothing is marked as set.
				default:
					// Reading and discarding the variant keeps the reader aligned on the next
					// entry. Skipping this read would make the next ReadString start in the middle
					// of this value.
					reader.ReadVariantValue();
					break;
			}
		}
		// When requested, a second array follows the dictionary and lists names of properties
		// whose values were invalidated. Without the flag, that array is left unread for the
		// caller.
		if (withInvalidated)
		{
			// This array's elements are plain strings, so it is opened with DBusType.String rather
			// than Struct.
			var invalidatedArrayEnd = reader.ReadArrayStart(DBusType.String);
			// The loop runs once per listed name, so an empty list leaves __invalidated all zero.
			while (reader.HasNext(invalidatedArrayEnd))
			{
				// The switch has no default branch. An unknown name is read and ignored, and a
				// repeated name just raises the same bit again.
				switch (reader.ReadString())
				{
					// Each case raises only the __invalidated bit for its property. The value and
					// its __set bit are not touched, so a name can be both set and invalidated in
					// the same instance.
					case "Version":
						properties.__invalidated[FlagIndex(ManagerProperty.Version)] |= FlagMask(ManagerProperty.Version);
						break;
					case "Features":
						properties.__invalidated[FlagIndex(ManagerProperty.Features)] |= FlagMask(ManagerProperty.Features);
						break;
					case "Virtualization":
						properties.__invalidated[FlagIndex(ManagerProperty.Virtualization)] |= FlagMask(ManagerProperty.Virtualization);
						break;
					case "Architecture":
						properties.__invalidated[FlagIndex(ManagerProperty.Architecture)] |= FlagMask(ManagerProperty.Architecture);
						break;
					case "Tainted":
						properties.__invalidated[FlagIndex(ManagerProperty.Tainted)] |= FlagMask(ManagerProperty.Tainted);
						break;
					// This is the same bit that IsInvalidated and HasFirmwareTimestampChanged
					// later test for this property.
					case "FirmwareTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.FirmwareTimestamp)] |= FlagMask(ManagerProperty.FirmwareTimestamp);
						break;
					case "FirmwareTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.FirmwareTimestampMonotonic)] |= FlagMask(ManagerProperty.FirmwareTimestampMonotonic);
						break;
					case "LoaderTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.LoaderTimestamp)] |= FlagMask(ManagerProperty.LoaderTimestamp);
						break;
					case "LoaderTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.LoaderTimestampMonotonic)] |= FlagMask(ManagerProperty.LoaderTimestampMonotonic);
						break;
					case "KernelTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.KernelTimestamp)] |= FlagMask(ManagerProperty.KernelTimestamp);
						break;
					case "KernelTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.KernelTimestampMonotonic)] |= FlagMask(ManagerProperty.KernelTimestampMonotonic);
						break;
					case "InitRDTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDTimestamp)] |= FlagMask(ManagerProperty.InitRDTimestamp);
						break;
					case "InitRDTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDTimestampMonotonic);
						break;
					case "UserspaceTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.UserspaceTimestamp)] |= FlagMask(ManagerProperty.UserspaceTimestamp);
						break;
					case "UserspaceTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.UserspaceTimestampMonotonic)] |= FlagMask(ManagerProperty.UserspaceTimestampMonotonic);
						break;
					case "FinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.FinishTimestamp)] |= FlagMask(ManagerProperty.FinishTimestamp);
						break;
					case "FinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.FinishTimestampMonotonic)] |= FlagMask(ManagerProperty.FinishTimestampMonotonic);
						break;
					case "SecurityStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.SecurityStartTimestamp)] |= FlagMask(ManagerProperty.SecurityStartTimestamp);
						break;
					case "SecurityStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.SecurityStartTimestampMonotonic)] |= FlagMask(ManagerProperty.SecurityStartTimestampMonotonic);
						break;
					case "SecurityFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.SecurityFinishTimestamp)] |= FlagMask(ManagerProperty.SecurityFinishTimestamp);
						break;
					case "SecurityFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.SecurityFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.SecurityFinishTimestampMonotonic);
						break;
					case "GeneratorsStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.GeneratorsStartTimestamp)] |= FlagMask(ManagerProperty.GeneratorsStartTimestamp);
						break;
					case "GeneratorsStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.GeneratorsStartTimestampMonotonic)] |= FlagMask(ManagerProperty.GeneratorsStartTimestampMonotonic);
						break;
					case "GeneratorsFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.GeneratorsFinishTimestamp)] |= FlagMask(ManagerProperty.GeneratorsFinishTimestamp);
						break;
					case "GeneratorsFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.GeneratorsFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.GeneratorsFinishTimestampMonotonic);
						break;
					case "UnitsLoadStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.UnitsLoadStartTimestamp)] |= FlagMask(ManagerProperty.UnitsLoadStartTimestamp);
						break;
					case "UnitsLoadStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.UnitsLoadStartTimestampMonotonic)] |= FlagMask(ManagerProperty.UnitsLoadStartTimestampMonotonic);
						break;
					case "UnitsLoadFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.UnitsLoadFinishTimestamp)] |= FlagMask(ManagerProperty.UnitsLoadFinishTimestamp);
						break;
					case "UnitsLoadFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.UnitsLoadFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.UnitsLoadFinishTimestampMonotonic);
						break;
					case "InitRDSecurityStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDSecurityStartTimestamp)] |= FlagMask(ManagerProperty.InitRDSecurityStartTimestamp);
						break;
					case "InitRDSecurityStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDSecurityStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDSecurityStartTimestampMonotonic);
						break;
					case "InitRDSecurityFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDSecurityFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDSecurityFinishTimestamp);
						break;
					case "InitRDSecurityFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDSecurityFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDSecurityFinishTimestampMonotonic);
						break;
					case "InitRDGeneratorsStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDGeneratorsStartTimestamp)] |= FlagMask(ManagerProperty.InitRDGeneratorsStartTimestamp);
						break;
					case "InitRDGeneratorsStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDGeneratorsStartTimestampMonotonic);
						break;
					case "InitRDGeneratorsFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDGeneratorsFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDGeneratorsFinishTimestamp);
						break;
					case "InitRDGeneratorsFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDGeneratorsFinishTimestampMonotonic);
						break;
					case "InitRDUnitsLoadStartTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDUnitsLoadStartTimestamp)] |= FlagMask(ManagerProperty.InitRDUnitsLoadStartTimestamp);
						break;
					case "InitRDUnitsLoadStartTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDUnitsLoadStartTimestampMonotonic);
						break;
					case "InitRDUnitsLoadFinishTimestamp":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDUnitsLoadFinishTimestamp)] |= FlagMask(ManagerProperty.InitRDUnitsLoadFinishTimestamp);
						break;
					case "InitRDUnitsLoadFinishTimestampMonotonic":
						properties.__invalidated[FlagIndex(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic)] |= FlagMask(ManagerProperty.InitRDUnitsLoadFinishTimestampMonotonic);
						break;
					// As with every name here, a LogLevel entry in this list makes
					// HasLogLevelChanged true even when the dictionary carried no LogLevel value.
					case "LogLevel":
						properties.__invalidated[FlagIndex(ManagerProperty.LogLevel)] |= FlagMask(ManagerProperty.LogLevel);
						break;
					case "LogTarget":
						properties.__invalidated[FlagIndex(ManagerProperty.LogTarget)] |= FlagMask(ManagerProperty.LogTarget);
						break;
					case "NNames":
						properties.__invalidated[FlagIndex(ManagerProperty.NNames)] |= FlagMask(ManagerProperty.NNames);
						break;
					case "NFailedUnits":
						properties.__invalidated[FlagIndex(ManagerProperty.NFailedUnits)] |= FlagMask(ManagerProperty.NFailedUnits);
						break;
					case "NJobs":
						properties.__invalidated[FlagIndex(ManagerProperty.NJobs)] |= FlagMask(ManagerProperty.NJobs);
						break;
					case "NInstalledJobs":
						properties.__invalidated[FlagIndex(ManagerProperty.NInstalledJobs)] |= FlagMask(ManagerProperty.NInstalledJobs);
						break;
					case "NFailedJobs":
						properties.__invalidated[FlagIndex(ManagerProperty.NFailedJobs)] |= FlagMask(ManagerProperty.NFailedJobs);
						break;
					case "Progress":
						properties.__invalidated[FlagIndex(ManagerProperty.Progress)] |= FlagMask(ManagerProperty.Progress);
						break;
					// Marking the array property as invalidated leaves any stored array reference
					// untouched.
					case "Environment":
						properties.__invalidated[FlagIndex(ManagerProperty.Environment)] |= FlagMask(ManagerProperty.Environment);
						break;
					case "ConfirmSpawn":
						properties.__invalidated[FlagIndex(ManagerProperty.ConfirmSpawn)] |= FlagMask(ManagerProperty.ConfirmSpawn);
						break;
					case "ShowStatus":
						properties.__invalidated[FlagIndex(ManagerProperty.ShowStatus)] |= FlagMask(ManagerProperty.ShowStatus);
						break;
					case "UnitPath":
						properties.__invalidated[FlagIndex(ManagerProperty.UnitPath)] |= FlagMask(ManagerProperty.UnitPath);
						break;
					case "DefaultStandardOutput":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultStandardOutput)] |= FlagMask(ManagerProperty.DefaultStandardOutput);
						break;
					case "DefaultStandardError":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultStandardError)] |= FlagMask(ManagerProperty.DefaultStandardError);
						break;
					case "RuntimeWatchdogUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.RuntimeWatchdogUSec)] |= FlagMask(ManagerProperty.RuntimeWatchdogUSec);
						break;
					case "RebootWatchdogUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.RebootWatchdogUSec)] |= FlagMask(ManagerProperty.RebootWatchdogUSec);
						break;
					case "KExecWatchdogUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.KExecWatchdogUSec)] |= FlagMask(ManagerProperty.KExecWatchdogUSec);
						break;
					case "ServiceWatchdogs":
						properties.__invalidated[FlagIndex(ManagerProperty.ServiceWatchdogs)] |= FlagMask(ManagerProperty.ServiceWatchdogs);
						break;
					case "ControlGroup":
						properties.__invalidated[FlagIndex(ManagerProperty.ControlGroup)] |= FlagMask(ManagerProperty.ControlGroup);
						break;
					case "SystemState":
						properties.__invalidated[FlagIndex(ManagerProperty.SystemState)] |= FlagMask(ManagerProperty.SystemState);
						break;
					// This raises the ExitCode invalidated bit through the same FlagIndex and
					// FlagMask mapping the setter uses for __set.
					case "ExitCode":
						properties.__invalidated[FlagIndex(ManagerProperty.ExitCode)] |= FlagMask(ManagerProperty.ExitCode);
						break;
					case "DefaultTimerAccuracyUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTimerAccuracyUSec)] |= FlagMask(ManagerProperty.DefaultTimerAccuracyUSec);
						break;
					case "DefaultTimeoutStartUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTimeoutStartUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutStartUSec);
						break;
					case "DefaultTimeoutStopUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTimeoutStopUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutStopUSec);
						break;
					case "DefaultTimeoutAbortUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTimeoutAbortUSec)] |= FlagMask(ManagerProperty.DefaultTimeoutAbortUSec);
						break;
					case "DefaultRestartUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultRestartUSec)] |= FlagMask(ManagerProperty.DefaultRestartUSec);
						break;
					case "DefaultStartLimitIntervalUSec":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultStartLimitIntervalUSec)] |= FlagMask(ManagerProperty.DefaultStartLimitIntervalUSec);
						break;
					case "DefaultStartLimitBurst":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultStartLimitBurst)] |= FlagMask(ManagerProperty.DefaultStartLimitBurst);
						break;
					case "DefaultCPUAccounting":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultCPUAccounting)] |= FlagMask(ManagerProperty.DefaultCPUAccounting);
						break;
					case "DefaultBlockIOAccounting":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultBlockIOAccounting)] |= FlagMask(ManagerProperty.DefaultBlockIOAccounting);
						break;
					case "DefaultMemoryAccounting":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultMemoryAccounting)] |= FlagMask(ManagerProperty.DefaultMemoryAccounting);
						break;
					case "DefaultTasksAccounting":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTasksAccounting)] |= FlagMask(ManagerProperty.DefaultTasksAccounting);
						break;
					// The limit pairs are listed one name per case, just as in the dictionary
					// switch, so hard and soft limits are invalidated independently.
					case "DefaultLimitCPU":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitCPU)] |= FlagMask(ManagerProperty.DefaultLimitCPU);
						break;
					case "DefaultLimitCPUSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitCPUSoft)] |= FlagMask(ManagerProperty.DefaultLimitCPUSoft);
						break;
					case "DefaultLimitFSIZE":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitFSIZE)] |= FlagMask(ManagerProperty.DefaultLimitFSIZE);
						break;
					case "DefaultLimitFSIZESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitFSIZESoft)] |= FlagMask(ManagerProperty.DefaultLimitFSIZESoft);
						break;
					case "DefaultLimitDATA":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitDATA)] |= FlagMask(ManagerProperty.DefaultLimitDATA);
						break;
					case "DefaultLimitDATASoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitDATASoft)] |= FlagMask(ManagerProperty.DefaultLimitDATASoft);
						break;
					case "DefaultLimitSTACK":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitSTACK)] |= FlagMask(ManagerProperty.DefaultLimitSTACK);
						break;
					case "DefaultLimitSTACKSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitSTACKSoft)] |= FlagMask(ManagerProperty.DefaultLimitSTACKSoft);
						break;
					case "DefaultLimitCORE":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitCORE)] |= FlagMask(ManagerProperty.DefaultLimitCORE);
						break;
					case "DefaultLimitCORESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitCORESoft)] |= FlagMask(ManagerProperty.DefaultLimitCORESoft);
						break;
					case "DefaultLimitRSS":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRSS)] |= FlagMask(ManagerProperty.DefaultLimitRSS);
						break;
					case "DefaultLimitRSSSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRSSSoft)] |= FlagMask(ManagerProperty.DefaultLimitRSSSoft);
						break;
					case "DefaultLimitNOFILE":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNOFILE)] |= FlagMask(ManagerProperty.DefaultLimitNOFILE);
						break;
					case "DefaultLimitNOFILESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNOFILESoft)] |= FlagMask(ManagerProperty.DefaultLimitNOFILESoft);
						break;
					case "DefaultLimitAS":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitAS)] |= FlagMask(ManagerProperty.DefaultLimitAS);
						break;
					case "DefaultLimitASSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitASSoft)] |= FlagMask(ManagerProperty.DefaultLimitASSoft);
						break;
					case "DefaultLimitNPROC":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNPROC)] |= FlagMask(ManagerProperty.DefaultLimitNPROC);
						break;
					case "DefaultLimitNPROCSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNPROCSoft)] |= FlagMask(ManagerProperty.DefaultLimitNPROCSoft);
						break;
					case "DefaultLimitMEMLOCK":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitMEMLOCK)] |= FlagMask(ManagerProperty.DefaultLimitMEMLOCK);
						break;
					case "DefaultLimitMEMLOCKSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitMEMLOCKSoft)] |= FlagMask(ManagerProperty.DefaultLimitMEMLOCKSoft);
						break;
					case "DefaultLimitLOCKS":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitLOCKS)] |= FlagMask(ManagerProperty.DefaultLimitLOCKS);
						break;
					case "DefaultLimitLOCKSSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitLOCKSSoft)] |= FlagMask(ManagerProperty.DefaultLimitLOCKSSoft);
						break;
					case "DefaultLimitSIGPENDING":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitSIGPENDING)] |= FlagMask(ManagerProperty.DefaultLimitSIGPENDING);
						break;
					case "DefaultLimitSIGPENDINGSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitSIGPENDINGSoft)] |= FlagMask(ManagerProperty.DefaultLimitSIGPENDINGSoft);
						break;
					case "DefaultLimitMSGQUEUE":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitMSGQUEUE)] |= FlagMask(ManagerProperty.DefaultLimitMSGQUEUE);
						break;
					case "DefaultLimitMSGQUEUESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitMSGQUEUESoft)] |= FlagMask(ManagerProperty.DefaultLimitMSGQUEUESoft);
						break;
					case "DefaultLimitNICE":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNICE)] |= FlagMask(ManagerProperty.DefaultLimitNICE);
						break;
					case "DefaultLimitNICESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitNICESoft)] |= FlagMask(ManagerProperty.DefaultLimitNICESoft);
						break;
					case "DefaultLimitRTPRIO":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRTPRIO)] |= FlagMask(ManagerProperty.DefaultLimitRTPRIO);
						break;
					case "DefaultLimitRTPRIOSoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRTPRIOSoft)] |= FlagMask(ManagerProperty.DefaultLimitRTPRIOSoft);
						break;
					case "DefaultLimitRTTIME":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRTTIME)] |= FlagMask(ManagerProperty.DefaultLimitRTTIME);
						break;
					case "DefaultLimitRTTIMESoft":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultLimitRTTIMESoft)] |= FlagMask(ManagerProperty.DefaultLimitRTTIMESoft);
						break;
					// Each case assigns to the new instance's private array directly, which is
					// allowed because ReadFrom is a member of the same class.
					case "DefaultTasksMax":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultTasksMax)] |= FlagMask(ManagerProperty.DefaultTasksMax);
						break;
					case "TimerSlackNSec":
						properties.__invalidated[FlagIndex(ManagerProperty.TimerSlackNSec)] |= FlagMask(ManagerProperty.TimerSlackNSec);
						break;
					case "DefaultOOMPolicy":
						properties.__invalidated[FlagIndex(ManagerProperty.DefaultOOMPolicy)] |= FlagMask(ManagerProperty.DefaultOOMPolicy);
						break;
					// This is the last recognised invalidated name. Any name after it in the
					// switch falls through with no effect.
					case "CtrlAltDelBurstAction":
						properties.__invalidated[FlagIndex(ManagerProperty.CtrlAltDelBurstAction)] |= FlagMask(ManagerProperty.CtrlAltDelBurstAction);
						break;
				}
			}
		}
		// The instance is returned whether or not every property arrived. Callers that need
		// completeness must call EnsureAllPropertiesSet, or test AreAllPropertiesSet, before
		// relying on the strict getters.
		return properties;
	}
}
