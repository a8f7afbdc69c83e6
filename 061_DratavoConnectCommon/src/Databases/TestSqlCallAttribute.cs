/*
 * Method attribute, repeatable and not inherited, that stores whatever arguments its usage passes.
 * The $-prefixed string constants name values in two groups, database configuration and MS
 * configuration, and these names can appear among those arguments.
 */
namespace Dratavo.Connect.Common.Databases;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
public class TestSqlCallAttribute : Attribute
{
    // Variables for db config tests
    public const string VarConnStrMainDb = "$connStrMainDb";
    public const string VarConnStrHistoricalDb = "$connStrHistoricalDb";
    public const string VarConnStrLoggingDb = "$connStrLoggingDb";
    public const string VarConnStrDtdDb = "$connStrDtdDb";
    public const string VarConnStrFsDb = "$connStrFsDb";

    public const string VarBaseDataProtector = "$baseDataProtector";
    public const string VarX509Cert = "$x509Cert";
    
    public const string VarDbContextMainDb = "$dbContextMainDb";

    // MS Config Variables
    public const string VarConfigDict = "$configDict";
    public const string VarDateTimeOffset = "$dateTimeOffset";
    public const string VarStringList = "$configStrList";
    
    public object[] Arguments { get; set; }

    /// <summary>
    /// params collects the arguments: [TestSqlCall(VarConnStrMainDb, 5)] gives an array of two, and
    /// no arguments give an empty array.
    /// </summary>
    public TestSqlCallAttribute(params object[] args)
    {
        Arguments = args;
    }
}
