using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Dratavo.Data.SqlClient;

namespace Dratavo.TelnoNex.Persistence.Tests
{
    /// <summary>
    /// Stands in for SQL Server behind 084's IDatabase: every stored procedure command is recorded
    /// with its parameters, and the GEN_* procedures the persistence calls are answered from
    /// in-memory tables (a row is a column-name dictionary, a database null is null).
    /// </summary>
    public sealed class FakeDatabase
    {
        /// <summary>
        /// The counter is static, so ids never repeat across fake databases in one process.
        /// </summary>
        private static int _lastId;

        public FakeDatabase()
        {
            // The variable starts as null so the lambda can capture it. The collection gets the
            // finished proxy when the lambda runs.
            IDatabase database = null;
            // Every member except the StoredProcedures getter is treated as creating a command,
            // with the procedure name as its first argument.
            database = Proxy.Create<IDatabase>((method, args) => method.Name == "get_StoredProcedures"
                ? new StoredProceduresCollection(database)
                : CreateCommand((string)args[0]));
            Database = database;

            // EncryptionAlgorithmId is a smallint column, so it reads back as short.
            Procedures["[dbo].[GEN_DataKey_Insert]"] = call => DataKeys.Insert(call, row => row["EncryptionAlgorithmId"] = Convert.ToInt16(row["EncryptionAlgorithmId"]));
            Procedures["[dbo].[GEN_DataKey_GetAll]"] = DataKeys.GetAll;
            // A missing setting returns no rows rather than null, so ExecuteRecord yields the
            // default.
            Procedures["[dbo].[GEN_Settings_Get]"] = call => Settings.TryGetValue((string)call["Name"], out var value) ? new[] { Row(("Data", value)) } : new Dictionary<string, object>[0];
            Procedures["[dbo].[GEN_Settings_BulkModify]"] = call =>
            {
                foreach (DataRow record in ((DataTable)call["Records"]).Rows)
                {
                    Settings[(string)record["Name"]] = (string)record["Data"];
                }

                return 1;
            };
            Procedures["[dbo].[GEN_GrpcBroker_Insert]"] = call => Brokers.Insert(call);
            Procedures["[dbo].[GEN_GrpcBroker_Get]"] = Brokers.Get;
            // An unknown name gives null through int?. More than one match throws.
            Procedures["[dbo].[GEN_GrpcBroker_FindBy_GrpcBrokerName]"] = call => Brokers.Rows.Where(r => r["GrpcBrokerName"].Equals(call["GrpcBrokerName"])).Select(r => (int?)r["GrpcBrokerId"]).SingleOrDefault();
            Procedures["[dbo].[GEN_CloudLinkAgent_Insert]"] = call => Agents.Insert(call);
            Procedures["[dbo].[GEN_CloudLinkAgent_Update]"] = Agents.Update;
            Procedures["[dbo].[GEN_CloudLinkAgent_Get]"] = Agents.Get;
            Procedures["[dbo].[GEN_CloudLinkAgent_GetAll]"] = Agents.GetAll;
        }

        public IDatabase Database { get; }

        public List<Call> Calls { get; } = new List<Call>();

        public Dictionary<string, Func<Call, object>> Procedures { get; } = new Dictionary<string, Func<Call, object>>();

        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public Table DataKeys { get; } = new Table("DataKeyId");

        public Table Brokers { get; } = new Table("GrpcBrokerId");

        public Table Agents { get; } = new Table("CloudLinkAgentId");

        /// <summary>
        /// Identities are unique across all fake databases, because 082 caches data keys by id for
        /// the whole process.
        /// </summary>
        public static int NextId() => Interlocked.Increment(ref _lastId);

        public static Dictionary<string, object> Row(params (string Column, object Value)[] values) => values.ToDictionary(v => v.Column, v => v.Value, StringComparer.OrdinalIgnoreCase);

        private ICommand CreateCommand(string procedure)
        {
            // Every command is recorded, even one for a procedure with no handler.
            var call = new Call(procedure);
            Calls.Add(call);
            var parameters = Proxy.Create<IParameterCollection>((method, args) =>
            {
                // Add(direction, name, ref, type, size) names the parameter second.
                var at = args[0] is ParameterDirection ? 1 : 0;
                // A by-ref parameter gets a new instance of its element type, stored in the call,
                // and Table.Insert writes the identity into that instance.
                if (method.GetParameters()[at + 1].ParameterType is { IsByRef: true } output)
                {
                    args[at + 1] = Activator.CreateInstance(output.GetElementType());
                }

                call.Parameters[(string)args[at]] = args[at + 1];
                return null;
            });
            return Proxy.Create<ICommand>((method, args) => method.Name == "get_Parameters" ? parameters : Execute(call, method, args));
        }

