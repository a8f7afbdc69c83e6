// Stands in for SqExpress (not served): ISqDatabase / SqDatabase running the exported T-SQL over an
// ADO.NET connection (queries, statements, transactions, table metadata), and its extension methods.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SqExpress.DbMetadata;
using SqExpress.QueryBuilders.Select;
using SqExpress.SqlExport;
using SqExpress.StatementSyntax;
using SqExpress.Syntax;

namespace SqExpress
{
    /// <summary>A statement that returns rows (SELECT).</summary>
    public interface IExprQuery
    {
    }

    /// <summary>A statement that returns no rows (INSERT, UPDATE, MERGE).</summary>
    public interface IExprExec
    {
    }

    /// <summary>A transaction of an ISqDatabase; disposing it without Commit rolls it back.</summary>
    public interface ISqTransaction : IDisposable
    {
        void Commit();

        void Rollback();
    }

    /// <summary>Runs statements on one database connection.</summary>
    public interface ISqDatabase : IDisposable, IAsyncDisposable
    {
        ISqTransaction BeginTransaction();

        ISqTransaction BeginTransaction(IsolationLevel isolationLevel);

        ISqTransaction BeginTransactionOrUseExisting(out bool isNewTransaction);

        ISqTransaction BeginTransactionOrUseExisting(IsolationLevel isolationLevel, out bool isNewTransaction);

        ValueTask<ISqTransaction> BeginTransactionAsync();

        ValueTask<ISqTransaction> BeginTransactionAsync(IsolationLevel isolationLevel);

        ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync();

        ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync(IsolationLevel isolationLevel);

