/*
 * Compiles a parsed filter expression tree into IL that tests one instance of T, and derives
 * filter symbols from T's public members by reflection. Each visit method emits code that leaves a
 * 0 or 1 on the evaluation stack and returns true only to satisfy the visitor interface; the real
 * result lives in the emitted IL. Member access starts from argument 0 and walks a dotted path
 * resolved through the symbol converter. A null reference or empty Nullable along that path pushes
 * a constant and branches to a per-comparison exit label, skipping the comparison. Constants are
 * emitted inline when IL has a literal form, otherwise embedded through the module, and typed
 * comparisons call operator methods or FilterHelper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Core.Timestamp;
using Dratavo.ExpressionFilters.Core.Version;
using Version = Dratavo.ExpressionFilters.Core.Version.Version;
using Dratavo.ExpressionFilters.Filter.Expression;
using Dratavo.ExpressionFilters.Filter.Expression.Array;
using Dratavo.ExpressionFilters.Filter.Expression.Comparison;
using Dratavo.ExpressionFilters.Filter.Expression.Range;
using Dratavo.ExpressionFilters.Filter.Operators;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

namespace Dratavo.ExpressionFilters.Implementation.Filter;

internal sealed partial class FilterGenerator<T> : IExpressionVisitor<bool>
    where T : class
{
    /// <summary>
    /// Maps a member's CLR type to the factory for its symbol. Raw byte arrays and BinaryBlob share
    /// the binary symbol, DateTime and Timestamp share the date symbol, and System.Version is
    /// exposed as a strict version; nullable forms of these keys are unwrapped in GetSymbolByType.
    /// </summary>
    private static readonly ImmutableDictionary<Type, Func<string, Symbol>> _typeToSymbol = new Dictionary<Type, Func<string, Symbol>>
    {
        { typeof(bool), n => new BooleanSymbol(n) },
        { typeof(byte), n => new ByteSymbol(n) },
        { typeof(short), n => new ShortSymbol(n) },
        { typeof(int), n => new IntegerSymbol(n) },
        { typeof(long), n => new LongSymbol(n) },
        { typeof(float), n => new FloatSymbol(n) },
        { typeof(string), n => new StringSymbol(n) },
        { typeof(byte[]), n => new BinarySymbol(n) },
        { typeof(BinaryBlob), n => new BinarySymbol(n) },
        { typeof(DateTime), n => new DateSymbol(n) },
        { typeof(Timestamp), n => new DateSymbol(n) },
        { typeof(System.Version), n => new VersionSymbol(n, VersionTypes.Strict) }
    }.ToImmutableDictionary();

    // Operator groups, each the set the parser and this generator handle for one kind of
    // expression. Every symbol type below is the union of the groups its parser branch builds.
    private static readonly IImmutableSet<ComparisonOperators> _nullOperators =
        ImmutableHashSet.Create(ComparisonOperators.IsNull, ComparisonOperators.IsNotNull);
    private static readonly IImmutableSet<ComparisonOperators> _arrayOperators =
        ImmutableHashSet.Create(ComparisonOperators.In, ComparisonOperators.NotIn);
    private static readonly IImmutableSet<ComparisonOperators> _rangeOperators =
        ImmutableHashSet.Create(ComparisonOperators.Between, ComparisonOperators.NotBetween);
    private static readonly IImmutableSet<ComparisonOperators> _timeOperators =
        ImmutableHashSet.Create(ComparisonOperators.Within, ComparisonOperators.NotWithin);
    /// <summary>
    /// Every richer group below is built on this one, so IsNull and IsNotNull are accepted for each
    /// symbol type listed in _operators.
    /// </summary>
    private static readonly IImmutableSet<ComparisonOperators> _booleanOperators =
        _nullOperators.Union([ComparisonOperators.Equal, ComparisonOperators.NotEqual]);
    private static readonly IImmutableSet<ComparisonOperators> _numericOperators =
        _booleanOperators.Union([ComparisonOperators.GreaterThan, ComparisonOperators.LessThan,
            ComparisonOperators.GreaterThanOrEqual, ComparisonOperators.LessThanOrEqual]);
    private static readonly IImmutableSet<ComparisonOperators> _stringOperators =
        _booleanOperators.Union([ComparisonOperators.Contains, ComparisonOperators.NotContains,
            ComparisonOperators.StartsWith, ComparisonOperators.NotStartsWith,
            ComparisonOperators.EndsWith, ComparisonOperators.NotEndsWith]);
    /// <summary>
    /// Blobs take the same operator names as strings, because BinaryBlobComparison maps the prefix,
    /// suffix and containment tests to FilterHelper calls.
    /// </summary>
    private static readonly IImmutableSet<ComparisonOperators> _blobOperators = _stringOperators;
    /// <summary>
    /// Versions and dates are ordered like numbers, but their comparisons run through operator
    /// methods or FilterHelper rather than raw IL compare opcodes.
    /// </summary>
    private static readonly IImmutableSet<ComparisonOperators> _versionOperators = _numericOperators;
    private static readonly IImmutableSet<ComparisonOperators> _dateOperators = _numericOperators;

    /// <summary>
    /// Default operator policy per symbol type, used by the parameterless CreateSymbolTable
    /// overload. Float and Date get no In/NotIn, Boolean and Enum get no range, and only Date gets
    /// Within/NotWithin.
    /// </summary>
    private static readonly IImmutableDictionary<SymbolTypes, IImmutableSet<ComparisonOperators>> _operators =
        new Dictionary<SymbolTypes, IImmutableSet<ComparisonOperators>>()
        {
            { SymbolTypes.Boolean, _booleanOperators },
            { SymbolTypes.Enum, _numericOperators.Union(_arrayOperators) },
            { SymbolTypes.Byte, _numericOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Short, _numericOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Integer, _numericOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Long, _numericOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Memory, _numericOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Float, _numericOperators.Union(_rangeOperators) },
            { SymbolTypes.String, _stringOperators.Union(_arrayOperators) },
            { SymbolTypes.Version, _versionOperators.Union(_rangeOperators).Union(_arrayOperators) },
            { SymbolTypes.Date, _dateOperators.Union(_rangeOperators).Union(_timeOperators) },
            { SymbolTypes.Binary, _blobOperators.Union(_arrayOperators) }
        }
        .ToImmutableDictionary();

    /// <summary>
    /// Values with no IL literal form, such as blobs, versions and collections, are embedded into
    /// the generated code through its LoadObject.
    /// </summary>
    private readonly FilterModule<T> _module;
    /// <summary>
    /// Every Emit in this class appends to it in call order, so visit methods must run in the order
    /// their results are to be stacked.
    /// </summary>
    private readonly ILGenerator _generator;
    /// <summary>
    /// Maps symbol names to dotted member paths; a name missing from it, or a null map, is used as
    /// the path itself.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _symbolConverter;

    public FilterGenerator(FilterModule<T> module, ILGenerator generator, IReadOnlyDictionary<string, string> symbolConverter)
    {
        _module = module;
        _generator = generator;
        _symbolConverter = symbolConverter;
    }

    /// <summary>
    /// Builds the table from T's public readable properties and public fields whose types have a
    /// symbol, appends any custom symbols after them, and names the table after T's simple type
    /// name. Discovery is lazy, so members are only reflected when the sequence is enumerated.
    /// </summary>
    public static SymbolTable CreateSymbolTable(
        IImmutableDictionary<SymbolTypes, IImmutableSet<ComparisonOperators>> opertors,
        IEnumerable<Symbol>? customSymbols = null)
    {
        var symbols = GetSymbolsByType(typeof(T));
        if (customSymbols != null)
        {
            symbols = symbols.Concat(customSymbols);
        }

        return new SymbolTable(typeof(T).Name, symbols, opertors);
    }

    public static SymbolTable CreateSymbolTable(IEnumerable<Symbol>? customSymbols = null)
    {
        // Applies the static per-type operator policy.
        return CreateSymbolTable(_operators, customSymbols);
    }

    /// <summary>
    /// Each key becomes a symbol name and each value a dotted path walked from T through public
    /// properties, then fields, then parameterless methods, keeping the type of the last segment.
    /// For example a pair Size → Header.Length yields a symbol named Size of whatever type Length
    /// has. As an iterator it throws only when enumeration reaches an unresolvable segment or an
    /// unsupported type.
    /// </summary>
    public static IEnumerable<Symbol> GetSymbolsFromMapping(IEnumerable<KeyValuePair<string, string>> symbolMapping)
    {
        foreach (var pair in symbolMapping)
        {
            // Each path restarts from T, not from the type reached by the previous pair.
            var type = typeof(T);
            foreach (var name in pair.Value.Split('.'))
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                {
                    type = property.PropertyType;
                    continue;
                }

                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    type = field.FieldType;
                    continue;
                }

                // Only zero-parameter methods match; their return type carries the walk forward.
                type = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)?.ReturnType ??
                       throw new InvalidOperationException($"Unrecorganized method {name} of type {type}");
            }

            // Unlike GetSymbolsByType, which skips unsupported types, an explicit mapping to one
            // fails.
            var symbol = GetSymbolByType(type, pair.Key) ??
                         throw new NotSupportedException($"Unsupported symbol {pair.Value} datatype {type}");
            yield return symbol;
        }
    }

    public bool BinaryBlobArrayComparison(BinaryBlobArrayComparisonExpression expression)
    {
        // Each element is matched with BinaryBlob's op_Equality, and a byte[] member is wrapped
        // into a BinaryBlob first so both sides have the same type.
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values,
            () => CompareByOperators<BinaryBlob>(ComparisonOperators.Equal),
            ConvertToBinaryBlob);

        return true;
    }

    public bool BinaryBlobComparison(BinaryBlobComparisonExpression expression)
    {
        // Target of the null check in the convert step; it is marked after ValueComparison's own
        // exit label, so a null member leaves the pushed constant as the result.
        var exitLabel = _generator.DefineLabel();
        ValueComparison(expression.Operand,
            () => _module.LoadObject(_generator, expression.Value),
            () =>
            {
                // The member value and then the embedded constant are on the stack here, so each
                // FilterHelper call receives them in that order.
                switch (expression.FilterComparisonOperator)
                {
                    case ComparisonOperators.StartsWith:
                    case ComparisonOperators.NotStartsWith:
                        _generator.Emit(OpCodes.Call, typeof(FilterHelper).GetMethod("BinaryBlobStartsWith", BindingFlags.Public | BindingFlags.Static)!);
                        if (expression.FilterComparisonOperator == ComparisonOperators.NotStartsWith)
                        {
                            BooleanNot();
                        }

                        break;
                    case ComparisonOperators.EndsWith:
                    case ComparisonOperators.NotEndsWith:
                        _generator.Emit(OpCodes.Call, typeof(FilterHelper).GetMethod("BinaryBlobEndsWith", BindingFlags.Public | BindingFlags.Static)!);
                        if (expression.FilterComparisonOperator == ComparisonOperators.NotEndsWith)
                        {
                            BooleanNot();
                        }

                        break;
                    case ComparisonOperators.Contains:
                    case ComparisonOperators.NotContains:
                        // The search result is tested below zero, so a negative result reads as
                        // not found, and Contains flips it. Example: a result of 3 gives 3 < 0 =
                        // 0, which Contains turns into 1.
                        _generator.Emit(OpCodes.Call, typeof(FilterHelper).GetMethod("BinaryBlobSearch", BindingFlags.Public | BindingFlags.Static)!);
                        _generator.Emit(OpCodes.Ldc_I4_0);
                        CompareNumbers(ComparisonOperators.LessThan);
                        if (expression.FilterComparisonOperator == ComparisonOperators.Contains)
                        {
                            BooleanNot();
                        }

                        break;
                    default:
                        // Equal, NotEqual and ordering resolve to BinaryBlob's op_ methods;
                        // anything without one throws at generation time.
                        CompareByOperators<BinaryBlob>(expression.FilterComparisonOperator);
                        break;
                }
            }, t =>
            {
                // Operators other than Equal and NotEqual send a null member to exitLabel, pushing
                // 0 as the result unless the operator is IsNull.
                if (expression.FilterComparisonOperator != ComparisonOperators.Equal &&
                    expression.FilterComparisonOperator != ComparisonOperators.NotEqual)
                {
                    CheckNullInstance(exitLabel, expression.FilterComparisonOperator == ComparisonOperators.IsNull);
                }

                // Only byte[] members are wrapped; a BinaryBlob member passes through as loaded.
                ConvertToBinaryBlob(t);
            });
        
        _generator.MarkLabel(exitLabel);

        return true;
    }

    public bool BooleanComparison(BooleanComparisonExpression expression)
    {
        // Booleans are compared as int32: the constant becomes 1 or 0, matching a bool member's
        // 0/1 value on the stack.
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, expression.Value ? 1 : 0);
        return true;
    }

    public bool ByteArrayComparison(ByteArrayComparisonExpression expression)
    {
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values);
        return true;
    }

    public bool ByteComparison(ByteComparisonExpression expression)
    {
        // The byte constant is widened to int so the compare runs on int32 values;
        // ConvertNumber<int> likewise widens the byte member.
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, (int)expression.Value);
        return true;
    }

    public bool ByteRange(ByteRangeComparisonExpression expression)
    {
        // Both bounds are compared as int via NumberRange<int>.
        NumberRange<int>(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum);
        return true;
    }

    public bool DateComparison(DateComparisonExpression expression)
    {
        // A DateTime member is wrapped into a Timestamp, then compared with the constant through
        // FilterHelper.CompareTimestamp.
        ValueComparison(expression.Operand,
            () => LoadTimestamp(expression.Value),
            () => CompareTimestamp(expression.FilterComparisonOperator), ConvertToTimestamp);
        
        return true;
    }

    public bool DateRange(DateRangeComparisonExpression expression)
    {
        ValueRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum,
            LoadTimestamp, CompareTimestamp, ConvertToTimestamp);
        
        return true;
    }

    public bool DateWithin(DateWithinComparisonExpression expression)
    {
        // The window spans Count units either side of the current UTC time, e.g. Days with Count 3
        // gives now − 3 days to now + 3 days, inclusive. The bounds are read when the IL is
        // generated and embedded as constants, so the window doesn't move when the compiled filter
        // runs later.
        var dateTime = DateTime.UtcNow;
        var minimal = new Timestamp(AdjustDateTime(dateTime, expression.RangeType, -expression.Count));
        var maximum = new Timestamp(AdjustDateTime(dateTime, expression.RangeType, expression.Count));

        // ValueRange inverts only for NotBetween, so passing In here selects its inclusive range
        // test for Within.
        ValueRange(expression.Operand,
            expression.FilterComparisonOperator == ComparisonOperators.Within
                ? ComparisonOperators.In
                : ComparisonOperators.NotBetween,
            minimal, maximum, LoadTimestamp, CompareTimestamp, ConvertToTimestamp);
        
        return true;
    }

    public bool EnumArrayComparison(EnumArrayComparisonExpression expression)
    {
        // Enum members are widened to a 64-bit integer unless already long, and each element is
        // matched with IL ceq.
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values,
            () => CompareNumbers(ComparisonOperators.Equal), t =>
        {
            if (t != typeof(long))
                _generator.Emit(OpCodes.Conv_I8);
        });

        return true;
    }

    public bool EnumComparison(EnumComparisonExpression expression)
    {
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, expression.Value);
        return true;
    }

    public bool FloatComparison(FloatComparisonExpression expression)
    {
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, expression.Value);
        return true;
    }

    public bool FloatRange(FloatRangeComparisonExpression expression)
    {
        NumberRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum);
        return true;
    }

    public bool IntegerArrayComparison(IntegerArrayComparisonExpression expression)
    {
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values);
        return true;
    }

    public bool IntegerComparison(IntegerComparisonExpression expression)
    {
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, expression.Value);
        return true;
    }

    public bool IntegerRange(IntegerRangeComparisonExpression expression)
    {
        NumberRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum);
        return true;
    }

    public bool Join(JoinExpression expression)
    {
        // A filter containing a join fails as soon as it is generated.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Short-circuits with one bool local: the left result is stored, and for And a 0 (for Or a 1)
    /// jumps straight to the exit, leaving that value as the result. Otherwise the right result
    /// overwrites the local. Example: And with a left result of 0 never evaluates the right side
    /// and yields 0.
    /// </summary>
    public bool Logical(LogicalExpression expression)
    {
        var exitLabel = _generator.DefineLabel();
        var value = _generator.DeclareLocal(typeof(bool));
        expression.Left.Execute(this);
        // Storing then reloading keeps a copy for the exit path, since the branch consumes the
        // stack value.
        _generator.Emit(OpCodes.Stloc_S, value);
        _generator.Emit(OpCodes.Ldloc_S, value);
        _generator.Emit(expression.Operator == LogicalOperators.And ? OpCodes.Brfalse : OpCodes.Brtrue, exitLabel);
        expression.Right.Execute(this);
        _generator.Emit(OpCodes.Stloc_S, value);
        _generator.MarkLabel(exitLabel);
        _generator.Emit(OpCodes.Ldloc_S, value);
        return true;
    }

    public bool LongArrayComparison(LongArrayComparisonExpression expression)
    {
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values);
        return true;
    }

    public bool LongComparison(LongComparisonExpression expression)
    {
        NumberComparison(expression.Operand, expression.FilterComparisonOperator, expression.Value);
        return true;
    }

    public bool LongRange(LongRangeComparisonExpression expression)
    {
        NumberRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum);
        return true;
    }

    public bool Negated(NegatedExpression expression)
    {
        // Runs the inner expression's IL and then flips its 0/1 result.
        expression.Expression.Execute(this);
        BooleanNot();
        return true;
    }

    /// <summary>
    /// A null reference or empty Nullable anywhere on the path makes GetPropertyBySymbol push 1 for
    /// IsNull (0 for IsNotNull) and jump to exitLabel. If the path resolves, the value is dropped
    /// and the opposite constant is pushed, so a non-nullable value-type member is never null.
    /// </summary>
    public bool NullComparison(NullComparisonExpression expression)
    {
        var isNull = expression.FilterComparisonOperator == ComparisonOperators.IsNull;
        var exitLabel = _generator.DefineLabel();
        GetPropertyBySymbol(expression.Operand, exitLabel, isNull);
        // Only the presence of a value matters here, so the value itself is discarded.
        _generator.Emit(OpCodes.Pop);
        _generator.Emit(isNull ? OpCodes.Ldc_I4_0 : OpCodes.Ldc_I4_1);
        _generator.MarkLabel(exitLabel);
        return true;
    }

    public bool ShortArrayComparison(ShortArrayComparisonExpression expression)
    {
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values);
        return true;
    }

    public bool ShortComparison(ShortComparisonExpression expression)
    {
        // The int type argument widens both the short constant and the member to int32.
        NumberComparison<int>(expression.Operand, expression.FilterComparisonOperator, expression.Value);
        return true;
    }

    public bool ShortRange(ShortRangeComparisonExpression expression)
    {
        NumberRange<int>(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum);
        return true;
    }

    public bool StringArrayComparison(StringArrayComparisonExpression expression)
    {
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values);
        return true;
    }

    /// <summary>
    /// Equal and NotEqual call the static string.Equals, which accepts nulls; the other operators
    /// call instance methods on the member with the constant as argument.
    /// </summary>
    public bool StringComparison(StringComparisonExpression expression)
    {
        var exitLabel = _generator.DefineLabel();
        ValueComparison(expression.Operand,
            () => _generator.Emit(OpCodes.Ldstr, expression.Value), () =>
            {
                switch (expression.FilterComparisonOperator)
                {
                    case ComparisonOperators.Equal:
                    case ComparisonOperators.NotEqual:
                        _generator.Emit(OpCodes.Call, typeof(string).GetMethod("Equals", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(string), typeof(string) }, null)!);
                        if (expression.FilterComparisonOperator ==
                            ComparisonOperators.NotEqual)
                        {
                            BooleanNot();
                        }

                        break;
                    case ComparisonOperators.StartsWith:
                    case ComparisonOperators.NotStartsWith:
                        _generator.Emit(OpCodes.Call, typeof(string).GetMethod("StartsWith", BindingFlags.Public | BindingFlags.Instance, null, [typeof(string)], null)!);
                        if (expression.FilterComparisonOperator == ComparisonOperators.NotStartsWith)
                        {
                            BooleanNot();
                        }

                        break;
                    case ComparisonOperators.EndsWith:
                    case ComparisonOperators.NotEndsWith:
                        _generator.Emit(OpCodes.Call, typeof(string).GetMethod("EndsWith", BindingFlags.Public | BindingFlags.Instance, null, [typeof(string)], null)!);
                        if (expression.FilterComparisonOperator == ComparisonOperators.NotEndsWith)
                        {
                            BooleanNot();
                        }

                        break;
                    case ComparisonOperators.Contains:
                    case ComparisonOperators.NotContains:
                        // IndexOf returns -1 when the text is absent, so the below-zero test
                        // yields 1 for absent and Contains flips it. Example: "abc" with "c" gives
                        // 2, 2 < 0 is 0, and Contains makes it 1.
                        _generator.Emit(OpCodes.Call, typeof(string).GetMethod("IndexOf", BindingFlags.Public | BindingFlags.Instance, null, [typeof(string)], null)!);
                        _generator.Emit(OpCodes.Ldc_I4_0);
                        _generator.Emit(OpCodes.Clt);
                        if (expression.FilterComparisonOperator == ComparisonOperators.Contains)
                        {
                            BooleanNot();
                        }

                        break;
                    default:
                        // Ordering operators on strings fail at generation time.
                        throw new NotSupportedException(
                            $"Operator {expression.FilterComparisonOperator} not supported for string");
                }
            }, _ =>
            {
                // Before an instance call, a null member is sent to the outer exitLabel with 0
                // pushed, unless the operator is IsNull.
                if (expression.FilterComparisonOperator != ComparisonOperators.Equal &&
                    expression.FilterComparisonOperator != ComparisonOperators.NotEqual)
                {
                    CheckNullInstance(exitLabel, expression.FilterComparisonOperator == ComparisonOperators.IsNull);
                }
            });

        _generator.MarkLabel(exitLabel);
        return true;
    }

    public bool VersionArrayComparison(VersionArrayComparisonExpression expression)
    {
        // Elements are matched with the imported Version type's op_Equality, after a
        // System.Version member is wrapped by ConvertToVersion.
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values,
            () => CompareByOperators<Version>(ComparisonOperators.Equal),
            ConvertToVersion);
        
        return true;
    }

    public bool VersionComparison(VersionComparisonExpression expression)
    {
        ValueComparison(expression.Operand,
            () => LoadVersion(expression.Value),
            () => CompareByOperators<Version>(expression.FilterComparisonOperator),
            ConvertToVersion);
        return true;
    }

    public bool VersionRange(VersionRangeComparisonExpression expression)
    {
        ValueRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum,
            LoadVersion, CompareByOperators<Version>, ConvertToVersion);
        return true;
    }

    public bool ExtendedVersionArrayComparison(ExtendedVersionArrayComparisonExpression expression)
    {
        // No convert step is passed, so the member goes to ExtendedVersion's op_Equality as
        // loaded.
        CompareArray(expression.Operand, expression.FilterComparisonOperator, expression.Values,
            () => CompareByOperators<ExtendedVersion>(ComparisonOperators.Equal));
        return true;
    }

    public bool ExtendedVersionComparison(ExtendedVersionComparisonExpression expression)
    {
        // The constant has no IL literal form, so it is embedded through the module.
        ValueComparison(expression.Operand,
            () => _module.LoadObject(_generator, expression.Value),
            () => CompareByOperators<ExtendedVersion>(expression.FilterComparisonOperator));
        return true;
    }

    public bool ExtendedVersionRange(ExtendedVersionRangeComparisonExpression expression)
    {
        ValueRange(expression.Operand, expression.FilterComparisonOperator, expression.Minimal, expression.Maximum,
            v => _module.LoadObject(_generator, v), CompareByOperators<ExtendedVersion>);
        return true;
    }

    /// <summary>
    /// Only top-level public instance members are scanned, readable properties first, then fields.
    /// Members whose type has no symbol are skipped silently; nested paths need
    /// GetSymbolsFromMapping.
    /// </summary>
    private static IEnumerable<Symbol> GetSymbolsByType(Type type)
    {
        var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead);
        foreach (var property in properties)
        {
            var symbol = GetSymbolByType(property.PropertyType, property.Name);
            if (symbol != null)
            {
                yield return symbol;
            }
        }

        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var field in fields)
        {
            var symbol = GetSymbolByType(field.FieldType, field.Name);
            if (symbol != null)
            {
                yield return symbol;
            }
        }
    }

    /// <summary>
    /// Returns null for unsupported types so each caller chooses whether to skip or throw.
    /// </summary>
    private static Symbol? GetSymbolByType(Type type, string name)
    {
        if (type.IsEnum)
        {
            var valueNames = Enum.GetValues(type);
            var valueMapping = new Dictionary<string, long>();
            // Each name maps to its numeric value as long, whatever the underlying type; a
            // byte-backed member with value 2 maps to 2L.
            foreach (object value in valueNames)
            {
                // Indexer assignment means repeated name texts overwrite rather than throw.
                valueMapping[value.ToString()!] = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            return new EnumSymbol(name, valueMapping);
        }

        if (!_typeToSymbol.TryGetValue(type, out var symbolCreator))
        {
            // Nullable<X> falls back to X's factory. A nullable enum isn't matched, because IsEnum
            // is false for Nullable<> and the enum itself isn't a table key.
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Nullable<>) ||
                !_typeToSymbol.TryGetValue(GetGenericArgument(type), out symbolCreator))
            {
                return null;
            }
        }

        return symbolCreator?.Invoke(name);
    }

    /// <summary>
    /// Returns the first type argument, e.g. int for Nullable&lt;int&gt;, and throws for types with
    /// none.
    /// </summary>
    private static Type GetGenericArgument(Type type)
    {
        var arguments = type.GetGenericArguments();
        if (arguments.Length == 0)
        {
            throw new InvalidOperationException("Type " + type.Name + " is not generic");
        }

        return arguments[0];
    }

    private static DateTime AdjustDateTime(DateTime dateTime, DateRangeTypes rangeType, int count)
    {
        // Weeks count as seven days each, and any range type not listed falls through to years.
        return rangeType switch
        {
            DateRangeTypes.Days => dateTime.AddDays(count),
            DateRangeTypes.Months => dateTime.AddMonths(count),
            DateRangeTypes.Weeks => dateTime.AddDays(count * 7),
            DateRangeTypes.Hours => dateTime.AddHours(count),
            _ => dateTime.AddYears(count)
        };
    }

    /// <summary>
    /// Emits code that leaves the member's value on the stack, starting from argument 0, and
    /// returns its type with any Nullable&lt;&gt; removed. Every reference-typed step, the last
    /// included, and every empty Nullable jumps to exitLabel with a constant already pushed: 1 when
    /// isNull is set, else 0. The caller must mark exitLabel right after its comparison so that
    /// constant becomes the result.
    /// </summary>
    private Type? GetPropertyBySymbol(string symbol, Label exitLabel, bool isNull)
    {
        _generator.Emit(OpCodes.Ldarg_0);
        if (_symbolConverter?.TryGetValue(symbol, out var alias) != true)
        {
            alias = symbol;
        }

        var names = alias!.Split('.');
        var type = typeof(T);
        for (var i = 0; i < names.Length; i++)
        {
            var name = names[i];
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                _generator.Emit(OpCodes.Callvirt, property.GetGetMethod() ?? 
                                throw new InvalidOperationException($"Unreadable property {name} of type {type}"));
                type = property.PropertyType;
            }
            else
            {
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    _generator.Emit(OpCodes.Ldfld, field);
                    type = field.FieldType;
                }
                else
                {
                    var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) ??
                                 throw new InvalidOperationException($"Unrecorganized method {name} of type {type}");
                    _generator.Emit(OpCodes.Callvirt, method);
                    type = method.ReturnType;
                }
            }

            // Unwrapping here lets a Nullable member continue the path or be compared as its
            // underlying type.
            type = CheckNullable(type, exitLabel, isNull)!;

            // Reference types are checked for null; an intermediate value type is stored in a local
            // so that its address can be used for the next member access.
            if (!type.IsValueType)
            {
                CheckNullInstance(exitLabel, isNull);
            }
            else if (i < names.Length - 1)
            {
                var property1 = _generator.DeclareLocal(type);
                _generator.Emit(OpCodes.Stloc_S, property1);
                _generator.Emit(OpCodes.Ldloca_S, property1);
            }
        }

        return type;
    }

    private void BooleanNot()
    {
        // ceq against 0 maps 0 to 1 and any other value to 0, inverting a boolean result.
        _generator.Emit(OpCodes.Ldc_I4_0);
        _generator.Emit(OpCodes.Ceq);
    }

    private void CompareNumbers(ComparisonOperators filterComparisonOperator)
    {
        // Expects the member then the constant on the stack, so GreaterThan means member >
        // constant. The inclusive forms are negations: GreaterThanOrEqual is !(a < b) and
        // LessThanOrEqual is !(a > b). Example: 5 >= 5 gives clt 0, flipped to 1.
        switch (filterComparisonOperator)
        {
            case ComparisonOperators.Equal:
                _generator.Emit(OpCodes.Ceq);
                break;
            case ComparisonOperators.NotEqual:
                _generator.Emit(OpCodes.Ceq);
                BooleanNot();
                break;
            case ComparisonOperators.GreaterThan:
                _generator.Emit(OpCodes.Cgt);
                break;
            case ComparisonOperators.LessThan:
                _generator.Emit(OpCodes.Clt);
                break;
            case ComparisonOperators.GreaterThanOrEqual:
                _generator.Emit(OpCodes.Clt);
                BooleanNot();
                break;
            case ComparisonOperators.LessThanOrEqual:
                _generator.Emit(OpCodes.Cgt);
                BooleanNot();
                break;
            default:
                throw new NotSupportedException(
                    $"Operator {filterComparisonOperator} not supported for number comparison");
        }
    }

    /// <summary>
    /// Resolves the type's public static operator method by its op_ name; operators outside these
    /// six, or with no such method, throw at generation time.
    /// </summary>
    private void CompareByOperators<TValue>(ComparisonOperators filterComparisonOperator)
    {
        MethodInfo? method = null;
        switch (filterComparisonOperator)
        {
            case ComparisonOperators.Equal:
                method = typeof(TValue).GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static);
                break;
            case ComparisonOperators.NotEqual:
                method = typeof(TValue).GetMethod("op_Inequality", BindingFlags.Public | BindingFlags.Static);
                break;
            case ComparisonOperators.GreaterThan:
                method = typeof(TValue).GetMethod("op_GreaterThan", BindingFlags.Public | BindingFlags.Static);
                break;
            case ComparisonOperators.LessThan:
                method = typeof(TValue).GetMethod("op_LessThan", BindingFlags.Public | BindingFlags.Static);
                break;
            case ComparisonOperators.GreaterThanOrEqual:
                method = typeof(TValue).GetMethod("op_GreaterThanOrEqual", BindingFlags.Public | BindingFlags.Static);
                break;
            case ComparisonOperators.LessThanOrEqual:
                method = typeof(TValue).GetMethod("op_LessThanOrEqual", BindingFlags.Public | BindingFlags.Static);
                break;
        }

        _generator.Emit(OpCodes.Call,
            method ??
            throw new NotSupportedException(
                $"Operator {filterComparisonOperator} not supported for type {typeof(TValue).Name}"));
    }

    /// <summary>
    /// Pushes a constant with the IL load opcode for TValue's stack type; byte and short share the
    /// int32 form.
    /// </summary>
    private void LoadNumber<TValue>(TValue value)
    {
        if (typeof(TValue) == typeof(int) || typeof(TValue) == typeof(short) || typeof(TValue) == typeof(byte))
        {
            _generator.Emit(OpCodes.Ldc_I4, Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }
        else if (typeof(TValue) == typeof(long))
        {
            _generator.Emit(OpCodes.Ldc_I8, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
        else if (typeof(TValue) == typeof(float))
        {
            _generator.Emit(OpCodes.Ldc_R4, Convert.ToSingle(value, CultureInfo.InvariantCulture));
        }
        else if (typeof(TValue) == typeof(double))
        {
            _generator.Emit(OpCodes.Ldc_R8, Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
        else
        {
            throw new NotSupportedException("Type " + typeof(TValue).Name + " can't be loaded");
        }
    }

    /// <summary>
    /// Converts the member already on the stack to TValue's stack type when its CLR type differs
    /// from the constant's, e.g. a byte member compared with an int constant gets conv.i4.
    /// </summary>
    private void ConvertNumber<TValue>()
    {
        if (typeof(TValue) == typeof(int) || typeof(TValue) == typeof(short) || typeof(TValue) == typeof(byte))
        {
            _generator.Emit(OpCodes.Conv_I4);
        }
        else if (typeof(TValue) == typeof(long))
        {
            _generator.Emit(OpCodes.Conv_I8);
        }
        else if (typeof(TValue) == typeof(float))
        {
            _generator.Emit(OpCodes.Conv_R4);
        }
        else if (typeof(TValue) == typeof(double))
        {
            _generator.Emit(OpCodes.Conv_R8);
        }
        else
        {
            throw new NotSupportedException("Type " + typeof(TValue).Name + " can't be converted");
        }
    }

    private void NumberComparison<TValue>(string operand, ComparisonOperators filterComparisonOperator, TValue value)
        where TValue : struct
    {
        // The member is converted only when its type differs from TValue, so both operands match
        // for the IL compare.
        ValueComparison(operand, () => LoadNumber(value), () => { CompareNumbers(filterComparisonOperator); },
            t =>
            {
                if (t != typeof(TValue))
                    ConvertNumber<TValue>();
            });
    }

    /// <summary>
    /// Order is fixed: member, optional convert, constant, compare; putting the member first is
    /// what gives each operator its direction. A null or empty member short-circuits to exitLabel
    /// with 0, so every operator, NotEqual included, is false for a missing value.
    /// </summary>
    private void ValueComparison(string operand, Action load, Action compare, Action<Type?>? convert = null)
    {
        var exitLabel = _generator.DefineLabel();
        var type = GetPropertyBySymbol(operand, exitLabel, false);
        convert?.Invoke(type);
        load.Invoke();
        compare.Invoke();
        _generator.MarkLabel(exitLabel);
    }

    private void NumberRange<TValue>(string operand, ComparisonOperators filterComparisonOperator, TValue minimal,
        TValue maximum) where TValue : struct
    {
        ValueRange(operand, filterComparisonOperator, minimal, maximum, LoadNumber, CompareNumbers, t =>
        {
            if (t != typeof(TValue))
                ConvertNumber<TValue>();
        });
    }

    /// <summary>
    /// Tests minimal &lt;= member &lt;= maximum inclusively, using only the LessThan and
    /// GreaterThan forms of compare. The member is stored once in a local so its path is walked a
    /// single time. Example: range 1..5 and member 5 gives !(5 &lt; 1) = 1, then !(5 &gt; 5) = 1,
    /// so true.
    /// </summary>
    private void ValueRange<TValue>(string operand, ComparisonOperators filterComparisonOperator, TValue minimal,
        TValue maximum, Action<TValue> load, Action<ComparisonOperators> compare, Action<Type?>? convert = null)
    {
        // Typed as TValue, so the convert step must leave a value of that type for the store to
        // match.
        var value = _generator.DeclareLocal(typeof(TValue));
        var result = _generator.DeclareLocal(typeof(bool));
        var resultLabel = _generator.DefineLabel();
        var exitLabel = _generator.DefineLabel();
        var type = GetPropertyBySymbol(operand, exitLabel, false);
        convert?.Invoke(type);
        _generator.Emit(OpCodes.Stloc_S, value);
        _generator.Emit(OpCodes.Ldloc_S, value);
        load(minimal);
        compare(ComparisonOperators.LessThan);
        BooleanNot();
        _generator.Emit(OpCodes.Stloc_S, result);
        _generator.Emit(OpCodes.Ldloc_S, result);
        // Below the minimum, the second test is skipped and the result stays 0.
        _generator.Emit(OpCodes.Brfalse_S, resultLabel);
        _generator.Emit(OpCodes.Ldloc_S, value);
        load(maximum);
        compare(ComparisonOperators.GreaterThan);
        BooleanNot();
        _generator.Emit(OpCodes.Stloc_S, result);
        _generator.MarkLabel(resultLabel);
        _generator.Emit(OpCodes.Ldloc_S, result);
        // Any operator other than NotBetween keeps the inclusive test. The inversion happens
        // before exitLabel, so a null member gives 0 for both Between and NotBetween.
        if (filterComparisonOperator == ComparisonOperators.NotBetween)
        {
            BooleanNot();
        }

        _generator.MarkLabel(exitLabel);
    }

    private void CompareArray<TValue>(string operand, ComparisonOperators filterComparisonOperator,
        IEnumerable<TValue> values)
    {
        // Element equality is ceq for primitive element types and op_Equality otherwise; no
        // convert step is passed, so the member is stored as loaded.
        CompareArray(operand, filterComparisonOperator, values, () =>
        {
            if (typeof(TValue).IsPrimitive)
            {
                CompareNumbers(ComparisonOperators.Equal);
            }
            else
            {
                CompareByOperators<TValue>(ComparisonOperators.Equal);
            }
        });
    }

    private void CompareArray<TValue>(string operand, ComparisonOperators filterComparisonOperator,
        IEnumerable<TValue> values, Action equals, Action<Type?>? convert = null)
    {
        // Only In and NotIn are accepted. The member is stored in a local, then membership leaves
        // 1 or 0 on the stack; NotIn flips it before exitLabel, so a null member yields 0 for
        // both.
        if (filterComparisonOperator != ComparisonOperators.In &&
            filterComparisonOperator != ComparisonOperators.NotIn)
        {
            throw new NotSupportedException(
                $"Operator {filterComparisonOperator} not supported for {nameof(IEnumerable)}");
        }

        var exitLabel = _generator.DefineLabel();
        var type = GetPropertyBySymbol(operand, exitLabel, false);
        convert?.Invoke(type);

        var property = _generator.DeclareLocal(typeof(TValue));
        _generator.Emit(OpCodes.Stloc_S, property);

        switch (values)
        {
            // use ICollection<TValue>.Contains to optimize performance if values is an ICollection<TValue>.
            case ICollection<TValue> collection:
            {
                // On this path membership uses the collection's own Contains and its equality, so
                // the equals action is not used.
                var containsMethod = typeof(ICollection<TValue>).GetMethod("Contains", BindingFlags.Instance | BindingFlags.Public, null, new Type[]{ typeof(TValue) }, null) ??
                    throw new MissingMethodException($"Failed to get ICollection<>.Contains()");

                _module.LoadObject(_generator, collection);
                _generator.Emit(OpCodes.Ldloc_S, property);
                _generator.Emit(OpCodes.Callvirt, containsMethod);
                break;
            }
            // If values is not a ICollection<>, execute values.GetEnumerator() to get enmurator then compare.
            default:
            {
                // Loops over the embedded sequence in IL: each element is pushed after the member
                // value and tested with equals, the first match pushes 1, and exhausting the
                // sequence pushes 0. An empty sequence therefore gives 0 for In and 1 for NotIn.
                _module.LoadObject(_generator, values);

                var interfaceType = typeof(IEnumerable<TValue>).GetMethod("GetEnumerator") ??
                                    throw new MissingMethodException($"Failed to get IEnumerable<>.GetEnumerator()");

                var getCurrentMethod = interfaceType.ReturnType.GetProperty("Current")?.GetGetMethod() ??
                                       throw new MissingMemberException($"Failed to get IEnumerator<>.Current");
                // IEnumerator<T> inherits MoveNext from the non-generic IEnumerator, and
                // reflection on an interface type doesn't search inherited interfaces, hence the
                // fallback.
                var moveNextMethod = interfaceType.ReturnType.GetMethod("MoveNext") ??
                                     typeof(IEnumerator).GetMethod("MoveNext") ??
                                     throw new MissingMethodException($"Failed to get IEnumerator.MoveNext()");

                var enumerator = _generator.DeclareLocal(interfaceType.ReturnType);
                var isStruct = interfaceType.ReturnType.IsValueType;

                _generator.Emit(OpCodes.Callvirt, interfaceType);
                _generator.Emit(OpCodes.Stloc_S, enumerator);

                var startLabel = _generator.DefineLabel();
                var falseLabel = _generator.DefineLabel();
                var exitMethodLabel = _generator.DefineLabel();

                _generator.MarkLabel(startLabel);
                _generator.Emit(isStruct ? OpCodes.Ldloca_S : OpCodes.Ldloc_S, enumerator);
                _generator.Emit(OpCodes.Callvirt, moveNextMethod);
                _generator.Emit(OpCodes.Brfalse, falseLabel);

                _generator.Emit(OpCodes.Ldloc_S, property);
                _generator.Emit(isStruct ? OpCodes.Ldloca_S : OpCodes.Ldloc_S, enumerator);
                _generator.Emit(OpCodes.Callvirt, getCurrentMethod);

                equals.Invoke();

                // equals leaves 0 or 1; a 0 continues with the next element.
                _generator.Emit(OpCodes.Brfalse, startLabel);
                _generator.Emit(OpCodes.Ldc_I4_1);
                _generator.Emit(OpCodes.Br_S, exitMethodLabel);

                _generator.MarkLabel(falseLabel);
                _generator.Emit(OpCodes.Ldc_I4_0);

                _generator.MarkLabel(exitMethodLabel);
                break;
            }
        }

        if (filterComparisonOperator == ComparisonOperators.NotIn)
        {
            BooleanNot();
        }

        _generator.MarkLabel(exitLabel);
    }

    /// <summary>
    /// Requires an exact time. The constant is emitted as UTC file time in one Ldc_I8 and rebuilt
    /// into a Timestamp at run time, since neither type has an IL literal form.
    /// </summary>
    private void LoadTimestamp(Timestamp? value)
    {
        if (value == null || value.Exact == null)
        {
            throw new NotSupportedException("Timestamp.Exact must not be null");
        }

        _generator.Emit(OpCodes.Ldc_I8, value.Exact.Value.ToFileTimeUtc());
        _generator.Emit(OpCodes.Call, typeof(DateTime).GetMethod("FromFileTimeUtc", BindingFlags.Static | BindingFlags.Public, null, new Type[]{ typeof(long) }, null)!);
        var constructor = typeof(Timestamp).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, new Type[]{ typeof(DateTime) }, null) ??
            throw new MissingMethodException($"Timestamp doesn't have the expected constructor");
        _generator.Emit(OpCodes.Newobj, constructor);
    }

    /// <summary>
    /// A Version has no IL constant form, so the parsed instance is embedded through the module,
    /// as binary blobs are.
    /// </summary>
    private void LoadVersion(Version value)
    {
        _module.LoadObject(_generator, value);
    }

    private void CompareTimestamp(ComparisonOperators filterComparisonOperator)
    {
        // The helper's result is compared with 0 using the requested operator, so GreaterThan
        // holds when the helper returns a positive value. Example: a result of -1 with LessThan
        // gives -1 < 0 = 1.
        var method = typeof(FilterHelper).GetMethod(nameof(FilterHelper.CompareTimestamp), BindingFlags.Static | BindingFlags.Public);
        _generator.Emit(OpCodes.Call, method!);
        _generator.Emit(OpCodes.Ldc_I4_0);
        CompareNumbers(filterComparisonOperator);
    }

    private void ConvertToTimestamp(Type? type)
    {
        // Only DateTime members are wrapped; Timestamp members pass through as loaded.
        if (type != typeof(DateTime))
        {
            return;
        }

        var constructor = typeof(Timestamp).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, [typeof(DateTime)], null) ??
            throw new MissingMethodException($"Timestamp doesn't have the expected constructor");
        _generator.Emit(OpCodes.Newobj, constructor!);
    }

    private void ConvertToVersion(Type? type)
    {
        // Wraps a System.Version member into the imported Version type so that type's operators
        // apply; other types pass through.
        if (type != typeof(System.Version))
        {
            return;
        }

        var constructor = typeof(Version).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, [typeof(System.Version)], null) ??
            throw new MissingMethodException($"Version doesn't have the expected constructor");
        _generator.Emit(OpCodes.Newobj, constructor);
    }

    private void ConvertToBinaryBlob(Type? type)
    {
        // Wraps a byte[] member as new BinaryBlob(bytes, 0), pushing the byte argument as zero;
        // other types pass through.
        if (type == typeof(byte[]))
        {
            _generator.Emit(OpCodes.Ldc_I4_0);
            var constructor = typeof(BinaryBlob).GetConstructor(BindingFlags.Instance | BindingFlags.Public,
                    null, [typeof(byte[]), typeof(byte)], null) ??
                throw new MissingMethodException($"BinaryBlob doesn't have the expected constructor");
            _generator.Emit(OpCodes.Newobj, constructor);
        }
    }

    private Type? CheckNullable(Type? type, Label exitLabel, bool isNull)
    {
        // For Nullable<X>, the value is stored in a local so HasValue can be called on its
        // address. An empty value pushes 1 for isNull (else 0) and jumps to exitLabel; otherwise
        // Value is loaded and X is returned. Example: IsNull on an empty int? yields 1.
        if (type?.IsGenericType == true && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            var nullable = _generator.DeclareLocal(type);
            var exitMethodLabel = _generator.DefineLabel();
            _generator.Emit(OpCodes.Stloc_S, nullable);
            _generator.Emit(OpCodes.Ldloca_S, nullable);
            var getter = type.GetProperty("HasValue", BindingFlags.Public | BindingFlags.Instance)?.GetMethod ??
                         throw new MissingMemberException($"Failed to get Nullable<>.HasValue");
            _generator.Emit(OpCodes.Call, getter);
            _generator.Emit(OpCodes.Brtrue_S, exitMethodLabel);
            _generator.Emit(isNull ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
            _generator.Emit(OpCodes.Br, exitLabel);
            _generator.MarkLabel(exitMethodLabel);
            _generator.Emit(OpCodes.Ldloca_S, nullable);
            var getValue = type.GetProperty("Value", BindingFlags.Public | BindingFlags.Instance)?.GetMethod ??
                           throw new MissingMemberException($"Failed to get Nullable<>.Value");
            _generator.Emit(OpCodes.Call, getValue);
            return GetGenericArgument(type);
        }

        return type;
    }

    private void CheckNullInstance(Label exitLabel, bool isNull)
    {
        // cgt.un of a reference against null is 1 for any non-null reference. A non-null instance
        // is reloaded from the object-typed local and execution continues; a null one pushes the
        // isNull constant and branches to exitLabel.
        var exitMethodLabel = _generator.DefineLabel();
        var instance = _generator.DeclareLocal(typeof(object));
        _generator.Emit(OpCodes.Stloc_S, instance);
        _generator.Emit(OpCodes.Ldloc_S, instance);
        _generator.Emit(OpCodes.Ldnull);
        _generator.Emit(OpCodes.Cgt_Un);
        _generator.Emit(OpCodes.Brtrue_S, exitMethodLabel);
        _generator.Emit(isNull ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
        _generator.Emit(OpCodes.Br, exitLabel);
        _generator.MarkLabel(exitMethodLabel);
        _generator.Emit(OpCodes.Ldloc_S, instance);
    }
}