        private object Execute(Call call, MethodInfo method, object[] args)
        {
            // A procedure with no handler yields null, which ExecuteNonQuery reports as 1.
            var result = Procedures.TryGetValue(call.Procedure, out var procedure) ? procedure(call) : null;
            // The type comes from the type argument of the generic Execute methods and is null
            // otherwise.
            var type = method.IsGenericMethod ? method.GetGenericArguments()[0] : null;
            switch (method.Name)
            {
                case nameof(ICommand.ExecuteNonQuery):
                    return result ?? 1;
                case nameof(ICommand.ExecuteScalar):
                    return result;
                case nameof(ICommand.ExecuteRecord):
                    var row = ((IEnumerable<IDictionary<string, object>>)result)?.FirstOrDefault();
                    // With no row, the result is default(T): zero-initialized for value types,
                    // null for references.
                    return row == null ? (type.IsValueType ? Activator.CreateInstance(type) : null) : Handle(args[0], row);
                case nameof(ICommand.ExecuteCollection):
                    var rows = ((IEnumerable<IDictionary<string, object>>)result).ToList();
                    // Array.CreateInstance builds a T[], so the return value matches the generic
                    // method's type.
                    var items = Array.CreateInstance(type, rows.Count);
                    for (var i = 0; i < rows.Count; i++)
                    {
                        items.SetValue(Handle(args[0], rows[i]), i);
                    }

                    return items;
                default:
                    throw new NotSupportedException(method.Name);
            }
        }

        private static object Handle(object handler, IDictionary<string, object> row)
        {
            // The record answers only the string indexer. Any other member or unknown column
            // throws IndexOutOfRangeException, as a data reader does for an unknown name.
            var record = Proxy.Create<IDataRecord>((method, args) => method.Name == "get_Item" && args[0] is string column && row.TryGetValue(column, out var value)
                ? value
                : throw new IndexOutOfRangeException(string.Join(",", args)));
            try
            {
                return ((Delegate)handler).DynamicInvoke(record);
            }
            catch (TargetInvocationException e)
            {
                // The handler's own exception is rethrown with its stack trace. Throw never
                // returns; the throw below only satisfies the compiler's return-path check.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public sealed class Call
        {
            public Call(string procedure) => Procedure = procedure;

            public string Procedure { get; }

            /// <summary>
            /// Parameter names match case-insensitively, as SQL Server parameter names do.
            /// </summary>
            public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public object this[string name] => Parameters[name];
        }

        /// <summary>
        /// Insert keeps the parameters as a row under a new identity, which it writes to the output
        /// parameter; Update merges the parameters into the row with the same identity.
        /// </summary>
        public sealed class Table
        {
            private readonly string _idColumn;

            public Table(string idColumn) => _idColumn = idColumn;

            public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();

            public object Insert(Call call, Action<Dictionary<string, object>> convert = null)
            {
                var id = NextId();
                ((Ref<int>)call[_idColumn]).Value = id;
                // The row copies every parameter, including the output reference, and then the id
                // column is overwritten with the plain int.
                var row = new Dictionary<string, object>(call.Parameters, StringComparer.OrdinalIgnoreCase) { [_idColumn] = id };
                convert?.Invoke(row);
                Rows.Add(row);
                return 1;
            }

            public object Update(Call call)
            {
                // The ids are compared with Equals on boxed values, so both must be the same type;
                // a short never equals an int. Exactly one row must match.
                var row = Rows.Single(r => r[_idColumn].Equals(call[_idColumn]));
                // Parameters whose names end in HasValue are not stored as columns.
                foreach (var parameter in call.Parameters.Where(p => !p.Key.EndsWith("HasValue")))
                {
                    row[parameter.Key] = parameter.Value;
                }

                return 1;
            }

            public object Get(Call call) => Rows.Where(r => r[_idColumn].Equals(call[_idColumn])).ToList();

            /// <summary>
            /// GetAll returns the live list, not a copy.
            /// </summary>
            public object GetAll(Call call) => Rows;
        }

        /// <summary>
        /// DispatchProxy.Create needs a proxy type that is not sealed and has a public
        /// parameterless constructor.
        /// </summary>
        public class Proxy : DispatchProxy
        {
            private Func<MethodInfo, object[], object> _handler;

            public static T Create<T>(Func<MethodInfo, object[], object> handler)
            {
                // DispatchProxy builds the instance itself, so the handler is set afterwards.
                var proxy = Create<T, Proxy>();
                ((Proxy)(object)proxy)._handler = handler;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) => _handler(targetMethod, args);
        }
    }
}