        /// <summary>Runs a query and folds its rows into seed with the aggregator.</summary>
        Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, TAgg> aggregator, CancellationToken cancellationToken = default);

        Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, Task<TAgg>> aggregator, CancellationToken cancellationToken = default);

        /// <summary>The first column of the first row, or null when there is none.</summary>
        Task<object> QueryScalar(IExprQuery query, CancellationToken cancellationToken = default);

        /// <summary>Streams the rows of a query; the reader is valid until the next row.</summary>
        IAsyncEnumerable<ISqDataRecordReader> Query(IExprQuery query, CancellationToken cancellationToken = default);

        /// <summary>Runs a statement that returns no rows.</summary>
        Task Exec(IExprExec statement, CancellationToken cancellationToken = default);

        Task Statement(IStatement statement, CancellationToken cancellationToken = default);

        /// <summary>The user tables of the database with their columns.</summary>
        Task<IReadOnlyList<SqTable>> GetTables(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// An ISqDatabase over an ADO.NET connection: the connection is opened on first use, the command
    /// comes from the factory (and joins the transaction begun here, if any), and the connection is
    /// disposed with it when asked to.
    /// </summary>
    public sealed class SqDatabase<TConnection> : ISqDatabase where TConnection : DbConnection
    {
        private readonly TConnection connection;
        private readonly Func<TConnection, string, DbCommand> commandFactory;
        private readonly TSqlExporter exporter;
        private readonly bool disposeConnection;
        private SqTransaction current;

        public SqDatabase(TConnection connection, Func<TConnection, string, DbCommand> commandFactory, TSqlExporter exporter, bool disposeConnection)
        {
            this.connection = connection;
            this.commandFactory = commandFactory;
            this.exporter = exporter;
            this.disposeConnection = disposeConnection;
        }

        public ISqTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);

        public ISqTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (current != null)
            {
                throw new InvalidOperationException("A transaction is already open on this database.");
            }
            OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
            current = new SqTransaction(this, connection.BeginTransaction(isolationLevel));
            return current;
        }

        public ISqTransaction BeginTransactionOrUseExisting(out bool isNewTransaction) => BeginTransactionOrUseExisting(IsolationLevel.Unspecified, out isNewTransaction);

        public ISqTransaction BeginTransactionOrUseExisting(IsolationLevel isolationLevel, out bool isNewTransaction)
        {
            isNewTransaction = current == null;
            return current ?? BeginTransaction(isolationLevel);
        }

        public ValueTask<ISqTransaction> BeginTransactionAsync() => BeginTransactionAsync(IsolationLevel.Unspecified);

        public async ValueTask<ISqTransaction> BeginTransactionAsync(IsolationLevel isolationLevel)
        {
            if (current != null)
            {
                throw new InvalidOperationException("A transaction is already open on this database.");
            }
            await OpenAsync(CancellationToken.None).ConfigureAwait(false);
            current = new SqTransaction(this, await connection.BeginTransactionAsync(isolationLevel).ConfigureAwait(false));
            return current;
        }

        public ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync() => BeginTransactionOrUseExistingAsync(IsolationLevel.Unspecified);

        public async ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync(IsolationLevel isolationLevel)
        {
            return current != null ? (current, false) : (await BeginTransactionAsync(isolationLevel).ConfigureAwait(false), true);
        }

        public async Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, TAgg> aggregator, CancellationToken cancellationToken = default)
        {
            await foreach (var record in Query(query, cancellationToken).ConfigureAwait(false))
            {
                seed = aggregator(seed, record);
            }
            return seed;
        }

        public async Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, Task<TAgg>> aggregator, CancellationToken cancellationToken = default)
        {
            await foreach (var record in Query(query, cancellationToken).ConfigureAwait(false))
            {
                seed = await aggregator(seed, record).ConfigureAwait(false);
            }
            return seed;
        }

        public async Task<object> QueryScalar(IExprQuery query, CancellationToken cancellationToken = default)
        {
            using var command = await CreateCommandAsync((Expr)query, cancellationToken).ConfigureAwait(false);
            var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return result is DBNull ? null : result;
        }

        public async IAsyncEnumerable<ISqDataRecordReader> Query(IExprQuery query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            using var command = await CreateCommandAsync((Expr)query, cancellationToken).ConfigureAwait(false);
            using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            var record = new DataAccess.SqDataRecordReader(reader);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                yield return record;
            }
        }

        public Task Exec(IExprExec statement, CancellationToken cancellationToken = default) => ExecuteNonQueryAsync((Expr)statement, cancellationToken);

        /// <summary>
        /// In this stub, a statement that is not an Expr throws NotSupportedException. SqExpress
        /// itself exports its schema statements, such as table creation, through the exporter and
        /// runs them.
        /// </summary>
        public Task Statement(IStatement statement, CancellationToken cancellationToken = default)
            => ExecuteNonQueryAsync(statement as Expr ?? throw new NotSupportedException($"{statement?.GetType()} cannot be exported to T-SQL."), cancellationToken);

        public async Task<IReadOnlyList<SqTable>> GetTables(CancellationToken cancellationToken = default)
        {
            const string sql = "SELECT c.TABLE_SCHEMA, c.TABLE_NAME, c.COLUMN_NAME, c.DATA_TYPE, c.IS_NULLABLE, c.CHARACTER_MAXIMUM_LENGTH "
                + "FROM INFORMATION_SCHEMA.COLUMNS c JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME "
                + "WHERE t.TABLE_TYPE = 'BASE TABLE' ORDER BY c.TABLE_SCHEMA, c.TABLE_NAME, c.ORDINAL_POSITION";
            await OpenAsync(cancellationToken).ConfigureAwait(false);
            using var command = Prepare(commandFactory(connection, sql));
            using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            var tables = new List<SqTable>();
            SqTable table = null;
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var schema = reader.GetString(0);
                var name = reader.GetString(1);
                if (table == null || table.Schema != schema || table.TableName != name)
                {
                    table = new SqTable(schema, name);
                    tables.Add(table);
                }
                table.AddColumn(reader.GetString(2), reader.GetString(3), reader.GetString(4) == "YES",
                    reader.IsDBNull(5) ? null : Convert.ToInt32(reader.GetValue(5)));
            }
            return tables;
        }

        private async Task ExecuteNonQueryAsync(Expr statement, CancellationToken cancellationToken)
        {
            using var command = await CreateCommandAsync(statement, cancellationToken).ConfigureAwait(false);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task OpenAsync(CancellationToken cancellationToken)
        {
            if (connection.State != ConnectionState.Open)
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task<DbCommand> CreateCommandAsync(Expr expr, CancellationToken cancellationToken)
        {
            await OpenAsync(cancellationToken).ConfigureAwait(false);
            return Prepare(commandFactory(connection, exporter.ToSql(expr)));
        }

        private DbCommand Prepare(DbCommand command)
        {
            if (current != null)
            {
                command.Transaction = current.Transaction;
            }
            return command;
        }

        public void Dispose()
        {
            current?.Dispose();
            if (disposeConnection)
            {
                connection.Dispose();
            }
        }

        public async ValueTask DisposeAsync()
        {
            current?.Dispose();
            if (disposeConnection)
            {
                await connection.DisposeAsync().ConfigureAwait(false);
            }
        }

        private sealed class SqTransaction(SqDatabase<TConnection> owner, DbTransaction transaction) : ISqTransaction
        {
            public DbTransaction Transaction { get; } = transaction;

            public void Commit() => Transaction.Commit();

            public void Rollback() => Transaction.Rollback();

            public void Dispose()
            {
                Transaction.Dispose();
                if (owner.current == this)
                {
                    owner.current = null;
                }
            }
        }
    }

    public static class SqDatabaseExtensions
    {
        /// <summary>Runs a query and calls the handler for every row of its result.</summary>
        public static Task Query(this ISqDatabase database, IExprQuery query, Action<ISqDataRecordReader> handler)
            => database.Query<object>(query, null, (seed, record) =>
            {
                handler(record);
                return seed;
            });

        public static Task Query(this SelectBuilder select, ISqDatabase database, Action<ISqDataRecordReader> handler)
            => database.Query(select.Done(), handler);

        /// <summary>Runs a query and reads every row of its result into a list.</summary>
        public static Task<List<T>> QueryList<T>(this IExprQuery query, ISqDatabase database, Func<ISqDataRecordReader, T> reader, CancellationToken cancellationToken = default)
            => database.Query(query, new List<T>(), (list, record) =>
            {
                list.Add(reader(record));
                return list;
            }, cancellationToken);

        /// <summary>Runs a built INSERT, UPDATE or MERGE (their Done() results are IExprExec).</summary>
        public static Task Exec(this Expr statement, ISqDatabase database) => database.Exec((IExprExec)statement);
    }
}

