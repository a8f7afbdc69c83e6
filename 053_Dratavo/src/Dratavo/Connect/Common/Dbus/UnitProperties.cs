/*
 * Holds one snapshot of a unit object's D-Bus properties, together with two per-property bitmaps:
 * one records which values arrived, the other records which names the sender listed as
 * invalidated. ReadFrom walks a list of name/variant pairs and stores each known name through its
 * property setter, and each setter also turns on that property's bit in __set. Unknown names are
 * skipped, and when the caller asks, ReadFrom also reads a trailing list of names into
 * __invalidated. Three views read the same bitmaps: the public required properties throw when
 * unset, INullableUnitProperties turns unset into null, and IChangedUnitProperties reports
 * set-or-invalidated. A caller that needs every value calls EnsureAllPropertiesSet, which compares
 * __set against a fixed all-set pattern.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// Object interface for org.freedesktop.systemd1.Unit:
/// <see href="https://www.freedesktop.org/software/systemd/man/org.freedesktop.systemd1.html">org.freedesktop.systemd1</see>
/// </summary>
internal sealed class UnitProperties : IChangedUnitProperties, INullableUnitProperties, IUnitProperties
{

    /// <summary>
    /// The backing fields hold no presence information of their own: whether a value exists is
    /// recorded only in the __set bitmap. The getters therefore check the bitmap first and then
    /// hand out the field with the null-forgiving operator instead of testing for null.
    /// </summary>
    private string? _id;
    /// <summary>
    /// The array fields keep whatever reference the setter receives, with no copy taken. The caller
    /// that assigned the array and every later reader share that one instance, so editing its
    /// elements through any reference changes what this object reports.
    /// </summary>
    private string[]? _names;
    private string? _following;
    private string[]? _requires;
    private string[]? _requisite;
    private string[]? _wants;
    private string[]? _bindsTo;
    private string[]? _partOf;
    private string[]? _requiredBy;
    private string[]? _requisiteOf;
    private string[]? _wantedBy;
    private string[]? _boundBy;
    private string[]? _consistsOf;
    private string[]? _conflicts;
    private string[]? _conflictedBy;
    private string[]? _before;
    private string[]? _after;
    private string[]? _onFailure;
    private string[]? _onFailureOf;
    private string[]? _onSuccess;
    private string[]? _onSuccessOf;
    private string[]? _triggers;
    private string[]? _triggeredBy;
    private string[]? _propagatesReloadTo;
    private string[]? _reloadPropagatedFrom;
    private string[]? _propagatesStopTo;
    private string[]? _stopPropagatedFrom;
    private string[]? _joinsNamespaceOf;
    private string[]? _sliceOf;
    private string[]? _requiresMountsFor;
    private string[]? _documentation;
    /// <summary>
    /// The plain string fields stay null until assigned. Because reads go through EnsureSet, an
    /// unassigned one is never returned through the public getter; the nullable view returns null
    /// for it instead.
    /// </summary>
    private string? _description;
    private string? _loadState;
    private string? _activeState;
    private string? _freezerState;
    private string? _subState;
    private string? _fragmentPath;
    private string? _sourcePath;
    private string[]? _dropInPaths;
    private string? _unitFileState;
    private string? _unitFilePreset;
    /// <summary>
    /// The ulong timestamp fields start at 0, so the field alone cannot separate "never received"
    /// from "received as zero". The __set bit makes that distinction, and the nullable view returns
    /// null for the first case and 0 for the second.
    /// </summary>
    private ulong _stateChangeTimestamp;
    private ulong _stateChangeTimestampMonotonic;
    private ulong _inactiveExitTimestamp;
    private ulong _inactiveExitTimestampMonotonic;
    private ulong _activeEnterTimestamp;
    private ulong _activeEnterTimestampMonotonic;
    private ulong _activeExitTimestamp;
    private ulong _activeExitTimestampMonotonic;
    private ulong _inactiveEnterTimestamp;
    private ulong _inactiveEnterTimestampMonotonic;
    /// <summary>
    /// The bool fields start as false, and false is also a value that can be received. Only the
    /// matching __set bit says whether false was delivered or is just the default.
    /// </summary>
    private bool _canStart;
    private bool _canStop;
    private bool _canReload;
    private bool _canIsolate;
    private string[]? _canClean;
    private bool _canFreeze;
    /// <summary>
    /// A value tuple of the job number and object path, filled from a "(uo)" struct by ReadFrom.
    /// Until it is set it holds the default pair, which the public getter never exposes because
    /// EnsureSet throws first.
    /// </summary>
    private (uint, ObjectPath) _job;
    private bool _stopWhenUnneeded;
    private bool _refuseManualStart;
    private bool _refuseManualStop;
    private bool _allowIsolate;
    private bool _defaultDependencies;
    private string? _onSuccessJobMode;
    private string? _onFailureJobMode;
    private bool _ignoreOnIsolate;
    private bool _needDaemonReload;
    private string[]? _markers;
    private ulong _jobTimeoutUSec;
    private ulong _jobRunningTimeoutUSec;
    private string? _jobTimeoutAction;
    private string? _jobTimeoutRebootArgument;
    private bool _conditionResult;
    private bool _assertResult;
    private ulong _conditionTimestamp;
    private ulong _conditionTimestampMonotonic;
    private ulong _assertTimestamp;
    private ulong _assertTimestampMonotonic;
    /// <summary>
    /// Each element is a five-member tuple whose member order matches the "a(sbbsi)" signature read
    /// by ReadFrom: string, bool, bool, string, int. The same shape is used for _asserts below.
    /// </summary>
    private (string, bool, bool, string, int)[]? _conditions;
    private (string, bool, bool, string, int)[]? _asserts;
    /// <summary>
    /// A pair of strings read from an "(ss)" struct. Being a value tuple, its default before
    /// assignment is two null strings, which the nullable view hides by returning null for the
    /// whole pair.
    /// </summary>
    private (string, string) _loadError;
    private bool _transient;
    private bool _perpetual;
    private ulong _startLimitIntervalUSec;
    private uint _startLimitBurst;
    private string? _startLimitAction;
    private string? _failureAction;
    /// <summary>
    /// Signed because ReadFrom fills it from an "i" (int32) variant, so negative values can be
    /// stored as received. The same holds for _successActionExitStatus.
    /// </summary>
    private int _failureActionExitStatus;
    private string? _successAction;
    private int _successActionExitStatus;
    private string? _rebootArgument;
    /// <summary>
    /// Raw bytes from an "ay" variant, stored as the array reference the reader returned.
    /// </summary>
    private byte[]? _invocationID;
    private string? _collectMode;
    private string[]? _refs;

    /// <summary>
    /// Uninitialized properties object where all property flags are set.
    /// </summary>
    public UnitProperties()
    { }

    /// <summary>
    /// Uninitialized properties where no property flags are set.
    /// </summary>
    [SetsRequiredMembers]
    private UnitProperties(bool uninitialized)
    { }

    /// <summary>
    /// Guard shared by every public getter. It tests the property's bit in __set and throws
    /// InvalidOperationException when the bit is clear, so a value ReadFrom never received cannot
    /// come back as null, 0 or false. HasFlag treats enum value 0 as never set, so it always fails
    /// this check.
    /// </summary>
    private void EnsureSet(UnitProperty property)
    {
        // The exception message does not name the property, so the stack trace, which shows the
        // calling getter, is what identifies the missing one.
        if (!HasFlag(__set, property)) throw new InvalidOperationException("Property is not set.");
    }

    /// <summary>
    /// Gets or sets the required <c>string Id</c> property.
    /// </summary>
    public required string Id
    {
        // Reading throws unless Id has been assigned. The trailing ! only quiets the nullable
        // warning, because the __set bit, not a null test, is what proves a value was stored.
        get { EnsureSet(UnitProperty.Id); return _id!; }
        // Stores the value and then ORs this property's bit into __set. Nothing in the class ever
        // clears a __set bit, so assigning twice leaves the bit on and the last value wins; this
        // is what happens when ReadFrom meets the same name twice.
        set { _id = value; __set[FlagIndex(UnitProperty.Id)] |= FlagMask(UnitProperty.Id); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Names</c> property.
    /// </summary>
    public required string[] Names
    {
        // Returns the stored array itself, not a copy. A caller who changes an element changes
        // what every later reader of Names sees.
        get { EnsureSet(UnitProperty.Names); return _names!; }
        // The flag is set even when an empty array is assigned, so an empty Names list still
        // counts as received and reads back as an empty array rather than throwing.
        set { _names = value; __set[FlagIndex(UnitProperty.Names)] |= FlagMask(UnitProperty.Names); }
    }

    /// <summary>
    /// Gets or sets the required <c>string Following</c> property.
    /// </summary>
    public required string Following
    {
        // Being required, this property must appear in the object initializer of any code that
        // uses the public constructor. ReadFrom avoids that by starting from CreateUninitialized
        // and assigning only the names it actually receives.
        get { EnsureSet(UnitProperty.Following); return _following!; }
        // The order matters only for the field: the value is stored first and the bit is raised
        // second. Within a single thread a reader never sees the bit for a field that has not been
        // written.
        set { _following = value; __set[FlagIndex(UnitProperty.Following)] |= FlagMask(UnitProperty.Following); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Requires</c> property.
    /// </summary>
    public required string[] Requires
    {
        // Like every string-array property, the getter returns the received array as is; an empty
        // array and an unset property differ only in that the unset one throws.
        get { EnsureSet(UnitProperty.Requires); return _requires!; }
        set { _requires = value; __set[FlagIndex(UnitProperty.Requires)] |= FlagMask(UnitProperty.Requires); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Requisite</c> property.
    /// </summary>
    public required string[] Requisite
    {
        get { EnsureSet(UnitProperty.Requisite); return _requisite!; }
        set { _requisite = value; __set[FlagIndex(UnitProperty.Requisite)] |= FlagMask(UnitProperty.Requisite); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Wants</c> property.
    /// </summary>
    public required string[] Wants
    {
        get { EnsureSet(UnitProperty.Wants); return _wants!; }
        set { _wants = value; __set[FlagIndex(UnitProperty.Wants)] |= FlagMask(UnitProperty.Wants); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] BindsTo</c> property.
    /// </summary>
    public required string[] BindsTo
    {
        get { EnsureSet(UnitProperty.BindsTo); return _bindsTo!; }
        set { _bindsTo = value; __set[FlagIndex(UnitProperty.BindsTo)] |= FlagMask(UnitProperty.BindsTo); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] PartOf</c> property.
    /// </summary>
    public required string[] PartOf
    {
        get { EnsureSet(UnitProperty.PartOf); return _partOf!; }
        set { _partOf = value; __set[FlagIndex(UnitProperty.PartOf)] |= FlagMask(UnitProperty.PartOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] RequiredBy</c> property.
    /// </summary>
    public required string[] RequiredBy
    {
        get { EnsureSet(UnitProperty.RequiredBy); return _requiredBy!; }
        set { _requiredBy = value; __set[FlagIndex(UnitProperty.RequiredBy)] |= FlagMask(UnitProperty.RequiredBy); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] RequisiteOf</c> property.
    /// </summary>
    public required string[] RequisiteOf
    {
        get { EnsureSet(UnitProperty.RequisiteOf); return _requisiteOf!; }
        set { _requisiteOf = value; __set[FlagIndex(UnitProperty.RequisiteOf)] |= FlagMask(UnitProperty.RequisiteOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] WantedBy</c> property.
    /// </summary>
    public required string[] WantedBy
    {
        get { EnsureSet(UnitProperty.WantedBy); return _wantedBy!; }
        set { _wantedBy = value; __set[FlagIndex(UnitProperty.WantedBy)] |= FlagMask(UnitProperty.WantedBy); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] BoundBy</c> property.
    /// </summary>
    public required string[] BoundBy
    {
        get { EnsureSet(UnitProperty.BoundBy); return _boundBy!; }
        set { _boundBy = value; __set[FlagIndex(UnitProperty.BoundBy)] |= FlagMask(UnitProperty.BoundBy); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] ConsistsOf</c> property.
    /// </summary>
    public required string[] ConsistsOf
    {
        get { EnsureSet(UnitProperty.ConsistsOf); return _consistsOf!; }
        set { _consistsOf = value; __set[FlagIndex(UnitProperty.ConsistsOf)] |= FlagMask(UnitProperty.ConsistsOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Conflicts</c> property.
    /// </summary>
    public required string[] Conflicts
    {
        get { EnsureSet(UnitProperty.Conflicts); return _conflicts!; }
        set { _conflicts = value; __set[FlagIndex(UnitProperty.Conflicts)] |= FlagMask(UnitProperty.Conflicts); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] ConflictedBy</c> property.
    /// </summary>
    public required string[] ConflictedBy
    {
        get { EnsureSet(UnitProperty.ConflictedBy); return _conflictedBy!; }
        set { _conflictedBy = value; __set[FlagIndex(UnitProperty.ConflictedBy)] |= FlagMask(UnitProperty.ConflictedBy); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Before</c> property.
    /// </summary>
    public required string[] Before
    {
        get { EnsureSet(UnitProperty.Before); return _before!; }
        set { _before = value; __set[FlagIndex(UnitProperty.Before)] |= FlagMask(UnitProperty.Before); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] After</c> property.
    /// </summary>
    public required string[] After
    {
        get { EnsureSet(UnitProperty.After); return _after!; }
        set { _after = value; __set[FlagIndex(UnitProperty.After)] |= FlagMask(UnitProperty.After); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] OnFailure</c> property.
    /// </summary>
    public required string[] OnFailure
    {
        get { EnsureSet(UnitProperty.OnFailure); return _onFailure!; }
        set { _onFailure = value; __set[FlagIndex(UnitProperty.OnFailure)] |= FlagMask(UnitProperty.OnFailure); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] OnFailureOf</c> property.
    /// </summary>
    public required string[] OnFailureOf
    {
        get { EnsureSet(UnitProperty.OnFailureOf); return _onFailureOf!; }
        set { _onFailureOf = value; __set[FlagIndex(UnitProperty.OnFailureOf)] |= FlagMask(UnitProperty.OnFailureOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] OnSuccess</c> property.
    /// </summary>
    public required string[] OnSuccess
    {
        get { EnsureSet(UnitProperty.OnSuccess); return _onSuccess!; }
        set { _onSuccess = value; __set[FlagIndex(UnitProperty.OnSuccess)] |= FlagMask(UnitProperty.OnSuccess); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] OnSuccessOf</c> property.
    /// </summary>
    public required string[] OnSuccessOf
    {
        get { EnsureSet(UnitProperty.OnSuccessOf); return _onSuccessOf!; }
        set { _onSuccessOf = value; __set[FlagIndex(UnitProperty.OnSuccessOf)] |= FlagMask(UnitProperty.OnSuccessOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Triggers</c> property.
    /// </summary>
    public required string[] Triggers
    {
        get { EnsureSet(UnitProperty.Triggers); return _triggers!; }
        set { _triggers = value; __set[FlagIndex(UnitProperty.Triggers)] |= FlagMask(UnitProperty.Triggers); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] TriggeredBy</c> property.
    /// </summary>
    public required string[] TriggeredBy
    {
        get { EnsureSet(UnitProperty.TriggeredBy); return _triggeredBy!; }
        set { _triggeredBy = value; __set[FlagIndex(UnitProperty.TriggeredBy)] |= FlagMask(UnitProperty.TriggeredBy); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] PropagatesReloadTo</c> property.
    /// </summary>
    public required string[] PropagatesReloadTo
    {
        get { EnsureSet(UnitProperty.PropagatesReloadTo); return _propagatesReloadTo!; }
        set { _propagatesReloadTo = value; __set[FlagIndex(UnitProperty.PropagatesReloadTo)] |= FlagMask(UnitProperty.PropagatesReloadTo); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] ReloadPropagatedFrom</c> property.
    /// </summary>
    public required string[] ReloadPropagatedFrom
    {
        get { EnsureSet(UnitProperty.ReloadPropagatedFrom); return _reloadPropagatedFrom!; }
        set { _reloadPropagatedFrom = value; __set[FlagIndex(UnitProperty.ReloadPropagatedFrom)] |= FlagMask(UnitProperty.ReloadPropagatedFrom); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] PropagatesStopTo</c> property.
    /// </summary>
    public required string[] PropagatesStopTo
    {
        get { EnsureSet(UnitProperty.PropagatesStopTo); return _propagatesStopTo!; }
        set { _propagatesStopTo = value; __set[FlagIndex(UnitProperty.PropagatesStopTo)] |= FlagMask(UnitProperty.PropagatesStopTo); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] StopPropagatedFrom</c> property.
    /// </summary>
    public required string[] StopPropagatedFrom
    {
        get { EnsureSet(UnitProperty.StopPropagatedFrom); return _stopPropagatedFrom!; }
        set { _stopPropagatedFrom = value; __set[FlagIndex(UnitProperty.StopPropagatedFrom)] |= FlagMask(UnitProperty.StopPropagatedFrom); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] JoinsNamespaceOf</c> property.
    /// </summary>
    public required string[] JoinsNamespaceOf
    {
        get { EnsureSet(UnitProperty.JoinsNamespaceOf); return _joinsNamespaceOf!; }
        set { _joinsNamespaceOf = value; __set[FlagIndex(UnitProperty.JoinsNamespaceOf)] |= FlagMask(UnitProperty.JoinsNamespaceOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] SliceOf</c> property.
    /// </summary>
    public required string[] SliceOf
    {
        get { EnsureSet(UnitProperty.SliceOf); return _sliceOf!; }
        set { _sliceOf = value; __set[FlagIndex(UnitProperty.SliceOf)] |= FlagMask(UnitProperty.SliceOf); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] RequiresMountsFor</c> property.
    /// </summary>
    public required string[] RequiresMountsFor
    {
        get { EnsureSet(UnitProperty.RequiresMountsFor); return _requiresMountsFor!; }
        set { _requiresMountsFor = value; __set[FlagIndex(UnitProperty.RequiresMountsFor)] |= FlagMask(UnitProperty.RequiresMountsFor); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Documentation</c> property.
    /// </summary>
    public required string[] Documentation
    {
        get { EnsureSet(UnitProperty.Documentation); return _documentation!; }
        set { _documentation = value; __set[FlagIndex(UnitProperty.Documentation)] |= FlagMask(UnitProperty.Documentation); }
    }

    /// <summary>
    /// Gets or sets the required <c>string Description</c> property.
    /// </summary>
    public required string Description
    {
        // For string properties an empty string is a real received value: once Description has
        // been assigned "", the getter returns "" and does not throw.
        get { EnsureSet(UnitProperty.Description); return _description!; }
        set { _description = value; __set[FlagIndex(UnitProperty.Description)] |= FlagMask(UnitProperty.Description); }
    }

    /// <summary>
    /// Gets or sets the required <c>string LoadState</c> property.
    /// </summary>
    public required string LoadState
    {
        // Reads back exactly the string ReadFrom took from an "s" variant; nothing here checks the
        // text against any fixed set of values.
        get { EnsureSet(UnitProperty.LoadState); return _loadState!; }
        set { _loadState = value; __set[FlagIndex(UnitProperty.LoadState)] |= FlagMask(UnitProperty.LoadState); }
    }

    /// <summary>
    /// Gets or sets the required <c>string ActiveState</c> property.
    /// </summary>
    public required string ActiveState
    {
        get { EnsureSet(UnitProperty.ActiveState); return _activeState!; }
        set { _activeState = value; __set[FlagIndex(UnitProperty.ActiveState)] |= FlagMask(UnitProperty.ActiveState); }
    }

    /// <summary>
    /// Gets or sets the required <c>string FreezerState</c> property.
    /// </summary>
    public required string FreezerState
    {
        get { EnsureSet(UnitProperty.FreezerState); return _freezerState!; }
        set { _freezerState = value; __set[FlagIndex(UnitProperty.FreezerState)] |= FlagMask(UnitProperty.FreezerState); }
    }

    /// <summary>
    /// Gets or sets the required <c>string SubState</c> property.
    /// </summary>
    public required string SubState
    {
        get { EnsureSet(UnitProperty.SubState); return _subState!; }
        set { _subState = value; __set[FlagIndex(UnitProperty.SubState)] |= FlagMask(UnitProperty.SubState); }
    }

    /// <summary>
    /// Gets or sets the required <c>string FragmentPath</c> property.
    /// </summary>
    public required string FragmentPath
    {
        get { EnsureSet(UnitProperty.FragmentPath); return _fragmentPath!; }
        set { _fragmentPath = value; __set[FlagIndex(UnitProperty.FragmentPath)] |= FlagMask(UnitProperty.FragmentPath); }
    }

    /// <summary>
    /// Gets or sets the required <c>string SourcePath</c> property.
    /// </summary>
    public required string SourcePath
    {
        get { EnsureSet(UnitProperty.SourcePath); return _sourcePath!; }
        set { _sourcePath = value; __set[FlagIndex(UnitProperty.SourcePath)] |= FlagMask(UnitProperty.SourcePath); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] DropInPaths</c> property.
    /// </summary>
    public required string[] DropInPaths
    {
        // DropInPaths is a string array even though the neighbouring path properties are single
        // strings; ReadFrom reads it from an "as" variant to match.
        get { EnsureSet(UnitProperty.DropInPaths); return _dropInPaths!; }
        set { _dropInPaths = value; __set[FlagIndex(UnitProperty.DropInPaths)] |= FlagMask(UnitProperty.DropInPaths); }
    }

    /// <summary>
    /// Gets or sets the required <c>string UnitFileState</c> property.
    /// </summary>
    public required string UnitFileState
    {
        get { EnsureSet(UnitProperty.UnitFileState); return _unitFileState!; }
        set { _unitFileState = value; __set[FlagIndex(UnitProperty.UnitFileState)] |= FlagMask(UnitProperty.UnitFileState); }
    }

    /// <summary>
    /// Gets or sets the required <c>string UnitFilePreset</c> property.
    /// </summary>
    public required string UnitFilePreset
    {
        get { EnsureSet(UnitProperty.UnitFilePreset); return _unitFilePreset!; }
        set { _unitFilePreset = value; __set[FlagIndex(UnitProperty.UnitFilePreset)] |= FlagMask(UnitProperty.UnitFilePreset); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong StateChangeTimestamp</c> property.
    /// </summary>
    public required ulong StateChangeTimestamp
    {
        // Value-type getters need no ! because the field cannot be null. Once set, a stored 0 is
        // returned as a real value and not treated as missing.
        get { EnsureSet(UnitProperty.StateChangeTimestamp); return _stateChangeTimestamp; }
        // Assigning 0 still raises the flag, so a timestamp received as zero is distinguished from
        // one that never arrived.
        set { _stateChangeTimestamp = value; __set[FlagIndex(UnitProperty.StateChangeTimestamp)] |= FlagMask(UnitProperty.StateChangeTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong StateChangeTimestampMonotonic</c> property.
    /// </summary>
    public required ulong StateChangeTimestampMonotonic
    {
        // Each wall-clock timestamp has a Monotonic partner with its own separate bit. Receiving
        // one of the pair says nothing about the other, and each getter checks only its own flag.
        get { EnsureSet(UnitProperty.StateChangeTimestampMonotonic); return _stateChangeTimestampMonotonic; }
        set { _stateChangeTimestampMonotonic = value; __set[FlagIndex(UnitProperty.StateChangeTimestampMonotonic)] |= FlagMask(UnitProperty.StateChangeTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong InactiveExitTimestamp</c> property.
    /// </summary>
    public required ulong InactiveExitTimestamp
    {
        get { EnsureSet(UnitProperty.InactiveExitTimestamp); return _inactiveExitTimestamp; }
        set { _inactiveExitTimestamp = value; __set[FlagIndex(UnitProperty.InactiveExitTimestamp)] |= FlagMask(UnitProperty.InactiveExitTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong InactiveExitTimestampMonotonic</c> property.
    /// </summary>
    public required ulong InactiveExitTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.InactiveExitTimestampMonotonic); return _inactiveExitTimestampMonotonic; }
        set { _inactiveExitTimestampMonotonic = value; __set[FlagIndex(UnitProperty.InactiveExitTimestampMonotonic)] |= FlagMask(UnitProperty.InactiveExitTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ActiveEnterTimestamp</c> property.
    /// </summary>
    public required ulong ActiveEnterTimestamp
    {
        get { EnsureSet(UnitProperty.ActiveEnterTimestamp); return _activeEnterTimestamp; }
        set { _activeEnterTimestamp = value; __set[FlagIndex(UnitProperty.ActiveEnterTimestamp)] |= FlagMask(UnitProperty.ActiveEnterTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ActiveEnterTimestampMonotonic</c> property.
    /// </summary>
    public required ulong ActiveEnterTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.ActiveEnterTimestampMonotonic); return _activeEnterTimestampMonotonic; }
        set { _activeEnterTimestampMonotonic = value; __set[FlagIndex(UnitProperty.ActiveEnterTimestampMonotonic)] |= FlagMask(UnitProperty.ActiveEnterTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ActiveExitTimestamp</c> property.
    /// </summary>
    public required ulong ActiveExitTimestamp
    {
        get { EnsureSet(UnitProperty.ActiveExitTimestamp); return _activeExitTimestamp; }
        set { _activeExitTimestamp = value; __set[FlagIndex(UnitProperty.ActiveExitTimestamp)] |= FlagMask(UnitProperty.ActiveExitTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ActiveExitTimestampMonotonic</c> property.
    /// </summary>
    public required ulong ActiveExitTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.ActiveExitTimestampMonotonic); return _activeExitTimestampMonotonic; }
        set { _activeExitTimestampMonotonic = value; __set[FlagIndex(UnitProperty.ActiveExitTimestampMonotonic)] |= FlagMask(UnitProperty.ActiveExitTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong InactiveEnterTimestamp</c> property.
    /// </summary>
    public required ulong InactiveEnterTimestamp
    {
        get { EnsureSet(UnitProperty.InactiveEnterTimestamp); return _inactiveEnterTimestamp; }
        set { _inactiveEnterTimestamp = value; __set[FlagIndex(UnitProperty.InactiveEnterTimestamp)] |= FlagMask(UnitProperty.InactiveEnterTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong InactiveEnterTimestampMonotonic</c> property.
    /// </summary>
    public required ulong InactiveEnterTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.InactiveEnterTimestampMonotonic); return _inactiveEnterTimestampMonotonic; }
        set { _inactiveEnterTimestampMonotonic = value; __set[FlagIndex(UnitProperty.InactiveEnterTimestampMonotonic)] |= FlagMask(UnitProperty.InactiveEnterTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool CanStart</c> property.
    /// </summary>
    public required bool CanStart
    {
        // For bool properties the getter yields false only when false was actually assigned; an
        // unassigned CanStart throws instead of defaulting to false.
        get { EnsureSet(UnitProperty.CanStart); return _canStart; }
        set { _canStart = value; __set[FlagIndex(UnitProperty.CanStart)] |= FlagMask(UnitProperty.CanStart); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool CanStop</c> property.
    /// </summary>
    public required bool CanStop
    {
        get { EnsureSet(UnitProperty.CanStop); return _canStop; }
        set { _canStop = value; __set[FlagIndex(UnitProperty.CanStop)] |= FlagMask(UnitProperty.CanStop); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool CanReload</c> property.
    /// </summary>
    public required bool CanReload
    {
        get { EnsureSet(UnitProperty.CanReload); return _canReload; }
        set { _canReload = value; __set[FlagIndex(UnitProperty.CanReload)] |= FlagMask(UnitProperty.CanReload); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool CanIsolate</c> property.
    /// </summary>
    public required bool CanIsolate
    {
        get { EnsureSet(UnitProperty.CanIsolate); return _canIsolate; }
        set { _canIsolate = value; __set[FlagIndex(UnitProperty.CanIsolate)] |= FlagMask(UnitProperty.CanIsolate); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] CanClean</c> property.
    /// </summary>
    public required string[] CanClean
    {
        // CanClean is a string array, not a bool like the other Can... properties, and ReadFrom
        // reads it from an "as" variant accordingly.
        get { EnsureSet(UnitProperty.CanClean); return _canClean!; }
        set { _canClean = value; __set[FlagIndex(UnitProperty.CanClean)] |= FlagMask(UnitProperty.CanClean); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool CanFreeze</c> property.
    /// </summary>
    public required bool CanFreeze
    {
        get { EnsureSet(UnitProperty.CanFreeze); return _canFreeze; }
        set { _canFreeze = value; __set[FlagIndex(UnitProperty.CanFreeze)] |= FlagMask(UnitProperty.CanFreeze); }
    }

    /// <summary>
    /// Gets or sets the required <c>(uint, ObjectPath) Job</c> property.
    /// </summary>
    public required (uint, ObjectPath) Job
    {
        // The tuple is a value type, so the caller gets a copy of the pair; changing that copy
        // does not alter _job.
        get { EnsureSet(UnitProperty.Job); return _job; }
        // The whole pair is replaced at once, and one flag covers both members, so there is no
        // state in which only the number or only the path is set.
        set { _job = value; __set[FlagIndex(UnitProperty.Job)] |= FlagMask(UnitProperty.Job); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool StopWhenUnneeded</c> property.
    /// </summary>
    public required bool StopWhenUnneeded
    {
        get { EnsureSet(UnitProperty.StopWhenUnneeded); return _stopWhenUnneeded; }
        set { _stopWhenUnneeded = value; __set[FlagIndex(UnitProperty.StopWhenUnneeded)] |= FlagMask(UnitProperty.StopWhenUnneeded); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool RefuseManualStart</c> property.
    /// </summary>
    public required bool RefuseManualStart
    {
        get { EnsureSet(UnitProperty.RefuseManualStart); return _refuseManualStart; }
        set { _refuseManualStart = value; __set[FlagIndex(UnitProperty.RefuseManualStart)] |= FlagMask(UnitProperty.RefuseManualStart); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool RefuseManualStop</c> property.
    /// </summary>
    public required bool RefuseManualStop
    {
        get { EnsureSet(UnitProperty.RefuseManualStop); return _refuseManualStop; }
        set { _refuseManualStop = value; __set[FlagIndex(UnitProperty.RefuseManualStop)] |= FlagMask(UnitProperty.RefuseManualStop); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool AllowIsolate</c> property.
    /// </summary>
    public required bool AllowIsolate
    {
        get { EnsureSet(UnitProperty.AllowIsolate); return _allowIsolate; }
        set { _allowIsolate = value; __set[FlagIndex(UnitProperty.AllowIsolate)] |= FlagMask(UnitProperty.AllowIsolate); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool DefaultDependencies</c> property.
    /// </summary>
    public required bool DefaultDependencies
    {
        get { EnsureSet(UnitProperty.DefaultDependencies); return _defaultDependencies; }
        set { _defaultDependencies = value; __set[FlagIndex(UnitProperty.DefaultDependencies)] |= FlagMask(UnitProperty.DefaultDependencies); }
    }

    /// <summary>
    /// Gets or sets the required <c>string OnSuccessJobMode</c> property.
    /// </summary>
    public required string OnSuccessJobMode
    {
        get { EnsureSet(UnitProperty.OnSuccessJobMode); return _onSuccessJobMode!; }
        set { _onSuccessJobMode = value; __set[FlagIndex(UnitProperty.OnSuccessJobMode)] |= FlagMask(UnitProperty.OnSuccessJobMode); }
    }

    /// <summary>
    /// Gets or sets the required <c>string OnFailureJobMode</c> property.
    /// </summary>
    public required string OnFailureJobMode
    {
        get { EnsureSet(UnitProperty.OnFailureJobMode); return _onFailureJobMode!; }
        set { _onFailureJobMode = value; __set[FlagIndex(UnitProperty.OnFailureJobMode)] |= FlagMask(UnitProperty.OnFailureJobMode); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool IgnoreOnIsolate</c> property.
    /// </summary>
    public required bool IgnoreOnIsolate
    {
        get { EnsureSet(UnitProperty.IgnoreOnIsolate); return _ignoreOnIsolate; }
        set { _ignoreOnIsolate = value; __set[FlagIndex(UnitProperty.IgnoreOnIsolate)] |= FlagMask(UnitProperty.IgnoreOnIsolate); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool NeedDaemonReload</c> property.
    /// </summary>
    public required bool NeedDaemonReload
    {
        get { EnsureSet(UnitProperty.NeedDaemonReload); return _needDaemonReload; }
        set { _needDaemonReload = value; __set[FlagIndex(UnitProperty.NeedDaemonReload)] |= FlagMask(UnitProperty.NeedDaemonReload); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Markers</c> property.
    /// </summary>
    public required string[] Markers
    {
        get { EnsureSet(UnitProperty.Markers); return _markers!; }
        set { _markers = value; __set[FlagIndex(UnitProperty.Markers)] |= FlagMask(UnitProperty.Markers); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong JobTimeoutUSec</c> property.
    /// </summary>
    public required ulong JobTimeoutUSec
    {
        // A plain ulong copied from a "t" variant with no unit conversion; any scaling is left to
        // the reader of the value.
        get { EnsureSet(UnitProperty.JobTimeoutUSec); return _jobTimeoutUSec; }
        set { _jobTimeoutUSec = value; __set[FlagIndex(UnitProperty.JobTimeoutUSec)] |= FlagMask(UnitProperty.JobTimeoutUSec); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong JobRunningTimeoutUSec</c> property.
    /// </summary>
    public required ulong JobRunningTimeoutUSec
    {
        get { EnsureSet(UnitProperty.JobRunningTimeoutUSec); return _jobRunningTimeoutUSec; }
        set { _jobRunningTimeoutUSec = value; __set[FlagIndex(UnitProperty.JobRunningTimeoutUSec)] |= FlagMask(UnitProperty.JobRunningTimeoutUSec); }
    }

    /// <summary>
    /// Gets or sets the required <c>string JobTimeoutAction</c> property.
    /// </summary>
    public required string JobTimeoutAction
    {
        get { EnsureSet(UnitProperty.JobTimeoutAction); return _jobTimeoutAction!; }
        set { _jobTimeoutAction = value; __set[FlagIndex(UnitProperty.JobTimeoutAction)] |= FlagMask(UnitProperty.JobTimeoutAction); }
    }

    /// <summary>
    /// Gets or sets the required <c>string JobTimeoutRebootArgument</c> property.
    /// </summary>
    public required string JobTimeoutRebootArgument
    {
        get { EnsureSet(UnitProperty.JobTimeoutRebootArgument); return _jobTimeoutRebootArgument!; }
        set { _jobTimeoutRebootArgument = value; __set[FlagIndex(UnitProperty.JobTimeoutRebootArgument)] |= FlagMask(UnitProperty.JobTimeoutRebootArgument); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool ConditionResult</c> property.
    /// </summary>
    public required bool ConditionResult
    {
        get { EnsureSet(UnitProperty.ConditionResult); return _conditionResult; }
        set { _conditionResult = value; __set[FlagIndex(UnitProperty.ConditionResult)] |= FlagMask(UnitProperty.ConditionResult); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool AssertResult</c> property.
    /// </summary>
    public required bool AssertResult
    {
        get { EnsureSet(UnitProperty.AssertResult); return _assertResult; }
        set { _assertResult = value; __set[FlagIndex(UnitProperty.AssertResult)] |= FlagMask(UnitProperty.AssertResult); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ConditionTimestamp</c> property.
    /// </summary>
    public required ulong ConditionTimestamp
    {
        get { EnsureSet(UnitProperty.ConditionTimestamp); return _conditionTimestamp; }
        set { _conditionTimestamp = value; __set[FlagIndex(UnitProperty.ConditionTimestamp)] |= FlagMask(UnitProperty.ConditionTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong ConditionTimestampMonotonic</c> property.
    /// </summary>
    public required ulong ConditionTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.ConditionTimestampMonotonic); return _conditionTimestampMonotonic; }
        set { _conditionTimestampMonotonic = value; __set[FlagIndex(UnitProperty.ConditionTimestampMonotonic)] |= FlagMask(UnitProperty.ConditionTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong AssertTimestamp</c> property.
    /// </summary>
    public required ulong AssertTimestamp
    {
        get { EnsureSet(UnitProperty.AssertTimestamp); return _assertTimestamp; }
        set { _assertTimestamp = value; __set[FlagIndex(UnitProperty.AssertTimestamp)] |= FlagMask(UnitProperty.AssertTimestamp); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong AssertTimestampMonotonic</c> property.
    /// </summary>
    public required ulong AssertTimestampMonotonic
    {
        get { EnsureSet(UnitProperty.AssertTimestampMonotonic); return _assertTimestampMonotonic; }
        set { _assertTimestampMonotonic = value; __set[FlagIndex(UnitProperty.AssertTimestampMonotonic)] |= FlagMask(UnitProperty.AssertTimestampMonotonic); }
    }

    /// <summary>
    /// Gets or sets the required <c>(string, bool, bool, string, int)[] Conditions</c> property.
    /// </summary>
    public required (string, bool, bool, string, int)[] Conditions
    {
        // Returns the shared array of tuples. The tuples inside are values, but the array is a
        // reference, so replacing an element through the returned array changes this object's
        // Conditions.
        get { EnsureSet(UnitProperty.Conditions); return _conditions!; }
        set { _conditions = value; __set[FlagIndex(UnitProperty.Conditions)] |= FlagMask(UnitProperty.Conditions); }
    }

    /// <summary>
    /// Gets or sets the required <c>(string, bool, bool, string, int)[] Asserts</c> property.
    /// </summary>
    public required (string, bool, bool, string, int)[] Asserts
    {
        // Asserts has the same element shape as Conditions and its own flag; setting one never
        // marks the other.
        get { EnsureSet(UnitProperty.Asserts); return _asserts!; }
        set { _asserts = value; __set[FlagIndex(UnitProperty.Asserts)] |= FlagMask(UnitProperty.Asserts); }
    }

    /// <summary>
    /// Gets or sets the required <c>(string, string) LoadError</c> property.
    /// </summary>
    public required (string, string) LoadError
    {
        // Returns a copy of the (string, string) pair; the strings themselves are shared
        // references, which is harmless because strings cannot be changed.
        get { EnsureSet(UnitProperty.LoadError); return _loadError; }
        set { _loadError = value; __set[FlagIndex(UnitProperty.LoadError)] |= FlagMask(UnitProperty.LoadError); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool Transient</c> property.
    /// </summary>
    public required bool Transient
    {
        get { EnsureSet(UnitProperty.Transient); return _transient; }
        set { _transient = value; __set[FlagIndex(UnitProperty.Transient)] |= FlagMask(UnitProperty.Transient); }
    }

    /// <summary>
    /// Gets or sets the required <c>bool Perpetual</c> property.
    /// </summary>
    public required bool Perpetual
    {
        get { EnsureSet(UnitProperty.Perpetual); return _perpetual; }
        set { _perpetual = value; __set[FlagIndex(UnitProperty.Perpetual)] |= FlagMask(UnitProperty.Perpetual); }
    }

    /// <summary>
    /// Gets or sets the required <c>ulong StartLimitIntervalUSec</c> property.
    /// </summary>
    public required ulong StartLimitIntervalUSec
    {
        get { EnsureSet(UnitProperty.StartLimitIntervalUSec); return _startLimitIntervalUSec; }
        set { _startLimitIntervalUSec = value; __set[FlagIndex(UnitProperty.StartLimitIntervalUSec)] |= FlagMask(UnitProperty.StartLimitIntervalUSec); }
    }

    /// <summary>
    /// Gets or sets the required <c>uint StartLimitBurst</c> property.
    /// </summary>
    public required uint StartLimitBurst
    {
        // Kept as uint because ReadFrom reads a "u" variant; it is the only unsigned 32-bit
        // property here.
        get { EnsureSet(UnitProperty.StartLimitBurst); return _startLimitBurst; }
        set { _startLimitBurst = value; __set[FlagIndex(UnitProperty.StartLimitBurst)] |= FlagMask(UnitProperty.StartLimitBurst); }
    }

    /// <summary>
    /// Gets or sets the required <c>string StartLimitAction</c> property.
    /// </summary>
    public required string StartLimitAction
    {
        get { EnsureSet(UnitProperty.StartLimitAction); return _startLimitAction!; }
        set { _startLimitAction = value; __set[FlagIndex(UnitProperty.StartLimitAction)] |= FlagMask(UnitProperty.StartLimitAction); }
    }

    /// <summary>
    /// Gets or sets the required <c>string FailureAction</c> property.
    /// </summary>
    public required string FailureAction
    {
        get { EnsureSet(UnitProperty.FailureAction); return _failureAction!; }
        set { _failureAction = value; __set[FlagIndex(UnitProperty.FailureAction)] |= FlagMask(UnitProperty.FailureAction); }
    }

    /// <summary>
    /// Gets or sets the required <c>int FailureActionExitStatus</c> property.
    /// </summary>
    public required int FailureActionExitStatus
    {
        // A signed int read from an "i" variant; negative values pass through unchanged.
        get { EnsureSet(UnitProperty.FailureActionExitStatus); return _failureActionExitStatus; }
        set { _failureActionExitStatus = value; __set[FlagIndex(UnitProperty.FailureActionExitStatus)] |= FlagMask(UnitProperty.FailureActionExitStatus); }
    }

    /// <summary>
    /// Gets or sets the required <c>string SuccessAction</c> property.
    /// </summary>
    public required string SuccessAction
    {
        get { EnsureSet(UnitProperty.SuccessAction); return _successAction!; }
        set { _successAction = value; __set[FlagIndex(UnitProperty.SuccessAction)] |= FlagMask(UnitProperty.SuccessAction); }
    }

    /// <summary>
    /// Gets or sets the required <c>int SuccessActionExitStatus</c> property.
    /// </summary>
    public required int SuccessActionExitStatus
    {
        get { EnsureSet(UnitProperty.SuccessActionExitStatus); return _successActionExitStatus; }
        set { _successActionExitStatus = value; __set[FlagIndex(UnitProperty.SuccessActionExitStatus)] |= FlagMask(UnitProperty.SuccessActionExitStatus); }
    }

    /// <summary>
    /// Gets or sets the required <c>string RebootArgument</c> property.
    /// </summary>
    public required string RebootArgument
    {
        get { EnsureSet(UnitProperty.RebootArgument); return _rebootArgument!; }
        set { _rebootArgument = value; __set[FlagIndex(UnitProperty.RebootArgument)] |= FlagMask(UnitProperty.RebootArgument); }
    }

    /// <summary>
    /// Gets or sets the required <c>byte[] InvocationID</c> property.
    /// </summary>
    public required byte[] InvocationID
    {
        // Hands out the byte array by reference, so a caller that writes into it changes the
        // stored InvocationID bytes.
        get { EnsureSet(UnitProperty.InvocationID); return _invocationID!; }
        set { _invocationID = value; __set[FlagIndex(UnitProperty.InvocationID)] |= FlagMask(UnitProperty.InvocationID); }
    }

    /// <summary>
    /// Gets or sets the required <c>string CollectMode</c> property.
    /// </summary>
    public required string CollectMode
    {
        get { EnsureSet(UnitProperty.CollectMode); return _collectMode!; }
        set { _collectMode = value; __set[FlagIndex(UnitProperty.CollectMode)] |= FlagMask(UnitProperty.CollectMode); }
    }

    /// <summary>
    /// Gets or sets the required <c>string[] Refs</c> property.
    /// </summary>
    public required string[] Refs
    {
        // Refs follows the same pattern as the other string arrays: the getter throws until the
        // setter has run at least once.
        get { EnsureSet(UnitProperty.Refs); return _refs!; }
        // This is the last public property setter; every setter follows the same store-then-flag
        // order.
        set { _refs = value; __set[FlagIndex(UnitProperty.Refs)] |= FlagMask(UnitProperty.Refs); }
    }

    /// <summary>
    /// Explicit interface members are reachable only through an INullableUnitProperties reference,
    /// and they never throw: an unset property reads as null. Invalidation plays no part here, so a
    /// property that was only named in the invalidated list also reads as null.
    /// </summary>
    string? INullableUnitProperties.Id => IsSet(UnitProperty.Id) ? _id : null;

    /// <summary>
    /// For arrays the view returns either the shared stored array or null, so a caller can tell
    /// "absent" (null) from "present but empty" (a zero-length array).
    /// </summary>
    string[]? INullableUnitProperties.Names => IsSet(UnitProperty.Names) ? _names : null;

    string? INullableUnitProperties.Following => IsSet(UnitProperty.Following) ? _following : null;

    string[]? INullableUnitProperties.Requires => IsSet(UnitProperty.Requires) ? _requires : null;

    string[]? INullableUnitProperties.Requisite => IsSet(UnitProperty.Requisite) ? _requisite : null;

    string[]? INullableUnitProperties.Wants => IsSet(UnitProperty.Wants) ? _wants : null;

    string[]? INullableUnitProperties.BindsTo => IsSet(UnitProperty.BindsTo) ? _bindsTo : null;

    string[]? INullableUnitProperties.PartOf => IsSet(UnitProperty.PartOf) ? _partOf : null;

    string[]? INullableUnitProperties.RequiredBy => IsSet(UnitProperty.RequiredBy) ? _requiredBy : null;

    string[]? INullableUnitProperties.RequisiteOf => IsSet(UnitProperty.RequisiteOf) ? _requisiteOf : null;

    string[]? INullableUnitProperties.WantedBy => IsSet(UnitProperty.WantedBy) ? _wantedBy : null;

    string[]? INullableUnitProperties.BoundBy => IsSet(UnitProperty.BoundBy) ? _boundBy : null;

    string[]? INullableUnitProperties.ConsistsOf => IsSet(UnitProperty.ConsistsOf) ? _consistsOf : null;

    string[]? INullableUnitProperties.Conflicts => IsSet(UnitProperty.Conflicts) ? _conflicts : null;

    string[]? INullableUnitProperties.ConflictedBy => IsSet(UnitProperty.ConflictedBy) ? _conflictedBy : null;

    string[]? INullableUnitProperties.Before => IsSet(UnitProperty.Before) ? _before : null;

    string[]? INullableUnitProperties.After => IsSet(UnitProperty.After) ? _after : null;

    string[]? INullableUnitProperties.OnFailure => IsSet(UnitProperty.OnFailure) ? _onFailure : null;

    string[]? INullableUnitProperties.OnFailureOf => IsSet(UnitProperty.OnFailureOf) ? _onFailureOf : null;

    string[]? INullableUnitProperties.OnSuccess => IsSet(UnitProperty.OnSuccess) ? _onSuccess : null;

    string[]? INullableUnitProperties.OnSuccessOf => IsSet(UnitProperty.OnSuccessOf) ? _onSuccessOf : null;

    string[]? INullableUnitProperties.Triggers => IsSet(UnitProperty.Triggers) ? _triggers : null;

    string[]? INullableUnitProperties.TriggeredBy => IsSet(UnitProperty.TriggeredBy) ? _triggeredBy : null;

    string[]? INullableUnitProperties.PropagatesReloadTo => IsSet(UnitProperty.PropagatesReloadTo) ? _propagatesReloadTo : null;

    string[]? INullableUnitProperties.ReloadPropagatedFrom => IsSet(UnitProperty.ReloadPropagatedFrom) ? _reloadPropagatedFrom : null;

    string[]? INullableUnitProperties.PropagatesStopTo => IsSet(UnitProperty.PropagatesStopTo) ? _propagatesStopTo : null;

    string[]? INullableUnitProperties.StopPropagatedFrom => IsSet(UnitProperty.StopPropagatedFrom) ? _stopPropagatedFrom : null;

    string[]? INullableUnitProperties.JoinsNamespaceOf => IsSet(UnitProperty.JoinsNamespaceOf) ? _joinsNamespaceOf : null;

    string[]? INullableUnitProperties.SliceOf => IsSet(UnitProperty.SliceOf) ? _sliceOf : null;

    string[]? INullableUnitProperties.RequiresMountsFor => IsSet(UnitProperty.RequiresMountsFor) ? _requiresMountsFor : null;

    string[]? INullableUnitProperties.Documentation => IsSet(UnitProperty.Documentation) ? _documentation : null;

    /// <summary>
    /// For strings, null here always means "not set", because a set Description returns whatever
    /// string was stored, even an empty one.
    /// </summary>
    string? INullableUnitProperties.Description => IsSet(UnitProperty.Description) ? _description : null;

    string? INullableUnitProperties.LoadState => IsSet(UnitProperty.LoadState) ? _loadState : null;

    string? INullableUnitProperties.ActiveState => IsSet(UnitProperty.ActiveState) ? _activeState : null;

    string? INullableUnitProperties.FreezerState => IsSet(UnitProperty.FreezerState) ? _freezerState : null;

    string? INullableUnitProperties.SubState => IsSet(UnitProperty.SubState) ? _subState : null;

    string? INullableUnitProperties.FragmentPath => IsSet(UnitProperty.FragmentPath) ? _fragmentPath : null;

    string? INullableUnitProperties.SourcePath => IsSet(UnitProperty.SourcePath) ? _sourcePath : null;

    string[]? INullableUnitProperties.DropInPaths => IsSet(UnitProperty.DropInPaths) ? _dropInPaths : null;

    string? INullableUnitProperties.UnitFileState => IsSet(UnitProperty.UnitFileState) ? _unitFileState : null;

    string? INullableUnitProperties.UnitFilePreset => IsSet(UnitProperty.UnitFilePreset) ? _unitFilePreset : null;

    /// <summary>
    /// The conditional converts the field to ulong?, so an unset timestamp reads as null while a
    /// received 0 reads as 0. The public getter would throw in the first case.
    /// </summary>
    ulong? INullableUnitProperties.StateChangeTimestamp => IsSet(UnitProperty.StateChangeTimestamp) ? _stateChangeTimestamp : null;

    /// <summary>
    /// Checks only the Monotonic property's own bit; it may be null while StateChangeTimestamp
    /// above has a value, or the other way round.
    /// </summary>
    ulong? INullableUnitProperties.StateChangeTimestampMonotonic => IsSet(UnitProperty.StateChangeTimestampMonotonic) ? _stateChangeTimestampMonotonic : null;

    ulong? INullableUnitProperties.InactiveExitTimestamp => IsSet(UnitProperty.InactiveExitTimestamp) ? _inactiveExitTimestamp : null;

    ulong? INullableUnitProperties.InactiveExitTimestampMonotonic => IsSet(UnitProperty.InactiveExitTimestampMonotonic) ? _inactiveExitTimestampMonotonic : null;

    ulong? INullableUnitProperties.ActiveEnterTimestamp => IsSet(UnitProperty.ActiveEnterTimestamp) ? _activeEnterTimestamp : null;

    ulong? INullableUnitProperties.ActiveEnterTimestampMonotonic => IsSet(UnitProperty.ActiveEnterTimestampMonotonic) ? _activeEnterTimestampMonotonic : null;

    ulong? INullableUnitProperties.ActiveExitTimestamp => IsSet(UnitProperty.ActiveExitTimestamp) ? _activeExitTimestamp : null;

    ulong? INullableUnitProperties.ActiveExitTimestampMonotonic => IsSet(UnitProperty.ActiveExitTimestampMonotonic) ? _activeExitTimestampMonotonic : null;

    ulong? INullableUnitProperties.InactiveEnterTimestamp => IsSet(UnitProperty.InactiveEnterTimestamp) ? _inactiveEnterTimestamp : null;

    ulong? INullableUnitProperties.InactiveEnterTimestampMonotonic => IsSet(UnitProperty.InactiveEnterTimestampMonotonic) ? _inactiveEnterTimestampMonotonic : null;

    /// <summary>
    /// Gives three states: null when CanStart never arrived, false when false was received, and
    /// true when true was received.
    /// </summary>
    bool? INullableUnitProperties.CanStart => IsSet(UnitProperty.CanStart) ? _canStart : null;

    bool? INullableUnitProperties.CanStop => IsSet(UnitProperty.CanStop) ? _canStop : null;

    bool? INullableUnitProperties.CanReload => IsSet(UnitProperty.CanReload) ? _canReload : null;

    bool? INullableUnitProperties.CanIsolate => IsSet(UnitProperty.CanIsolate) ? _canIsolate : null;

    /// <summary>
    /// Unlike the bool Can... members around it, this one is an array or null.
    /// </summary>
    string[]? INullableUnitProperties.CanClean => IsSet(UnitProperty.CanClean) ? _canClean : null;

    bool? INullableUnitProperties.CanFreeze => IsSet(UnitProperty.CanFreeze) ? _canFreeze : null;

    (uint, ObjectPath)? INullableUnitProperties.Job => IsSet(UnitProperty.Job) ? _job : null;

    /// <summary>
    /// With a nullable view, "unknown" and "false" stay distinct, which the public getter can only
    /// express by throwing.
    /// </summary>
    bool? INullableUnitProperties.StopWhenUnneeded => IsSet(UnitProperty.StopWhenUnneeded) ? _stopWhenUnneeded : null;

    bool? INullableUnitProperties.RefuseManualStart => IsSet(UnitProperty.RefuseManualStart) ? _refuseManualStart : null;

    bool? INullableUnitProperties.RefuseManualStop => IsSet(UnitProperty.RefuseManualStop) ? _refuseManualStop : null;

    bool? INullableUnitProperties.AllowIsolate => IsSet(UnitProperty.AllowIsolate) ? _allowIsolate : null;

    bool? INullableUnitProperties.DefaultDependencies => IsSet(UnitProperty.DefaultDependencies) ? _defaultDependencies : null;

    string? INullableUnitProperties.OnSuccessJobMode => IsSet(UnitProperty.OnSuccessJobMode) ? _onSuccessJobMode : null;

    string? INullableUnitProperties.OnFailureJobMode => IsSet(UnitProperty.OnFailureJobMode) ? _onFailureJobMode : null;

    bool? INullableUnitProperties.IgnoreOnIsolate => IsSet(UnitProperty.IgnoreOnIsolate) ? _ignoreOnIsolate : null;

    bool? INullableUnitProperties.NeedDaemonReload => IsSet(UnitProperty.NeedDaemonReload) ? _needDaemonReload : null;

    string[]? INullableUnitProperties.Markers => IsSet(UnitProperty.Markers) ? _markers : null;

    ulong? INullableUnitProperties.JobTimeoutUSec => IsSet(UnitProperty.JobTimeoutUSec) ? _jobTimeoutUSec : null;

    ulong? INullableUnitProperties.JobRunningTimeoutUSec => IsSet(UnitProperty.JobRunningTimeoutUSec) ? _jobRunningTimeoutUSec : null;

    string? INullableUnitProperties.JobTimeoutAction => IsSet(UnitProperty.JobTimeoutAction) ? _jobTimeoutAction : null;

    string? INullableUnitProperties.JobTimeoutRebootArgument => IsSet(UnitProperty.JobTimeoutRebootArgument) ? _jobTimeoutRebootArgument : null;

    /// <summary>
    /// A null ConditionResult means no value was received for it; it does not mean the condition
    /// failed.
    /// </summary>
    bool? INullableUnitProperties.ConditionResult => IsSet(UnitProperty.ConditionResult) ? _conditionResult : null;

    bool? INullableUnitProperties.AssertResult => IsSet(UnitProperty.AssertResult) ? _assertResult : null;

    ulong? INullableUnitProperties.ConditionTimestamp => IsSet(UnitProperty.ConditionTimestamp) ? _conditionTimestamp : null;

    ulong? INullableUnitProperties.ConditionTimestampMonotonic => IsSet(UnitProperty.ConditionTimestampMonotonic) ? _conditionTimestampMonotonic : null;

    ulong? INullableUnitProperties.AssertTimestamp => IsSet(UnitProperty.AssertTimestamp) ? _assertTimestamp : null;

    ulong? INullableUnitProperties.AssertTimestampMonotonic => IsSet(UnitProperty.AssertTimestampMonotonic) ? _assertTimestampMonotonic : null;

    (string, bool, bool, string, int)[]? INullableUnitProperties.Conditions => IsSet(UnitProperty.Conditions) ? _conditions : null;

    (string, bool, bool, string, int)[]? INullableUnitProperties.Asserts => IsSet(UnitProperty.Asserts) ? _asserts : null;

    (string, string)? INullableUnitProperties.LoadError => IsSet(UnitProperty.LoadError) ? _loadError : null;

    bool? INullableUnitProperties.Transient => IsSet(UnitProperty.Transient) ? _transient : null;

    bool? INullableUnitProperties.Perpetual => IsSet(UnitProperty.Perpetual) ? _perpetual : null;

    ulong? INullableUnitProperties.StartLimitIntervalUSec => IsSet(UnitProperty.StartLimitIntervalUSec) ? _startLimitIntervalUSec : null;

    /// <summary>
    /// The uint field is lifted to uint?, so a received 0 burst and a missing burst stay different:
    /// 0 and null.
    /// </summary>
    uint? INullableUnitProperties.StartLimitBurst => IsSet(UnitProperty.StartLimitBurst) ? _startLimitBurst : null;

    string? INullableUnitProperties.StartLimitAction => IsSet(UnitProperty.StartLimitAction) ? _startLimitAction : null;

    string? INullableUnitProperties.FailureAction => IsSet(UnitProperty.FailureAction) ? _failureAction : null;

    /// <summary>
    /// The int is lifted to int?, so a received negative exit status is returned as is and only
    /// absence gives null.
    /// </summary>
    int? INullableUnitProperties.FailureActionExitStatus => IsSet(UnitProperty.FailureActionExitStatus) ? _failureActionExitStatus : null;

    string? INullableUnitProperties.SuccessAction => IsSet(UnitProperty.SuccessAction) ? _successAction : null;

    int? INullableUnitProperties.SuccessActionExitStatus => IsSet(UnitProperty.SuccessActionExitStatus) ? _successActionExitStatus : null;

    string? INullableUnitProperties.RebootArgument => IsSet(UnitProperty.RebootArgument) ? _rebootArgument : null;

    /// <summary>
    /// Either the stored byte array or null. There is no copy, so writes through the returned array
    /// reach this object.
    /// </summary>
    byte[]? INullableUnitProperties.InvocationID => IsSet(UnitProperty.InvocationID) ? _invocationID : null;

    string? INullableUnitProperties.CollectMode => IsSet(UnitProperty.CollectMode) ? _collectMode : null;

    /// <summary>
    /// The last member of the nullable view, built on the same IsSet test as all the others.
    /// </summary>
    string[]? INullableUnitProperties.Refs => IsSet(UnitProperty.Refs) ? _refs : null;

    /// <summary>
    /// A property counts as changed when a value arrived for it or its name was in the invalidated
    /// list, and as unchanged when neither happened. The two bits are tested separately, so a name
    /// that both arrived and was invalidated still reads true. Example: a message carrying only Id
    /// gives true for HasIdChanged and false for HasNamesChanged.
    /// </summary>
    bool IChangedUnitProperties.HasIdChanged =>
        IsSet(UnitProperty.Id)|| IsInvalidated(UnitProperty.Id);

    /// <summary>
    /// Here "changed" means only that Names was mentioned. The new value is not compared with any
    /// earlier snapshot, so receiving an identical array still reports true.
    /// </summary>
    bool IChangedUnitProperties.HasNamesChanged =>
        IsSet(UnitProperty.Names)|| IsInvalidated(UnitProperty.Names);

    bool IChangedUnitProperties.HasFollowingChanged =>
        IsSet(UnitProperty.Following)|| IsInvalidated(UnitProperty.Following);

    bool IChangedUnitProperties.HasRequiresChanged =>
        IsSet(UnitProperty.Requires)|| IsInvalidated(UnitProperty.Requires);

    bool IChangedUnitProperties.HasRequisiteChanged =>
        IsSet(UnitProperty.Requisite)|| IsInvalidated(UnitProperty.Requisite);

    bool IChangedUnitProperties.HasWantsChanged =>
        IsSet(UnitProperty.Wants)|| IsInvalidated(UnitProperty.Wants);

    bool IChangedUnitProperties.HasBindsToChanged =>
        IsSet(UnitProperty.BindsTo)|| IsInvalidated(UnitProperty.BindsTo);

    bool IChangedUnitProperties.HasPartOfChanged =>
        IsSet(UnitProperty.PartOf)|| IsInvalidated(UnitProperty.PartOf);

    bool IChangedUnitProperties.HasRequiredByChanged =>
        IsSet(UnitProperty.RequiredBy)|| IsInvalidated(UnitProperty.RequiredBy);

    bool IChangedUnitProperties.HasRequisiteOfChanged =>
        IsSet(UnitProperty.RequisiteOf)|| IsInvalidated(UnitProperty.RequisiteOf);

    bool IChangedUnitProperties.HasWantedByChanged =>
        IsSet(UnitProperty.WantedBy)|| IsInvalidated(UnitProperty.WantedBy);

    bool IChangedUnitProperties.HasBoundByChanged =>
        IsSet(UnitProperty.BoundBy)|| IsInvalidated(UnitProperty.BoundBy);

    bool IChangedUnitProperties.HasConsistsOfChanged =>
        IsSet(UnitProperty.ConsistsOf)|| IsInvalidated(UnitProperty.ConsistsOf);

    bool IChangedUnitProperties.HasConflictsChanged =>
        IsSet(UnitProperty.Conflicts)|| IsInvalidated(UnitProperty.Conflicts);

    bool IChangedUnitProperties.HasConflictedByChanged =>
        IsSet(UnitProperty.ConflictedBy)|| IsInvalidated(UnitProperty.ConflictedBy);

    bool IChangedUnitProperties.HasBeforeChanged =>
        IsSet(UnitProperty.Before)|| IsInvalidated(UnitProperty.Before);

    bool IChangedUnitProperties.HasAfterChanged =>
        IsSet(UnitProperty.After)|| IsInvalidated(UnitProperty.After);

    bool IChangedUnitProperties.HasOnFailureChanged =>
        IsSet(UnitProperty.OnFailure)|| IsInvalidated(UnitProperty.OnFailure);

    bool IChangedUnitProperties.HasOnFailureOfChanged =>
        IsSet(UnitProperty.OnFailureOf)|| IsInvalidated(UnitProperty.OnFailureOf);

    bool IChangedUnitProperties.HasOnSuccessChanged =>
        IsSet(UnitProperty.OnSuccess)|| IsInvalidated(UnitProperty.OnSuccess);

    bool IChangedUnitProperties.HasOnSuccessOfChanged =>
        IsSet(UnitProperty.OnSuccessOf)|| IsInvalidated(UnitProperty.OnSuccessOf);

    bool IChangedUnitProperties.HasTriggersChanged =>
        IsSet(UnitProperty.Triggers)|| IsInvalidated(UnitProperty.Triggers);

    bool IChangedUnitProperties.HasTriggeredByChanged =>
        IsSet(UnitProperty.TriggeredBy)|| IsInvalidated(UnitProperty.TriggeredBy);

    bool IChangedUnitProperties.HasPropagatesReloadToChanged =>
        IsSet(UnitProperty.PropagatesReloadTo)|| IsInvalidated(UnitProperty.PropagatesReloadTo);

    bool IChangedUnitProperties.HasReloadPropagatedFromChanged =>
        IsSet(UnitProperty.ReloadPropagatedFrom)|| IsInvalidated(UnitProperty.ReloadPropagatedFrom);

    bool IChangedUnitProperties.HasPropagatesStopToChanged =>
        IsSet(UnitProperty.PropagatesStopTo)|| IsInvalidated(UnitProperty.PropagatesStopTo);

    bool IChangedUnitProperties.HasStopPropagatedFromChanged =>
        IsSet(UnitProperty.StopPropagatedFrom)|| IsInvalidated(UnitProperty.StopPropagatedFrom);

    bool IChangedUnitProperties.HasJoinsNamespaceOfChanged =>
        IsSet(UnitProperty.JoinsNamespaceOf)|| IsInvalidated(UnitProperty.JoinsNamespaceOf);

    bool IChangedUnitProperties.HasSliceOfChanged =>
        IsSet(UnitProperty.SliceOf)|| IsInvalidated(UnitProperty.SliceOf);

    bool IChangedUnitProperties.HasRequiresMountsForChanged =>
        IsSet(UnitProperty.RequiresMountsFor)|| IsInvalidated(UnitProperty.RequiresMountsFor);

    bool IChangedUnitProperties.HasDocumentationChanged =>
        IsSet(UnitProperty.Documentation)|| IsInvalidated(UnitProperty.Documentation);

    /// <summary>
    /// For a property that was invalidated without a value, this reads true while the nullable
    /// Description reads null. The caller has to fetch the value another way to learn it.
    /// </summary>
    bool IChangedUnitProperties.HasDescriptionChanged =>
        IsSet(UnitProperty.Description)|| IsInvalidated(UnitProperty.Description);

    bool IChangedUnitProperties.HasLoadStateChanged =>
        IsSet(UnitProperty.LoadState)|| IsInvalidated(UnitProperty.LoadState);

    /// <summary>
    /// Typically checked together with the nullable ActiveState: true here with a non-null value
    /// means a new value is available, and true with null means only invalidation was signalled.
    /// </summary>
    bool IChangedUnitProperties.HasActiveStateChanged =>
        IsSet(UnitProperty.ActiveState)|| IsInvalidated(UnitProperty.ActiveState);

    bool IChangedUnitProperties.HasFreezerStateChanged =>
        IsSet(UnitProperty.FreezerState)|| IsInvalidated(UnitProperty.FreezerState);

    bool IChangedUnitProperties.HasSubStateChanged =>
        IsSet(UnitProperty.SubState)|| IsInvalidated(UnitProperty.SubState);

    bool IChangedUnitProperties.HasFragmentPathChanged =>
        IsSet(UnitProperty.FragmentPath)|| IsInvalidated(UnitProperty.FragmentPath);

    bool IChangedUnitProperties.HasSourcePathChanged =>
        IsSet(UnitProperty.SourcePath)|| IsInvalidated(UnitProperty.SourcePath);

    bool IChangedUnitProperties.HasDropInPathsChanged =>
        IsSet(UnitProperty.DropInPaths)|| IsInvalidated(UnitProperty.DropInPaths);

    bool IChangedUnitProperties.HasUnitFileStateChanged =>
        IsSet(UnitProperty.UnitFileState)|| IsInvalidated(UnitProperty.UnitFileState);

    bool IChangedUnitProperties.HasUnitFilePresetChanged =>
        IsSet(UnitProperty.UnitFilePreset)|| IsInvalidated(UnitProperty.UnitFilePreset);

    /// <summary>
    /// The timestamp and its Monotonic partner report changes separately. A message carrying only
    /// one of them makes only that one's Has...Changed true.
    /// </summary>
    bool IChangedUnitProperties.HasStateChangeTimestampChanged =>
        IsSet(UnitProperty.StateChangeTimestamp)|| IsInvalidated(UnitProperty.StateChangeTimestamp);

    bool IChangedUnitProperties.HasStateChangeTimestampMonotonicChanged =>
        IsSet(UnitProperty.StateChangeTimestampMonotonic)|| IsInvalidated(UnitProperty.StateChangeTimestampMonotonic);

    bool IChangedUnitProperties.HasInactiveExitTimestampChanged =>
        IsSet(UnitProperty.InactiveExitTimestamp)|| IsInvalidated(UnitProperty.InactiveExitTimestamp);

    bool IChangedUnitProperties.HasInactiveExitTimestampMonotonicChanged =>
        IsSet(UnitProperty.InactiveExitTimestampMonotonic)|| IsInvalidated(UnitProperty.InactiveExitTimestampMonotonic);

    bool IChangedUnitProperties.HasActiveEnterTimestampChanged =>
        IsSet(UnitProperty.ActiveEnterTimestamp)|| IsInvalidated(UnitProperty.ActiveEnterTimestamp);

    bool IChangedUnitProperties.HasActiveEnterTimestampMonotonicChanged =>
        IsSet(UnitProperty.ActiveEnterTimestampMonotonic)|| IsInvalidated(UnitProperty.ActiveEnterTimestampMonotonic);

    bool IChangedUnitProperties.HasActiveExitTimestampChanged =>
        IsSet(UnitProperty.ActiveExitTimestamp)|| IsInvalidated(UnitProperty.ActiveExitTimestamp);

    bool IChangedUnitProperties.HasActiveExitTimestampMonotonicChanged =>
        IsSet(UnitProperty.ActiveExitTimestampMonotonic)|| IsInvalidated(UnitProperty.ActiveExitTimestampMonotonic);

    bool IChangedUnitProperties.HasInactiveEnterTimestampChanged =>
        IsSet(UnitProperty.InactiveEnterTimestamp)|| IsInvalidated(UnitProperty.InactiveEnterTimestamp);

    bool IChangedUnitProperties.HasInactiveEnterTimestampMonotonicChanged =>
        IsSet(UnitProperty.InactiveEnterTimestampMonotonic)|| IsInvalidated(UnitProperty.InactiveEnterTimestampMonotonic);

    /// <summary>
    /// For an object created through the public constructor, every required property was assigned,
    /// so every Has...Changed member reads true.
    /// </summary>
    bool IChangedUnitProperties.HasCanStartChanged =>
        IsSet(UnitProperty.CanStart)|| IsInvalidated(UnitProperty.CanStart);

    bool IChangedUnitProperties.HasCanStopChanged =>
        IsSet(UnitProperty.CanStop)|| IsInvalidated(UnitProperty.CanStop);

    bool IChangedUnitProperties.HasCanReloadChanged =>
        IsSet(UnitProperty.CanReload)|| IsInvalidated(UnitProperty.CanReload);

    bool IChangedUnitProperties.HasCanIsolateChanged =>
        IsSet(UnitProperty.CanIsolate)|| IsInvalidated(UnitProperty.CanIsolate);

    bool IChangedUnitProperties.HasCanCleanChanged =>
        IsSet(UnitProperty.CanClean)|| IsInvalidated(UnitProperty.CanClean);

    bool IChangedUnitProperties.HasCanFreezeChanged =>
        IsSet(UnitProperty.CanFreeze)|| IsInvalidated(UnitProperty.CanFreeze);

    /// <summary>
    /// Job is a single flag for the whole pair, so any change to either member is reported through
    /// this one property.
    /// </summary>
    bool IChangedUnitProperties.HasJobChanged =>
        IsSet(UnitProperty.Job)|| IsInvalidated(UnitProperty.Job);

    bool IChangedUnitProperties.HasStopWhenUnneededChanged =>
        IsSet(UnitProperty.StopWhenUnneeded)|| IsInvalidated(UnitProperty.StopWhenUnneeded);

    bool IChangedUnitProperties.HasRefuseManualStartChanged =>
        IsSet(UnitProperty.RefuseManualStart)|| IsInvalidated(UnitProperty.RefuseManualStart);

    bool IChangedUnitProperties.HasRefuseManualStopChanged =>
        IsSet(UnitProperty.RefuseManualStop)|| IsInvalidated(UnitProperty.RefuseManualStop);

    bool IChangedUnitProperties.HasAllowIsolateChanged =>
        IsSet(UnitProperty.AllowIsolate)|| IsInvalidated(UnitProperty.AllowIsolate);

    bool IChangedUnitProperties.HasDefaultDependenciesChanged =>
        IsSet(UnitProperty.DefaultDependencies)|| IsInvalidated(UnitProperty.DefaultDependencies);

    bool IChangedUnitProperties.HasOnSuccessJobModeChanged =>
        IsSet(UnitProperty.OnSuccessJobMode)|| IsInvalidated(UnitProperty.OnSuccessJobMode);

    bool IChangedUnitProperties.HasOnFailureJobModeChanged =>
        IsSet(UnitProperty.OnFailureJobMode)|| IsInvalidated(UnitProperty.OnFailureJobMode);

    bool IChangedUnitProperties.HasIgnoreOnIsolateChanged =>
        IsSet(UnitProperty.IgnoreOnIsolate)|| IsInvalidated(UnitProperty.IgnoreOnIsolate);

    bool IChangedUnitProperties.HasNeedDaemonReloadChanged =>
        IsSet(UnitProperty.NeedDaemonReload)|| IsInvalidated(UnitProperty.NeedDaemonReload);

    bool IChangedUnitProperties.HasMarkersChanged =>
        IsSet(UnitProperty.Markers)|| IsInvalidated(UnitProperty.Markers);

    bool IChangedUnitProperties.HasJobTimeoutUSecChanged =>
        IsSet(UnitProperty.JobTimeoutUSec)|| IsInvalidated(UnitProperty.JobTimeoutUSec);

    bool IChangedUnitProperties.HasJobRunningTimeoutUSecChanged =>
        IsSet(UnitProperty.JobRunningTimeoutUSec)|| IsInvalidated(UnitProperty.JobRunningTimeoutUSec);

    bool IChangedUnitProperties.HasJobTimeoutActionChanged =>
        IsSet(UnitProperty.JobTimeoutAction)|| IsInvalidated(UnitProperty.JobTimeoutAction);

    bool IChangedUnitProperties.HasJobTimeoutRebootArgumentChanged =>
        IsSet(UnitProperty.JobTimeoutRebootArgument)|| IsInvalidated(UnitProperty.JobTimeoutRebootArgument);

    bool IChangedUnitProperties.HasConditionResultChanged =>
        IsSet(UnitProperty.ConditionResult)|| IsInvalidated(UnitProperty.ConditionResult);

    bool IChangedUnitProperties.HasAssertResultChanged =>
        IsSet(UnitProperty.AssertResult)|| IsInvalidated(UnitProperty.AssertResult);

    bool IChangedUnitProperties.HasConditionTimestampChanged =>
        IsSet(UnitProperty.ConditionTimestamp)|| IsInvalidated(UnitProperty.ConditionTimestamp);

    bool IChangedUnitProperties.HasConditionTimestampMonotonicChanged =>
        IsSet(UnitProperty.ConditionTimestampMonotonic)|| IsInvalidated(UnitProperty.ConditionTimestampMonotonic);

    bool IChangedUnitProperties.HasAssertTimestampChanged =>
        IsSet(UnitProperty.AssertTimestamp)|| IsInvalidated(UnitProperty.AssertTimestamp);

    bool IChangedUnitProperties.HasAssertTimestampMonotonicChanged =>
        IsSet(UnitProperty.AssertTimestampMonotonic)|| IsInvalidated(UnitProperty.AssertTimestampMonotonic);

    /// <summary>
    /// The two bits make no difference between an empty Conditions array and a full one; both count
    /// as changed once received.
    /// </summary>
    bool IChangedUnitProperties.HasConditionsChanged =>
        IsSet(UnitProperty.Conditions)|| IsInvalidated(UnitProperty.Conditions);

    bool IChangedUnitProperties.HasAssertsChanged =>
        IsSet(UnitProperty.Asserts)|| IsInvalidated(UnitProperty.Asserts);

    /// <summary>
    /// LoadError is reported changed whether its value arrived or it was only invalidated; which of
    /// the two happened is told by the nullable LoadError being non-null or null.
    /// </summary>
    bool IChangedUnitProperties.HasLoadErrorChanged =>
        IsSet(UnitProperty.LoadError)|| IsInvalidated(UnitProperty.LoadError);

    bool IChangedUnitProperties.HasTransientChanged =>
        IsSet(UnitProperty.Transient)|| IsInvalidated(UnitProperty.Transient);

    bool IChangedUnitProperties.HasPerpetualChanged =>
        IsSet(UnitProperty.Perpetual)|| IsInvalidated(UnitProperty.Perpetual);

    bool IChangedUnitProperties.HasStartLimitIntervalUSecChanged =>
        IsSet(UnitProperty.StartLimitIntervalUSec)|| IsInvalidated(UnitProperty.StartLimitIntervalUSec);

    bool IChangedUnitProperties.HasStartLimitBurstChanged =>
        IsSet(UnitProperty.StartLimitBurst)|| IsInvalidated(UnitProperty.StartLimitBurst);

    bool IChangedUnitProperties.HasStartLimitActionChanged =>
        IsSet(UnitProperty.StartLimitAction)|| IsInvalidated(UnitProperty.StartLimitAction);

    bool IChangedUnitProperties.HasFailureActionChanged =>
        IsSet(UnitProperty.FailureAction)|| IsInvalidated(UnitProperty.FailureAction);

    bool IChangedUnitProperties.HasFailureActionExitStatusChanged =>
        IsSet(UnitProperty.FailureActionExitStatus)|| IsInvalidated(UnitProperty.FailureActionExitStatus);

    bool IChangedUnitProperties.HasSuccessActionChanged =>
        IsSet(UnitProperty.SuccessAction)|| IsInvalidated(UnitProperty.SuccessAction);

    bool IChangedUnitProperties.HasSuccessActionExitStatusChanged =>
        IsSet(UnitProperty.SuccessActionExitStatus)|| IsInvalidated(UnitProperty.SuccessActionExitStatus);

    bool IChangedUnitProperties.HasRebootArgumentChanged =>
        IsSet(UnitProperty.RebootArgument)|| IsInvalidated(UnitProperty.RebootArgument);

    bool IChangedUnitProperties.HasInvocationIDChanged =>
        IsSet(UnitProperty.InvocationID)|| IsInvalidated(UnitProperty.InvocationID);

    bool IChangedUnitProperties.HasCollectModeChanged =>
        IsSet(UnitProperty.CollectMode)|| IsInvalidated(UnitProperty.CollectMode);

    /// <summary>
    /// The last change test; it reads the same two bitmaps as every other one and has no side
    /// effects.
    /// </summary>
    bool IChangedUnitProperties.HasRefsChanged =>
        IsSet(UnitProperty.Refs)|| IsInvalidated(UnitProperty.Refs);

    /// <summary>
    /// Lets a caller holding only the nullable view move to the concrete type. It throws through
    /// the public EnsureAllPropertiesSet when any bit is missing; otherwise it returns this same
    /// instance, after which the throwing getters can be used without fear of
    /// InvalidOperationException.
    /// </summary>
    UnitProperties INullableUnitProperties.EnsureAllPropertiesSet()
    {
        // Calls the public instance method of the same name; without the explicit interface prefix
        // this does not recurse into itself.
        EnsureAllPropertiesSet();
        // Returns the same object, not a copy, so values read afterwards through either type are
        // the same.
        return this;
    }

    /// <summary>
    /// The expected contents of a fully populated __set, compared byte for byte by
    /// AreAllPropertiesSet, and the same length as the bitmaps. Returning a span over a constant
    /// byte literal lets the runtime serve it from static data without allocating. It has to stay
    /// in step with the UnitProperty values and the bitmap size when properties are added or
    /// removed.
    /// </summary>
    private static ReadOnlySpan<byte> PropertiesAllSet => [
        0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x3F];

    /// <summary>
    /// One bit per UnitProperty value, at position value minus 1 counted from bit 0 of byte 0. Only
    /// the property setters write it, with OR, and nothing in this class ever clears a bit.
    /// </summary>
    private byte[] __set = new byte[12];
    /// <summary>
    /// Same layout as __set but filled independently, by ReadFrom's invalidated loop and by
    /// SetInvalidated. A bit here does not imply a value, and a value does not imply a bit here.
    /// </summary>
    private byte[] __invalidated = new byte[12];


    /// <summary>
    /// Create uninitialized properties object.
    /// </summary>
    public static UnitProperties CreateUninitialized() => new(false);

    /// <summary>
    /// Chooses the byte that holds a property's bit. Subtracting 1 maps the lowest value onto bit
    /// 0; for example, value 1 gives (1 - 1) / 8 = 0 and value 12 gives 11 / 8 = 1. Values above 96
    /// would index past the 12 bytes.
    /// </summary>
    private static int FlagIndex(UnitProperty property) => ((int)property - 1) / 8;
    /// <summary>
    /// Chooses the bit inside that byte. Value 12 gives 11 % 8 = 3, so the mask is 1 &lt;&lt; 3 =
    /// 0x08; together with FlagIndex, property 12 lives at byte 1, mask 0x08. Value 1 gives mask
    /// 0x01 in byte 0.
    /// </summary>
    private static byte FlagMask(UnitProperty property) => (byte)(1 << ((int)property - 1) % 8);

    /// <summary>
    /// Returns false for enum value 0 before FlagIndex and FlagMask are evaluated; the &amp;&amp;
    /// short-circuit keeps that value away from the index arithmetic. For any other value it
    /// reports whether the masked bit is on in the given bitmap.
    /// </summary>
    private bool HasFlag(byte[] flags, UnitProperty property)
        => (int)property != 0 && (flags[FlagIndex(property)] & FlagMask(property)) != 0;

    /// <summary>
    /// Check whether a property is set.
    /// </summary>
    /// <param name="property">Property to check.</param>
    public bool IsSet(UnitProperty property) => HasFlag(__set, property);

    /// <summary>
    /// Check whether a property has been invalidated.
    /// </summary>
    /// <param name="property">Property to check.</param>
    public bool IsInvalidated(UnitProperty property) => HasFlag(__invalidated, property);

    /// <summary>
    /// Mark a property as invalidated.
    /// </summary>
    /// <param name="property">The property to mark as invalidated.</param>
    public void SetInvalidated(UnitProperty property)
    {
        // Ignores value 0, matching HasFlag, so such a value can never be marked or reported as
        // invalidated.
        if ((int)property == 0) return;
        // ORs the bit in; marking the same property twice has no further effect, and there is no
        // method to clear it again.
        __invalidated[FlagIndex(property)] |= FlagMask(property);
    }

    /// <summary>
    /// Check whether all properties are set.
    /// </summary>
    public bool AreAllPropertiesSet() => PropertiesAllSet.SequenceEqual(__set.AsSpan());

    /// <summary>
    /// Throw if not all properties are set.
    /// </summary>
    public void EnsureAllPropertiesSet()
    {
        // AreAllPropertiesSet compares the whole __set bitmap with PropertiesAllSet, so a single
        // missing bit makes this fail.
        if (!AreAllPropertiesSet())
        {
            // The message includes the set bitmap as hyphen-separated hex bytes from
            // BitConverter.ToString, for example "FE-FF-...". A byte below FF points to missing
            // bits: FE in byte 0 means bit 0 is clear, which is the property with enum value 1.
            throw new Tmds.DBus.Protocol.DBusUnexpectedValueException(
                $"Not all properties have been set ({BitConverter.ToString(__set)}).");
        }
    }

    /// <summary>
    /// Reads properties from D-Bus into a new properties instance.
    /// </summary>
    /// <param name="reader">The D-Bus reader; readers are single-pass.</param>
    /// <param name="withInvalidated">True to also read the list of invalidated properties from D-Bus.</param>
    public static UnitProperties ReadFrom(ref Reader reader, bool withInvalidated)
    {
        // Starts with both bitmaps empty, so after reading only the names actually present in the
        // message have their bits set. The object returned may therefore be partly filled.
        var message = CreateUninitialized();

        // The values arrive as an array of name/variant entries. Dictionary entries are aligned
        // like structs, so the struct type is passed when opening the array, and the returned
        // value marks where the array ends.
        var end = reader.ReadArrayStart(DBusType.Struct);
        // Repeats until the reader passes the end marker. An empty array skips the loop entirely
        // and leaves every __set bit clear.
        while (reader.HasNext(end))
        {
            // Each entry begins with the property name, which must be read before its variant
            // value.
            var propertyName = reader.ReadString();
            // A C# string switch compares names exactly and case-sensitively, so a name in
            // different casing falls through to default and is skipped.
            switch (propertyName)
            {
                // Each known name follows the same two steps: the expected signature for the
                // property is passed to ReadSignature, then the value is read with the matching
                // typed reader. The two steps have to run in this order because the variant's
                // signature comes before its value in the data.
                case "Id":
                    reader.ReadSignature("s"u8);
                    // Going through the property setter, not the field, is what raises the __set
                    // bit for Id; writing _id directly would leave the value invisible to the
                    // getters and to AreAllPropertiesSet.
                    message.Id = reader.ReadString();
                    break;
                // String-array properties take signature "as" and are read in one call to
                // ReadArrayOfString.
                case "Names":
                    reader.ReadSignature("as"u8);
                    // If Names appears twice in the message, the second array replaces the first
                    // and the bit simply stays set.
                    message.Names = reader.ReadArrayOfString();
                    break;
                case "Following":
                    reader.ReadSignature("s"u8);
                    message.Following = reader.ReadString();
                    break;
                case "Requires":
                    reader.ReadSignature("as"u8);
                    message.Requires = reader.ReadArrayOfString();
                    break;
                case "Requisite":
                    reader.ReadSignature("as"u8);
                    message.Requisite = reader.ReadArrayOfString();
                    break;
                case "Wants":
                    reader.ReadSignature("as"u8);
                    message.Wants = reader.ReadArrayOfString();
                    break;
                case "BindsTo":
                    reader.ReadSignature("as"u8);
                    message.BindsTo = reader.ReadArrayOfString();
                    break;
                case "PartOf":
                    reader.ReadSignature("as"u8);
                    message.PartOf = reader.ReadArrayOfString();
                    break;
                case "RequiredBy":
                    reader.ReadSignature("as"u8);
                    message.RequiredBy = reader.ReadArrayOfString();
                    break;
                case "RequisiteOf":
                    reader.ReadSignature("as"u8);
                    message.RequisiteOf = reader.ReadArrayOfString();
                    break;
                case "WantedBy":
                    reader.ReadSignature("as"u8);
                    message.WantedBy = reader.ReadArrayOfString();
                    break;
                case "BoundBy":
                    reader.ReadSignature("as"u8);
                    message.BoundBy = reader.ReadArrayOfString();
                    break;
                case "ConsistsOf":
                    reader.ReadSignature("as"u8);
                    message.ConsistsOf = reader.ReadArrayOfString();
                    break;
                case "Conflicts":
                    reader.ReadSignature("as"u8);
                    message.Conflicts = reader.ReadArrayOfString();
                    break;
                case "ConflictedBy":
                    reader.ReadSignature("as"u8);
                    message.ConflictedBy = reader.ReadArrayOfString();
                    break;
                case "Before":
                    reader.ReadSignature("as"u8);
                    message.Before = reader.ReadArrayOfString();
                    break;
                case "After":
                    reader.ReadSignature("as"u8);
                    message.After = reader.ReadArrayOfString();
                    break;
                case "OnFailure":
                    reader.ReadSignature("as"u8);
                    message.OnFailure = reader.ReadArrayOfString();
                    break;
                case "OnFailureOf":
                    reader.ReadSignature("as"u8);
                    message.OnFailureOf = reader.ReadArrayOfString();
                    break;
                case "OnSuccess":
                    reader.ReadSignature("as"u8);
                    message.OnSuccess = reader.ReadArrayOfString();
                    break;
                case "OnSuccessOf":
                    reader.ReadSignature("as"u8);
                    message.OnSuccessOf = reader.ReadArrayOfString();
                    break;
                case "Triggers":
                    reader.ReadSignature("as"u8);
                    message.Triggers = reader.ReadArrayOfString();
                    break;
                case "TriggeredBy":
                    reader.ReadSignature("as"u8);
                    message.TriggeredBy = reader.ReadArrayOfString();
                    break;
                case "PropagatesReloadTo":
                    reader.ReadSignature("as"u8);
                    message.PropagatesReloadTo = reader.ReadArrayOfString();
                    break;
                case "ReloadPropagatedFrom":
                    reader.ReadSignature("as"u8);
                    message.ReloadPropagatedFrom = reader.ReadArrayOfString();
                    break;
                case "PropagatesStopTo":
                    reader.ReadSignature("as"u8);
                    message.PropagatesStopTo = reader.ReadArrayOfString();
                    break;
                case "StopPropagatedFrom":
                    reader.ReadSignature("as"u8);
                    message.StopPropagatedFrom = reader.ReadArrayOfString();
                    break;
                case "JoinsNamespaceOf":
                    reader.ReadSignature("as"u8);
                    message.JoinsNamespaceOf = reader.ReadArrayOfString();
                    break;
                case "SliceOf":
                    reader.ReadSignature("as"u8);
                    message.SliceOf = reader.ReadArrayOfString();
                    break;
                case "RequiresMountsFor":
                    reader.ReadSignature("as"u8);
                    message.RequiresMountsFor = reader.ReadArrayOfString();
                    break;
                case "Documentation":
                    reader.ReadSignature("as"u8);
                    message.Documentation = reader.ReadArrayOfString();
                    break;
                // Plain string properties take signature "s" and ReadString; the same pair is used
                // for every single-string property below.
                case "Description":
                    reader.ReadSignature("s"u8);
                    message.Description = reader.ReadString();
                    break;
                case "LoadState":
                    reader.ReadSignature("s"u8);
                    message.LoadState = reader.ReadString();
                    break;
                case "ActiveState":
                    reader.ReadSignature("s"u8);
                    message.ActiveState = reader.ReadString();
                    break;
                case "FreezerState":
                    reader.ReadSignature("s"u8);
                    message.FreezerState = reader.ReadString();
                    break;
                case "SubState":
                    reader.ReadSignature("s"u8);
                    message.SubState = reader.ReadString();
                    break;
                case "FragmentPath":
                    reader.ReadSignature("s"u8);
                    message.FragmentPath = reader.ReadString();
                    break;
                case "SourcePath":
                    reader.ReadSignature("s"u8);
                    message.SourcePath = reader.ReadString();
                    break;
                // DropInPaths sits among single-string path properties, but its signature is "as",
                // so it is read as an array.
                case "DropInPaths":
                    reader.ReadSignature("as"u8);
                    message.DropInPaths = reader.ReadArrayOfString();
                    break;
                case "UnitFileState":
                    reader.ReadSignature("s"u8);
                    message.UnitFileState = reader.ReadString();
                    break;
                case "UnitFilePreset":
                    reader.ReadSignature("s"u8);
                    message.UnitFilePreset = reader.ReadString();
                    break;
                // Timestamps and other 64-bit unsigned values take signature "t" and ReadUInt64.
                case "StateChangeTimestamp":
                    reader.ReadSignature("t"u8);
                    // The received number is stored without conversion; a value of 0 is stored
                    // like any other and marks the property set.
                    message.StateChangeTimestamp = reader.ReadUInt64();
                    break;
                case "StateChangeTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.StateChangeTimestampMonotonic = reader.ReadUInt64();
                    break;
                case "InactiveExitTimestamp":
                    reader.ReadSignature("t"u8);
                    message.InactiveExitTimestamp = reader.ReadUInt64();
                    break;
                case "InactiveExitTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.InactiveExitTimestampMonotonic = reader.ReadUInt64();
                    break;
                case "ActiveEnterTimestamp":
                    reader.ReadSignature("t"u8);
                    message.ActiveEnterTimestamp = reader.ReadUInt64();
                    break;
                case "ActiveEnterTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.ActiveEnterTimestampMonotonic = reader.ReadUInt64();
                    break;
                case "ActiveExitTimestamp":
                    reader.ReadSignature("t"u8);
                    message.ActiveExitTimestamp = reader.ReadUInt64();
                    break;
                case "ActiveExitTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.ActiveExitTimestampMonotonic = reader.ReadUInt64();
                    break;
                case "InactiveEnterTimestamp":
                    reader.ReadSignature("t"u8);
                    message.InactiveEnterTimestamp = reader.ReadUInt64();
                    break;
                case "InactiveEnterTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.InactiveEnterTimestampMonotonic = reader.ReadUInt64();
                    break;
                // Boolean properties take signature "b" and ReadBool.
                case "CanStart":
                    reader.ReadSignature("b"u8);
                    message.CanStart = reader.ReadBool();
                    break;
                case "CanStop":
                    reader.ReadSignature("b"u8);
                    message.CanStop = reader.ReadBool();
                    break;
                case "CanReload":
                    reader.ReadSignature("b"u8);
                    message.CanReload = reader.ReadBool();
                    break;
                case "CanIsolate":
                    reader.ReadSignature("b"u8);
                    message.CanIsolate = reader.ReadBool();
                    break;
                // CanClean is the one Can... name read as "as" instead of "b".
                case "CanClean":
                    reader.ReadSignature("as"u8);
                    message.CanClean = reader.ReadArrayOfString();
                    break;
                case "CanFreeze":
                    reader.ReadSignature("b"u8);
                    message.CanFreeze = reader.ReadBool();
                    break;
                // Job is a struct of a uint32 and an object path, signature "(uo)".
                case "Job":
                    reader.ReadSignature("(uo)"u8);
                    // The struct is decoded by the shared helper BodyReaders.Read_ruoz, which must
                    // be given the same ref reader so the position moves past the struct.
                    message.Job = BodyReaders.Read_ruoz(ref reader);
                    break;
                case "StopWhenUnneeded":
                    reader.ReadSignature("b"u8);
                    message.StopWhenUnneeded = reader.ReadBool();
                    break;
                case "RefuseManualStart":
                    reader.ReadSignature("b"u8);
                    message.RefuseManualStart = reader.ReadBool();
                    break;
                case "RefuseManualStop":
                    reader.ReadSignature("b"u8);
                    message.RefuseManualStop = reader.ReadBool();
                    break;
                case "AllowIsolate":
                    reader.ReadSignature("b"u8);
                    message.AllowIsolate = reader.ReadBool();
                    break;
                case "DefaultDependencies":
                    reader.ReadSignature("b"u8);
                    message.DefaultDependencies = reader.ReadBool();
                    break;
                case "OnSuccessJobMode":
                    reader.ReadSignature("s"u8);
                    message.OnSuccessJobMode = reader.ReadString();
                    break;
                case "OnFailureJobMode":
                    reader.ReadSignature("s"u8);
                    message.OnFailureJobMode = reader.ReadString();
                    break;
                case "IgnoreOnIsolate":
                    reader.ReadSignature("b"u8);
                    message.IgnoreOnIsolate = reader.ReadBool();
                    break;
                case "NeedDaemonReload":
                    reader.ReadSignature("b"u8);
                    message.NeedDaemonReload = reader.ReadBool();
                    break;
                case "Markers":
                    reader.ReadSignature("as"u8);
                    message.Markers = reader.ReadArrayOfString();
                    break;
                case "JobTimeoutUSec":
                    reader.ReadSignature("t"u8);
                    message.JobTimeoutUSec = reader.ReadUInt64();
                    break;
                case "JobRunningTimeoutUSec":
                    reader.ReadSignature("t"u8);
                    message.JobRunningTimeoutUSec = reader.ReadUInt64();
                    break;
                case "JobTimeoutAction":
                    reader.ReadSignature("s"u8);
                    message.JobTimeoutAction = reader.ReadString();
                    break;
                case "JobTimeoutRebootArgument":
                    reader.ReadSignature("s"u8);
                    message.JobTimeoutRebootArgument = reader.ReadString();
                    break;
                case "ConditionResult":
                    reader.ReadSignature("b"u8);
                    message.ConditionResult = reader.ReadBool();
                    break;
                case "AssertResult":
                    reader.ReadSignature("b"u8);
                    message.AssertResult = reader.ReadBool();
                    break;
                case "ConditionTimestamp":
                    reader.ReadSignature("t"u8);
                    message.ConditionTimestamp = reader.ReadUInt64();
                    break;
                case "ConditionTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.ConditionTimestampMonotonic = reader.ReadUInt64();
                    break;
                case "AssertTimestamp":
                    reader.ReadSignature("t"u8);
                    message.AssertTimestamp = reader.ReadUInt64();
                    break;
                case "AssertTimestampMonotonic":
                    reader.ReadSignature("t"u8);
                    message.AssertTimestampMonotonic = reader.ReadUInt64();
                    break;
                // Conditions and Asserts share the array-of-struct signature "a(sbbsi)".
                case "Conditions":
                    reader.ReadSignature("a(sbbsi)"u8);
                    // BodyReaders.Read_arsbbsiz turns the array into tuples in signature order;
                    // the same helper is reused for Asserts.
                    message.Conditions = BodyReaders.Read_arsbbsiz(ref reader);
                    break;
                case "Asserts":
                    reader.ReadSignature("a(sbbsi)"u8);
                    message.Asserts = BodyReaders.Read_arsbbsiz(ref reader);
                    break;
                // LoadError is a struct of two strings, signature "(ss)".
                case "LoadError":
                    reader.ReadSignature("(ss)"u8);
                    // Read with BodyReaders.Read_rssz into a (string, string) pair.
                    message.LoadError = BodyReaders.Read_rssz(ref reader);
                    break;
                case "Transient":
                    reader.ReadSignature("b"u8);
                    message.Transient = reader.ReadBool();
                    break;
                case "Perpetual":
                    reader.ReadSignature("b"u8);
                    message.Perpetual = reader.ReadBool();
                    break;
                case "StartLimitIntervalUSec":
                    reader.ReadSignature("t"u8);
                    message.StartLimitIntervalUSec = reader.ReadUInt64();
                    break;
                // StartLimitBurst is the only "u" (uint32) property and is read with ReadUInt32.
                case "StartLimitBurst":
                    reader.ReadSignature("u"u8);
                    message.StartLimitBurst = reader.ReadUInt32();
                    break;
                case "StartLimitAction":
                    reader.ReadSignature("s"u8);
                    message.StartLimitAction = reader.ReadString();
                    break;
                case "FailureAction":
                    reader.ReadSignature("s"u8);
                    message.FailureAction = reader.ReadString();
                    break;
                // Exit statuses take signature "i" and ReadInt32, so signed values are kept.
                case "FailureActionExitStatus":
                    reader.ReadSignature("i"u8);
                    message.FailureActionExitStatus = reader.ReadInt32();
                    break;
                case "SuccessAction":
                    reader.ReadSignature("s"u8);
                    message.SuccessAction = reader.ReadString();
                    break;
                case "SuccessActionExitStatus":
                    reader.ReadSignature("i"u8);
                    message.SuccessActionExitStatus = reader.ReadInt32();
                    break;
                case "RebootArgument":
                    reader.ReadSignature("s"u8);
                    message.RebootArgument = reader.ReadString();
                    break;
                // InvocationID is a byte array, signature "ay", read in one call to
                // ReadArrayOfByte.
                case "InvocationID":
                    reader.ReadSignature("ay"u8);
                    message.InvocationID = reader.ReadArrayOfByte();
                    break;
                case "CollectMode":
                    reader.ReadSignature("s"u8);
                    message.CollectMode = reader.ReadString();
                    break;
                // Refs is the last known name; any name after it in the switch falls to default.
                case "Refs":
                    reader.ReadSignature("as"u8);
                    message.Refs = reader.ReadArrayOfString();
                    break;
                // Names this class does not know are still present in the data, so their variant
                // must be consumed.
                default:
                    // The value is read and discarded so the reader stands at the start of the
                    // next entry. Without this, the next ReadString would start inside the skipped
                    // value and the rest of the array would be misread.
                    reader.ReadVariantValue();
                    break;
            }
        }

        // The invalidated names come after the value array in the same message. Because the reader
        // only moves forward, this part can only run once the value loop has consumed the whole
        // array.
        if (withInvalidated)
        {
            // Opens the trailing array of plain strings; each element is one property name with no
            // value attached.
            var invalidatedProperties = reader.ReadArrayStart(DBusType.String);
            // An empty invalidated list skips the loop and leaves __invalidated all zero.
            while (reader.HasNext(invalidatedProperties))
            {
                // Each element is read as the name alone; there is no signature or value to read
                // after it.
                var invalidated = reader.ReadString();
                // Matched with the same exact, case-sensitive string switch as the value loop.
                switch (invalidated)
                {
                    // Each known name sets its bit directly on the new object's __invalidated
                    // bitmap. This has the same effect as SetInvalidated, and since ReadFrom is a
                    // member of the class it can write the private field of the instance it built.
                    case "Id":
                        {
                            // FlagIndex picks the byte and FlagMask the bit, exactly as HasFlag
                            // will read them back later; if the two ever used different
                            // arithmetic, IsInvalidated would test the wrong bit.
                            var flagIndex = FlagIndex(UnitProperty.Id);
                            var flagMask = FlagMask(UnitProperty.Id);
                            // OR keeps bits already set, so a name listed twice is harmless and
                            // never clears another property's bit in the same byte.
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // Invalidating Names does not touch __set; if Names also appeared in the value
                    // array it stays readable, and HasNamesChanged is true for both reasons.
                    case "Names":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Names);
                            var flagMask = FlagMask(UnitProperty.Names);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Following":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Following);
                            var flagMask = FlagMask(UnitProperty.Following);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Requires":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Requires);
                            var flagMask = FlagMask(UnitProperty.Requires);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Requisite":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Requisite);
                            var flagMask = FlagMask(UnitProperty.Requisite);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Wants":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Wants);
                            var flagMask = FlagMask(UnitProperty.Wants);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "BindsTo":
                        {
                            var flagIndex = FlagIndex(UnitProperty.BindsTo);
                            var flagMask = FlagMask(UnitProperty.BindsTo);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "PartOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.PartOf);
                            var flagMask = FlagMask(UnitProperty.PartOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RequiredBy":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RequiredBy);
                            var flagMask = FlagMask(UnitProperty.RequiredBy);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RequisiteOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RequisiteOf);
                            var flagMask = FlagMask(UnitProperty.RequisiteOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "WantedBy":
                        {
                            var flagIndex = FlagIndex(UnitProperty.WantedBy);
                            var flagMask = FlagMask(UnitProperty.WantedBy);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "BoundBy":
                        {
                            var flagIndex = FlagIndex(UnitProperty.BoundBy);
                            var flagMask = FlagMask(UnitProperty.BoundBy);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ConsistsOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ConsistsOf);
                            var flagMask = FlagMask(UnitProperty.ConsistsOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Conflicts":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Conflicts);
                            var flagMask = FlagMask(UnitProperty.Conflicts);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ConflictedBy":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ConflictedBy);
                            var flagMask = FlagMask(UnitProperty.ConflictedBy);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Before":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Before);
                            var flagMask = FlagMask(UnitProperty.Before);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "After":
                        {
                            var flagIndex = FlagIndex(UnitProperty.After);
                            var flagMask = FlagMask(UnitProperty.After);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnFailure":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnFailure);
                            var flagMask = FlagMask(UnitProperty.OnFailure);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnFailureOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnFailureOf);
                            var flagMask = FlagMask(UnitProperty.OnFailureOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnSuccess":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnSuccess);
                            var flagMask = FlagMask(UnitProperty.OnSuccess);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnSuccessOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnSuccessOf);
                            var flagMask = FlagMask(UnitProperty.OnSuccessOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Triggers":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Triggers);
                            var flagMask = FlagMask(UnitProperty.Triggers);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "TriggeredBy":
                        {
                            var flagIndex = FlagIndex(UnitProperty.TriggeredBy);
                            var flagMask = FlagMask(UnitProperty.TriggeredBy);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "PropagatesReloadTo":
                        {
                            var flagIndex = FlagIndex(UnitProperty.PropagatesReloadTo);
                            var flagMask = FlagMask(UnitProperty.PropagatesReloadTo);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ReloadPropagatedFrom":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ReloadPropagatedFrom);
                            var flagMask = FlagMask(UnitProperty.ReloadPropagatedFrom);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "PropagatesStopTo":
                        {
                            var flagIndex = FlagIndex(UnitProperty.PropagatesStopTo);
                            var flagMask = FlagMask(UnitProperty.PropagatesStopTo);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StopPropagatedFrom":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StopPropagatedFrom);
                            var flagMask = FlagMask(UnitProperty.StopPropagatedFrom);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "JoinsNamespaceOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.JoinsNamespaceOf);
                            var flagMask = FlagMask(UnitProperty.JoinsNamespaceOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "SliceOf":
                        {
                            var flagIndex = FlagIndex(UnitProperty.SliceOf);
                            var flagMask = FlagMask(UnitProperty.SliceOf);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RequiresMountsFor":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RequiresMountsFor);
                            var flagMask = FlagMask(UnitProperty.RequiresMountsFor);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Documentation":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Documentation);
                            var flagMask = FlagMask(UnitProperty.Documentation);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // After this, the nullable Description is still null unless a value arrived in
                    // the first loop; only the change view reports the invalidation.
                    case "Description":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Description);
                            var flagMask = FlagMask(UnitProperty.Description);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "LoadState":
                        {
                            var flagIndex = FlagIndex(UnitProperty.LoadState);
                            var flagMask = FlagMask(UnitProperty.LoadState);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // A common case is a name that appears only here: IsSet stays false,
                    // IsInvalidated becomes true, and HasActiveStateChanged reads true with no
                    // value to show.
                    case "ActiveState":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ActiveState);
                            var flagMask = FlagMask(UnitProperty.ActiveState);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "FreezerState":
                        {
                            var flagIndex = FlagIndex(UnitProperty.FreezerState);
                            var flagMask = FlagMask(UnitProperty.FreezerState);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "SubState":
                        {
                            var flagIndex = FlagIndex(UnitProperty.SubState);
                            var flagMask = FlagMask(UnitProperty.SubState);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "FragmentPath":
                        {
                            var flagIndex = FlagIndex(UnitProperty.FragmentPath);
                            var flagMask = FlagMask(UnitProperty.FragmentPath);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "SourcePath":
                        {
                            var flagIndex = FlagIndex(UnitProperty.SourcePath);
                            var flagMask = FlagMask(UnitProperty.SourcePath);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "DropInPaths":
                        {
                            var flagIndex = FlagIndex(UnitProperty.DropInPaths);
                            var flagMask = FlagMask(UnitProperty.DropInPaths);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "UnitFileState":
                        {
                            var flagIndex = FlagIndex(UnitProperty.UnitFileState);
                            var flagMask = FlagMask(UnitProperty.UnitFileState);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "UnitFilePreset":
                        {
                            var flagIndex = FlagIndex(UnitProperty.UnitFilePreset);
                            var flagMask = FlagMask(UnitProperty.UnitFilePreset);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StateChangeTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StateChangeTimestamp);
                            var flagMask = FlagMask(UnitProperty.StateChangeTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StateChangeTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StateChangeTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.StateChangeTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "InactiveExitTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.InactiveExitTimestamp);
                            var flagMask = FlagMask(UnitProperty.InactiveExitTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "InactiveExitTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.InactiveExitTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.InactiveExitTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ActiveEnterTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ActiveEnterTimestamp);
                            var flagMask = FlagMask(UnitProperty.ActiveEnterTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ActiveEnterTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ActiveEnterTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.ActiveEnterTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ActiveExitTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ActiveExitTimestamp);
                            var flagMask = FlagMask(UnitProperty.ActiveExitTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ActiveExitTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ActiveExitTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.ActiveExitTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "InactiveEnterTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.InactiveEnterTimestamp);
                            var flagMask = FlagMask(UnitProperty.InactiveEnterTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "InactiveEnterTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.InactiveEnterTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.InactiveEnterTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanStart":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanStart);
                            var flagMask = FlagMask(UnitProperty.CanStart);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanStop":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanStop);
                            var flagMask = FlagMask(UnitProperty.CanStop);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanReload":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanReload);
                            var flagMask = FlagMask(UnitProperty.CanReload);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanIsolate":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanIsolate);
                            var flagMask = FlagMask(UnitProperty.CanIsolate);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanClean":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanClean);
                            var flagMask = FlagMask(UnitProperty.CanClean);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CanFreeze":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CanFreeze);
                            var flagMask = FlagMask(UnitProperty.CanFreeze);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // Invalidating Job marks the single bit that covers both members of the pair.
                    case "Job":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Job);
                            var flagMask = FlagMask(UnitProperty.Job);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StopWhenUnneeded":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StopWhenUnneeded);
                            var flagMask = FlagMask(UnitProperty.StopWhenUnneeded);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RefuseManualStart":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RefuseManualStart);
                            var flagMask = FlagMask(UnitProperty.RefuseManualStart);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RefuseManualStop":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RefuseManualStop);
                            var flagMask = FlagMask(UnitProperty.RefuseManualStop);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "AllowIsolate":
                        {
                            var flagIndex = FlagIndex(UnitProperty.AllowIsolate);
                            var flagMask = FlagMask(UnitProperty.AllowIsolate);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "DefaultDependencies":
                        {
                            var flagIndex = FlagIndex(UnitProperty.DefaultDependencies);
                            var flagMask = FlagMask(UnitProperty.DefaultDependencies);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnSuccessJobMode":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnSuccessJobMode);
                            var flagMask = FlagMask(UnitProperty.OnSuccessJobMode);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "OnFailureJobMode":
                        {
                            var flagIndex = FlagIndex(UnitProperty.OnFailureJobMode);
                            var flagMask = FlagMask(UnitProperty.OnFailureJobMode);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "IgnoreOnIsolate":
                        {
                            var flagIndex = FlagIndex(UnitProperty.IgnoreOnIsolate);
                            var flagMask = FlagMask(UnitProperty.IgnoreOnIsolate);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "NeedDaemonReload":
                        {
                            var flagIndex = FlagIndex(UnitProperty.NeedDaemonReload);
                            var flagMask = FlagMask(UnitProperty.NeedDaemonReload);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Markers":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Markers);
                            var flagMask = FlagMask(UnitProperty.Markers);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "JobTimeoutUSec":
                        {
                            var flagIndex = FlagIndex(UnitProperty.JobTimeoutUSec);
                            var flagMask = FlagMask(UnitProperty.JobTimeoutUSec);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "JobRunningTimeoutUSec":
                        {
                            var flagIndex = FlagIndex(UnitProperty.JobRunningTimeoutUSec);
                            var flagMask = FlagMask(UnitProperty.JobRunningTimeoutUSec);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "JobTimeoutAction":
                        {
                            var flagIndex = FlagIndex(UnitProperty.JobTimeoutAction);
                            var flagMask = FlagMask(UnitProperty.JobTimeoutAction);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "JobTimeoutRebootArgument":
                        {
                            var flagIndex = FlagIndex(UnitProperty.JobTimeoutRebootArgument);
                            var flagMask = FlagMask(UnitProperty.JobTimeoutRebootArgument);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ConditionResult":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ConditionResult);
                            var flagMask = FlagMask(UnitProperty.ConditionResult);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "AssertResult":
                        {
                            var flagIndex = FlagIndex(UnitProperty.AssertResult);
                            var flagMask = FlagMask(UnitProperty.AssertResult);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ConditionTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ConditionTimestamp);
                            var flagMask = FlagMask(UnitProperty.ConditionTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "ConditionTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.ConditionTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.ConditionTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "AssertTimestamp":
                        {
                            var flagIndex = FlagIndex(UnitProperty.AssertTimestamp);
                            var flagMask = FlagMask(UnitProperty.AssertTimestamp);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "AssertTimestampMonotonic":
                        {
                            var flagIndex = FlagIndex(UnitProperty.AssertTimestampMonotonic);
                            var flagMask = FlagMask(UnitProperty.AssertTimestampMonotonic);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // Conditions and Asserts are invalidated independently; naming one leaves the
                    // other's bit as it was.
                    case "Conditions":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Conditions);
                            var flagMask = FlagMask(UnitProperty.Conditions);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Asserts":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Asserts);
                            var flagMask = FlagMask(UnitProperty.Asserts);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "LoadError":
                        {
                            var flagIndex = FlagIndex(UnitProperty.LoadError);
                            var flagMask = FlagMask(UnitProperty.LoadError);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Transient":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Transient);
                            var flagMask = FlagMask(UnitProperty.Transient);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "Perpetual":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Perpetual);
                            var flagMask = FlagMask(UnitProperty.Perpetual);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StartLimitIntervalUSec":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StartLimitIntervalUSec);
                            var flagMask = FlagMask(UnitProperty.StartLimitIntervalUSec);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StartLimitBurst":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StartLimitBurst);
                            var flagMask = FlagMask(UnitProperty.StartLimitBurst);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "StartLimitAction":
                        {
                            var flagIndex = FlagIndex(UnitProperty.StartLimitAction);
                            var flagMask = FlagMask(UnitProperty.StartLimitAction);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "FailureAction":
                        {
                            var flagIndex = FlagIndex(UnitProperty.FailureAction);
                            var flagMask = FlagMask(UnitProperty.FailureAction);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "FailureActionExitStatus":
                        {
                            var flagIndex = FlagIndex(UnitProperty.FailureActionExitStatus);
                            var flagMask = FlagMask(UnitProperty.FailureActionExitStatus);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "SuccessAction":
                        {
                            var flagIndex = FlagIndex(UnitProperty.SuccessAction);
                            var flagMask = FlagMask(UnitProperty.SuccessAction);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "SuccessActionExitStatus":
                        {
                            var flagIndex = FlagIndex(UnitProperty.SuccessActionExitStatus);
                            var flagMask = FlagMask(UnitProperty.SuccessActionExitStatus);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "RebootArgument":
                        {
                            var flagIndex = FlagIndex(UnitProperty.RebootArgument);
                            var flagMask = FlagMask(UnitProperty.RebootArgument);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "InvocationID":
                        {
                            var flagIndex = FlagIndex(UnitProperty.InvocationID);
                            var flagMask = FlagMask(UnitProperty.InvocationID);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    case "CollectMode":
                        {
                            var flagIndex = FlagIndex(UnitProperty.CollectMode);
                            var flagMask = FlagMask(UnitProperty.CollectMode);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // Refs is the last name with its own bit in this switch.
                    case "Refs":
                        {
                            var flagIndex = FlagIndex(UnitProperty.Refs);
                            var flagMask = FlagMask(UnitProperty.Refs);
                            message.__invalidated[flagIndex] |= flagMask;
                            break;
                        }
                    // Unknown invalidated names are ignored. Unlike the value loop, nothing more
                    // needs reading, because the name string was the whole element.
                    default:
                        break;
                }
            }
        }
        // Returns the object with only the received and invalidated bits set. A caller needing
        // every value calls EnsureAllPropertiesSet, while a caller handling partial updates reads
        // through the nullable or change views.
        return message;
    }
}
