/*
 * Holds one typed command parameter: its direction, name, allowed SqlDbType list and size, with
 * its value kept in a Ref<T>. Command reads Value for Input and InputOutput parameters before
 * execution. Afterward it writes converted results back through Value for Output and InputOutput
 * parameters. The getter and setter each accept only the directions on their side of that flow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dratavo.Data.SqlClient
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class Parameter<T> : IParameter
    {
        /// <summary>
        /// The allowed types are copied into an array so later changes to the caller's sequence do
        /// not affect the parameter, and the list must not be empty.
        /// </summary>
        public Parameter(ParameterDirection direction, string parameterName, Ref<T> valueRef,
            IEnumerable<SqlDbType> validSqlDbTypes, int size)
        {
            Direction = direction switch
            {
                ParameterDirection.Input => direction,
                ParameterDirection.InputOutput => direction,
                ParameterDirection.Output => direction,
                ParameterDirection.ReturnValue => throw new ArgumentException(
                    $"Unsupported parameter direction value: {direction}. Use {nameof(ICommand)}.{nameof(ICommand.ExecuteScalar)}<{typeof(T).FullName}> instead",
                    nameof(direction)),
                _ => throw new ArgumentException($"Unknown parameter direction value: {direction}", nameof(direction)),
            };

            if (validSqlDbTypes == null) 
                throw new ArgumentNullException(nameof(validSqlDbTypes));

            var validSqlDbTypesArray = validSqlDbTypes.ToArray();
            if (!validSqlDbTypesArray.Any()) 
                throw new ArgumentException("At least one SqlDbType has to be provided", nameof(validSqlDbTypes));

            ParameterName = parameterName;
            _valueRef = valueRef ?? throw new ArgumentNullException(nameof(valueRef));
            ValidSqlDbTypes = validSqlDbTypesArray;
            Size = size;
        }

        public ParameterDirection Direction { get; }

        public string ParameterName { get; }

        /// <summary>
        /// The getter serves only Input and InputOutput, which are the only directions Command
        /// reads before execution; reading an Output parameter throws.
        /// </summary>
        public object Value
        {
            get => Direction switch
            {
                ParameterDirection.Input => _valueRef.Value,
                ParameterDirection.InputOutput => _valueRef.Value,
                _ => throw new InvalidOperationException(
                    $"{nameof(Value)} can not be get when parameter direction is equal to {Direction}"),
            };
            set
            {
                switch (Direction)
                {
                    case ParameterDirection.Output:
                    case ParameterDirection.InputOutput:
                    case ParameterDirection.ReturnValue:
                        try
                        {
                            // This unboxing cast needs the exact type: a boxed long assigned to a
                            // Parameter<int> throws InvalidCastException, and null for a
                            // value-type T throws NullReferenceException.
                            _valueRef.Value = (T) value;
                        }
                        catch (InvalidCastException e)
                        {
                            // The exception is rethrown with the source type, target type and
                            // parameter name added, and the original kept as the inner exception.
                            throw new InvalidCastException($"Unable to cast object of type '{value.GetType().FullName}' to type '{typeof(T).FullName}' while assigning value of '{ParameterName}' parameter.", e);
                        }
                        catch (NullReferenceException e)
                        {
                            throw new NullReferenceException($"Unable to assign 'null' to the value of '{ParameterName}' parameter of type '{typeof(T).FullName}'.", e);
                        }

                        break;
                    default:
                        throw new InvalidOperationException(
                            $"{nameof(Value)} can not be set when parameter direction is equal to {Direction}");
                }
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public IEnumerable<SqlDbType> ValidSqlDbTypes { get; }
        /// <summary>
        /// Value reads and writes go through this reference rather than a field holding the value
        /// itself.
        /// </summary>
        private readonly Ref<T> _valueRef;

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        // ReSharper disable once MemberCanBePrivate.Global
        public int Size
        {
            // Command copies this to SqlParameter.Size unchanged.
            get;
        }
    }
}
