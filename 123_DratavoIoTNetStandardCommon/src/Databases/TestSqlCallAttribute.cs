/*
 * Attribute that stores, in order, whatever arguments its constructor receives in Arguments. The
 * public string constants are dollar-prefixed tokens that can appear among those arguments as
 * named placeholders, one for each kind of value.
 */
using System;

namespace Dratavo.IoT.NetStandardCommon.Databases
{
    public class TestSqlCallAttribute : Attribute
    {

        public object[] Arguments { get; set; }

        // Json deserializable variables
        public const string VarConnStrMainDb = "$connStrMainDb";
        public const string VarConnStrHistoricalDb = "$connStrHistoricalDb";
        public const string VarConnStrLoggingDb = "$connStrLoggingDb";
        public const string VarConnStrDtdDb = "$connStrDtdDb";
        public const string VarConnStrFsDb = "$connStrFsDb";
        public const string VarBaseDataProtector = "$baseDataProtector";
        public const string VarX509Cert = "$x509Cert";
        public const string VarDbContextMainDb = "$dbContextMainDb";
        public const string VarConfigDict = "$configDict";
        public const string VarDateTimeOffset = "$dateTimeOffset";
        public const string VarStringList = "$configStrList";

        /// <summary>
        /// Because of params, callers list the values directly; with no arguments given, Arguments
        /// is an empty array.
        /// </summary>
        public TestSqlCallAttribute(params object[] args)
        {
            Arguments = args;
        }
    }
}
