/*
 * Runs one SQL text or stored procedure per call against a new SqlConnection built from the shared
 * Options, and returns the result in several shapes. Every public execute method funnels into
 * Execute or ExecuteAsync. These set the timeout and parameters, open the connection and pass the
 * SqlCommand to a lambda. After closing the connection they copy output parameter values back into
 * Parameters. Reader-based variants wrap the raw reader in TransformingDataReader with the
 * options' type guards, while the NonTransform variants hand the raw reader over unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Data.SqlClient
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class Command : ICommand
    {
        private readonly string _commandText;
        private readonly CommandType _commandType;
        private readonly Options _options;

        internal Command(CommandType commandType, string commandText, Options options)
        {
            // Only Text and StoredProcedure are accepted; any other CommandType, such as
            // TableDirect, fails here rather than at execution.
            _commandType = commandType switch
            {
                CommandType.Text => commandType,
                CommandType.StoredProcedure => commandType,
                _ => throw new ArgumentOutOfRangeException(
                    paramName: nameof(commandType),
                    actualValue: commandType,
                    message: $"Only {nameof(CommandType.Text)} and {nameof(CommandType.StoredProcedure)} values are supported.")
            };

            _commandText = commandText ?? throw new ArgumentNullException(nameof(commandText));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            // The collection gets the same Options, so parameters added to it share the command's
            // configuration.
            Parameters = new ParameterCollection(options);
        }

        public ParameterCollection Parameters { get; }

        /// <summary>
        /// Null means fall back to Options.DefaultCommandTimeout at execution; when both are null
        /// the SqlCommand keeps its own default.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        IParameterCollection ICommand.Parameters => Parameters;

        public int ExecuteNonQuery() => Execute(sqlCommand => sqlCommand.ExecuteNonQuery());

        public Task<int> ExecuteNonQueryAsync() => ExecuteNonQueryAsync(default);

        public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
            => ExecuteAsync(async sqlCommand => await sqlCommand.ExecuteNonQueryAsync(cancellationToken));

        /// <summary>
        /// The scalar passes through TransformOutput before the cast to T, so a registered type
        /// guard can convert the raw database value first.
        /// </summary>
        public T ExecuteScalar<T>() => Execute(sqlCommand => (T) TransformOutput(sqlCommand.ExecuteScalar()));

        public Task<T> ExecuteScalarAsync<T>() => ExecuteScalarAsync<T>(default);

        public Task<T> ExecuteScalarAsync<T>(CancellationToken cancellationToken)
            => ExecuteAsync(
                async sqlCommand => (T) TransformOutput(await sqlCommand.ExecuteScalarAsync(cancellationToken)));

        public T ExecuteRecord<T>(Func<IDataRecord, T> handler)
            => ExecuteReader(
                reader =>
                {
                    // Only the first row is handed to the handler; with no rows the handler is
                    // never called and default(T) is returned.
                    if (!reader.Read())
                        return default;

                    return handler(reader);
                });

        public Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler)
            => ExecuteRecordAsync(handler, default);

        public Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken)
            => ExecuteReaderAsync(
                reader =>
                {
                    if (!reader.Read())
                        return default;

                    return handler(reader);
                },
                cancellationToken);

        public IReadOnlyCollection<T> ExecuteCollection<T>(Func<IDataRecord, T> handler)
            => ExecuteReader(reader => ReadCollection(reader, handler));

        public Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler)
            => ExecuteCollectionAsync(handler, default);

        public Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler,
            CancellationToken cancellationToken)
            => ExecuteReaderAsync(reader => ReadCollection(reader, handler), cancellationToken);

        /// <summary>
        /// The action is adapted to a Func returning null so it can reuse the generic reader path.
        /// </summary>
        public void ExecuteReader(Action<IDataReader> handler) => ExecuteReader(ActionToFunc(handler));

        public T ExecuteReader<T>(Func<IDataReader, T> handler)
            => Execute(
                sqlCommand =>
                {
                    // The reader is disposed by this using before Execute returns, so the handler
                    // must finish reading inside the callback.
                    using var spReader = new TransformingDataReader(sqlCommand.ExecuteReader(),
                        _options.TypeGuardContainer);
                    return handler(spReader);
                });

        /// <summary>
        /// The raw SqlDataReader is passed without type guard transformation; the handler has to
        /// consume it before Execute disposes the connection.
        /// </summary>
        public T ExecuteReaderNonTransform<T>(Func<IDataReader, T> handler)
            => Execute(sqlCommand => handler(sqlCommand.ExecuteReader()));

        // ReSharper disable once IdentifierTypo
        public Task ExecuteReaderAsync(Action<IDataReader> handler)
            => ExecuteReaderAsync(handler, default(CancellationToken));

        public Task ExecuteReaderAsync(Action<IDataReader> handler, CancellationToken cancellationToken)
            => ExecuteAsync(
                async sqlCommand =>
                {
                    using var spReader = new TransformingDataReader(await sqlCommand.ExecuteReaderAsync(cancellationToken),
                        _options.TypeGuardContainer);
                    handler(spReader);
                    // ExecuteAsync needs a result type, so a null object stands in for the missing
                    // return value.
                    return (object) null;
                });

        public Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler)
            => ExecuteReaderAsync(handler, default);

        public Task<T> ExecuteReaderNonTransformAsync<T>(Func<IDataReader, T> handler)
            => ExecuteAsync(async sqlCommand => handler(await sqlCommand.ExecuteReaderAsync()));

        public Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler, CancellationToken cancellationToken)
            => ExecuteAsync(async sqlCommand =>
                {
                    using var spReader = new TransformingDataReader(await sqlCommand.ExecuteReaderAsync(cancellationToken),
                        _options.TypeGuardContainer);
                    return handler(spReader);
                });

        private static Func<T, object> ActionToFunc<T>(Action<T> action) => parameter =>
        {
            action(parameter);
            return null;
        };

        /// <summary>
        /// Reads every remaining row in order and calls the handler once per row; an empty result
        /// gives an empty list, not null.
        /// </summary>
        private IReadOnlyCollection<T> ReadCollection<T>(IDataReader reader, Func<IDataRecord, T> handler)
        {
            var results = new List<T>();
            while (reader.Read())
                results.Add(handler(reader));

            return results;
        }

        /// <summary>
        /// Builds, runs and tears down one connection per call; the handler receives a fully
        /// parameterised SqlCommand on an open connection.
        /// </summary>
        private T Execute<T>(Func<SqlCommand, T> handler)
        {
            using (var connection = new SqlConnection(_options.ConnectionString))
            using (var sqlCommand = connection.CreateCommand())
            {
                sqlCommand.CommandType = _commandType;
                sqlCommand.CommandText = _commandText;

                // The per-command Timeout wins over the options default; the cast truncates
                // fractional seconds, so 1.9 s becomes 1 and 0.5 s becomes 0.
                var timeout = Timeout ?? _options.DefaultCommandTimeout;
                if (timeout != null)
                    sqlCommand.CommandTimeout = (int) timeout.Value.TotalSeconds;

                // NOTE materialize parameters
                var parameters = Parameters.Select(parameter =>
                    {
                        var sqlParameter = sqlCommand.CreateParameter();

                        // Names are stored without the prefix and the '@' is added below, so "Id"
                        // becomes "@Id"; a name already starting with '@' is rejected.
                        if (parameter.ParameterName.StartsWith("@"))
                            throw new ArgumentException($"Parameter name ({parameter.ParameterName}) must not start with '@'.");

                        sqlParameter.Direction = parameter.Direction;
                        sqlParameter.ParameterName = "@" + parameter.ParameterName;
                        // Only the first allowed SqlDbType is used, so the order of
                        // ValidSqlDbTypes decides the database type sent.
                        sqlParameter.SqlDbType = parameter.ValidSqlDbTypes.First();
                        sqlParameter.Size = parameter.Size;

                        if (parameter.Direction == ParameterDirection.Input ||
                            parameter.Direction == ParameterDirection.InputOutput)
                        {
                            // A type guard found for the value can veto it by returning an
                            // exception; with no guard registered the value goes through
                            // unchecked.
                            var exception = _options.TypeGuardContainer.GetTypeGuard(parameter.Value)
                                ?.ValidateInput(parameter.Value);
                            if (exception != null)
                                throw exception;

                            // A null input is sent as DBNull.Value so the database receives SQL
                            // NULL.
                            sqlParameter.SqlValue = parameter.Value ?? DBNull.Value;
                        }

                        return (parameter, sqlParameter);
                    })
                    .ToArray();

                // ToArray above ran every Select step, so validation errors surface before the
                // connection opens, and the output pass below reuses these same SqlParameter
                // instances instead of re-running the lazy Select.
                foreach (var (_, sqlParameter) in parameters)
                    sqlCommand.Parameters.Add(sqlParameter);

                connection.Open();
                T result = handler(sqlCommand);
                connection.Close();

                // Output values are copied only after the handler has returned and any reader it
                // used is disposed; if the handler throws, this step is skipped and the parameters
                // keep their old values.
                foreach (var (dbParameter, sqlParameter) in parameters
                    .Where(x => x.parameter.Direction == ParameterDirection.Output ||
                                x.parameter.Direction == ParameterDirection.InputOutput))
                    dbParameter.Value = TransformOutput(sqlParameter.Value);

                return result;
            }
        }

        /// <summary>
        /// Looks up a type guard by the runtime value; with none registered the value is returned
        /// unchanged.
        /// </summary>
        private object TransformOutput(object value)
        {
            var typeConvertor = _options.TypeGuardContainer.GetTypeGuard(value);
            return typeConvertor != null 
                ? typeConvertor.TransformOutput(value) 
                : value;
        }

        /// <summary>
        /// Asynchronous twin of Execute with the same parameter, timeout and output handling; only
        /// the handler call is awaited.
        /// </summary>
        private async Task<T> ExecuteAsync<T>(Func<SqlCommand, Task<T>> handler)
        {
            using var connection = new SqlConnection(_options.ConnectionString);
            using var sqlCommand = connection.CreateCommand();

            sqlCommand.CommandType = _commandType;
            sqlCommand.CommandText = _commandText;

            var timeout = Timeout ?? _options.DefaultCommandTimeout;
            if (timeout != null)
                sqlCommand.CommandTimeout = (int) timeout.Value.TotalSeconds;

            // NOTE materialize parameters
            var parameters = Parameters.Select(parameter =>
                {
                    var sqlParameter = sqlCommand.CreateParameter();

                    if (parameter.ParameterName.StartsWith("@"))
                        throw new ArgumentException($"Parameter name ({parameter.ParameterName}) must not start with '@'.");

                    sqlParameter.Direction = parameter.Direction;
                    sqlParameter.ParameterName = "@" + parameter.ParameterName;
                    sqlParameter.SqlDbType = parameter.ValidSqlDbTypes.First();
                    sqlParameter.Size = parameter.Size;

                    if (parameter.Direction == ParameterDirection.Input ||
                        parameter.Direction == ParameterDirection.InputOutput)
                    {
                        var exception = _options.TypeGuardContainer.GetTypeGuard(parameter.Value)
                            ?.ValidateInput(parameter.Value);
                        if (exception != null)
                            throw exception;

                        sqlParameter.SqlValue = parameter.Value ?? DBNull.Value;
                    }

                    return (parameter, sqlParameter);
                })
                .ToArray();

            foreach (var (_, sqlParameter) in parameters)
                sqlCommand.Parameters.Add(sqlParameter);

            connection.Open();
            T result = await handler(sqlCommand);
            connection.Close();

            foreach (var (dbParameter, sqlParameter) in parameters
                .Where(x => x.parameter.Direction == ParameterDirection.Output ||
                            x.parameter.Direction == ParameterDirection.InputOutput))
                dbParameter.Value = TransformOutput(sqlParameter.Value);

            return result;
        }
    }
}