namespace SqExpress.StatementSyntax
{
    /// <summary>A schema statement (DDL) run through ISqDatabase.Statement.</summary>
    public interface IStatement
    {
    }
}

namespace SqExpress.DbMetadata
{
    /// <summary>A table read from the database metadata, with columns of the matching column types.</summary>
    public sealed class SqTable : TableBase
    {
        public SqTable(string schema, string name) : base(schema, name, Alias.Auto)
        {
        }

        internal void AddColumn(string name, string dataType, bool isNullable, int? size)
        {
            // -1 is how INFORMATION_SCHEMA reports (max).
            var length = size is > 0 ? size : null;
            switch (dataType)
            {
                case "bit": _ = isNullable ? (TableColumn)CreateNullableBooleanColumn(name) : CreateBooleanColumn(name); break;
                // This stub makes smallint, float, decimal and uniqueidentifier columns
                // non-nullable even when IS_NULLABLE is YES. SqExpress has nullable column types
                // for these and reads such columns as nullable.
                case "smallint": _ = CreateInt16Column(name); break;
                case "int": _ = isNullable ? (TableColumn)CreateNullableInt32Column(name) : CreateInt32Column(name); break;
                case "bigint": _ = isNullable ? (TableColumn)CreateNullableInt64Column(name) : CreateInt64Column(name); break;
                case "float": _ = CreateDoubleColumn(name); break;
                case "decimal": _ = CreateDecimalColumn(name); break;
                case "uniqueidentifier": _ = CreateGuidColumn(name); break;
                case "datetime": case "datetime2": _ = isNullable ? (TableColumn)CreateNullableDateTimeColumn(name) : CreateDateTimeColumn(name); break;
                case "datetimeoffset": _ = isNullable ? (TableColumn)CreateNullableDateTimeOffsetColumn(name) : CreateDateTimeOffsetColumn(name); break;
                case "varbinary": case "binary": _ = CreateNullableByteArrayColumn(name, length); break;
                case "xml": _ = CreateNullableXmlColumn(name); break;
                default:
                    var isUnicode = dataType.StartsWith("n", StringComparison.Ordinal);
                    var isFixed = dataType.EndsWith("char", StringComparison.Ordinal) && !dataType.EndsWith("varchar", StringComparison.Ordinal);
                    _ = isNullable ? (TableColumn)CreateNullableStringColumn(name, length, isUnicode, isFixed) : CreateStringColumn(name, length, isUnicode, isFixed);
                    break;
            }
        }
    }
}
