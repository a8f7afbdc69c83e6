/*
 * Shared base for report builders that hold headers and rows of strings. Derived builders set
 * Headers, call SetTimeOffset, format each cell with ConvertToString, and retype or widen columns
 * before storing rows in Data. The request offset is instance state that ConvertToString reads, so
 * it must be set before dates are converted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
    public abstract class ReportBuilderBase : IReportBuilder
    {
        static ReportBuilderBase()
        {
        }

        public ReportHeader[] Headers { get; protected set; }

        public string[] GetHeaderTitles()
        {
            // A null Headers gives an empty array rather than null.
            return Headers?.Select(h => h.Title).ToArray() ?? [];
        }

        public List<string[]> Data { get; protected set; }

        public int RowCount
        {
            get { return Data.Count; }
        }

        public int ColCount
        {
            get { return Headers.Count(); }
        }

        /// <summary>
        /// Arrays and generic collections are converted item by item, and OfType drops null items.
        /// A string is not a generic type, so it is kept whole instead of being split into
        /// characters.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is Enum)
            {
                return value.ToString();
            }

            if (value is bool)
            {
                return value.ToString();
            }

            if (value is DateTimeOffset offsetDateTime)
            {
                var utcOffset = TimeOffsetOnRequest.TotalSeconds;
                if (utcOffset < 0)
                {
                    // With a negative offset, a timestamp closer to notDefinedTime than the offset
                    // is returned as notDefinedTime, because shifting it would go below the
                    // earliest DateTimeOffset. For example, 00:30 on that first day with an offset
                    // of -60 minutes gives 1800 - 3600 < 0.
                    if ((offsetDateTime - notDefinedTime).TotalSeconds + utcOffset < 0)
                    {
                        return notDefinedTime.ToString();
                    }
                }

                return offsetDateTime.ToOffset(TimeOffsetOnRequest).ToString();
            }

            if (value.GetType().IsArray)
            {
                var items = ((Array)value).OfType<object>();
                return string.Join(", ", items.Select(ConvertToString));
            }

            // Generic collections are joined item by item; other generic values fall through to
            // Convert.ToString.
            if (value.GetType().IsGenericType && value is System.Collections.IEnumerable enumerable)
            {
                var items = enumerable.OfType<object>();
                return string.Join(", ", items.Select(ConvertToString));
            }

            return Convert.ToString(value);
        }

        protected void SetTimeOffset(int? utcOffset)
        {
            if (!utcOffset.HasValue)
            {
                // Without a client offset, the server's local offset at the current moment is
                // used.
                TimeOffsetOnRequest = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                return;
            }

            // The value is in minutes, so 120 becomes two hours and -300 becomes minus five hours.
            TimeOffsetOnRequest = new TimeSpan(0, utcOffset.Value, 0);
        }

        /// <summary>
        /// Retypes only columns that are still String. Integer, short, byte and double types make
        /// the column Numeric, date types make it DateTime, and anything else only widens it. A
        /// retyped column never goes back to String. A null Headers or an index past the end
        /// changes nothing.
        /// </summary>
        protected void AdjustColumnType(int colIndex, Type columnType, string stringValue)
        {
            if (colIndex < Headers?.Length)
            {
                if (Headers[colIndex].ColumnType.Type == ReportColumnType.String)
                {
                    if (columnType == typeof(int) || columnType == typeof(int?)
                    ||  columnType == typeof(double) || columnType == typeof(double?)
                    ||  columnType == typeof(byte) || columnType == typeof(byte?)
                    ||  columnType == typeof(short) || columnType == typeof(short?))
                    {
                        Headers[colIndex].ColumnType = new ReportColumnTypeData(ReportColumnType.Numeric);
                    }
                    else if (columnType == typeof(DateTimeOffset) || columnType == typeof(DateTimeOffset?)
                    ||       columnType == typeof(DateTime) || columnType == typeof(DateTime?))
                    {
                        Headers[colIndex].ColumnType = new ReportColumnTypeData(ReportColumnType.DateTime);
                    }
                    else
                    {
                        AdjustColumnTypeSize(colIndex, stringValue);
                    }
                }
            }
        }

        /// <summary>
        /// Grows a String column to the longest non-empty value seen, replacing the ColumnType
        /// object rather than editing it.
        /// </summary>
        protected void AdjustColumnTypeSize(int colIndex, string stringValue)
        {
            if (colIndex < Headers?.Length && !string.IsNullOrEmpty(stringValue))
            {
                if (Headers[colIndex].ColumnType.Type == ReportColumnType.String)
                {
                    if (!Headers[colIndex].ColumnType.Size.HasValue || Headers[colIndex].ColumnType.Size < stringValue.Length)
                    {
                        Headers[colIndex].ColumnType = new ReportColumnTypeData(ReportColumnType.String, stringValue.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Never assigned, so it keeps DateTimeOffset's default, the earliest value at offset zero.
        /// </summary>
        private static DateTimeOffset notDefinedTime;

        /// <summary>
        /// Stays zero, which gives UTC output, until SetTimeOffset is called.
        /// </summary>
        protected TimeSpan TimeOffsetOnRequest;
    }
}
