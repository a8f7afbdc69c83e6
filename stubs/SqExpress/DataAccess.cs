// Stands in for SqExpress (not served): reads result rows of an ADO.NET data reader for the table columns.
using System.Data;

namespace SqExpress.DataAccess
{
    public sealed class SqDataRecordReader : ISqDataRecordReader
    {
        private readonly IDataRecord record;

        public SqDataRecordReader(IDataRecord record)
        {
            this.record = record;
        }

        public bool IsDBNull(string name) => record.IsDBNull(record.GetOrdinal(name));

        public object GetValue(string name) => record.GetValue(record.GetOrdinal(name));

        public object GetValue(int ordinal) => record.GetValue(ordinal);
    }
}
