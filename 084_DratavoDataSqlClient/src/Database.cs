/*
 * Pairs an Options instance with factories for text and stored procedure commands, and every
 * command created here shares that same Options object.
 */
using System;
using System.Data;

namespace Dratavo.Data.SqlClient
{
    public class Database: IDatabase
    {
        public Database(Options options)
        {
            // The collection receives this instance before Options is assigned.
            StoredProcedures = new StoredProceduresCollection(this);
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Convenience overload that wraps the connection string in a default Options.
        /// </summary>
        public Database(string connectionString) : this(new Options(connectionString))
        {
        }

        public StoredProceduresCollection StoredProcedures { get; }

        internal Options Options { get; }

        public ICommand CreateCommand(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            // Each call returns a new Command, so parameters and timeout are not shared between
            // calls.
            return new Command(CommandType.Text, text, Options);
        }

        public ICommand CreateStoredProcedureCommand(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return new Command(CommandType.StoredProcedure, name, Options);
        }
    }
}
