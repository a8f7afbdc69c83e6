/*
 * Declares what a command can do. A command carries its parameters and an optional timeout. It
 * runs as a non-query that returns an int, as a scalar returned as T, or by handing records or the
 * whole reader to a handler the caller supplies. Most operations come in a synchronous form and in
 * asynchronous forms with and without a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Data.SqlClient
{
    public interface ICommand
    {
        #region Properties

        IParameterCollection Parameters { get; }

        TimeSpan? Timeout { get; set; }

        #endregion

        #region Methods

        int ExecuteNonQuery();

        Task<int> ExecuteNonQueryAsync();

        Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken);

        T ExecuteScalar<T>();

        Task<T> ExecuteScalarAsync<T>();

        Task<T> ExecuteScalarAsync<T>(CancellationToken cancellationToken);

        /// <summary>
        /// The record handler maps one IDataRecord to a T. ExecuteRecord yields a single T, while
        /// ExecuteCollection yields a read-only collection of them.
        /// </summary>
        T ExecuteRecord<T>(Func<IDataRecord, T> handler);

        Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler);

        Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken);

        IReadOnlyCollection<T> ExecuteCollection<T>(Func<IDataRecord, T> handler);

        Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler);

        Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken);

        T ExecuteReader<T>(Func<IDataReader, T> handler);

        T ExecuteReaderNonTransform<T>(Func<IDataReader, T> handler);

        void ExecuteReader(Action<IDataReader> handler);

        Task ExecuteReaderAsync(Action<IDataReader> handler);

        Task ExecuteReaderAsync(Action<IDataReader> handler, CancellationToken cancellationToken);

        Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler);

        Task<T> ExecuteReaderNonTransformAsync<T>(Func<IDataReader, T> handler);

        Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler, CancellationToken cancellationToken);

        #endregion
    }
}
