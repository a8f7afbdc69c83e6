/*
 * Holds one instance's outcome of a SQL Server connection update as a name and plain flags, with a
 * bracketed one-line text form.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class SqlServerConnectionUpdateIndividualResult
{
    public bool ActiveMs { get; set; }
    public string InstanceName { get; set; }
    public bool ServerAvailable { get; set; }
    public bool UpdateNotRequired { get; set; }
    public bool RebootNotRequired { get; set; }

    /// <summary>
    /// Example: [InstanceName=ms1 ServerAvailable=True ActiveMs=False UpdateNotRequired=True
    /// RebootNotRequired=True]; a null InstanceName prints nothing after its equals sign.
    /// </summary>
    public override string ToString()
    {
        return $"[" +
               $"{nameof(InstanceName)}={InstanceName} " +
               $"{nameof(ServerAvailable)}={ServerAvailable} " +
               $"{nameof(ActiveMs)}={ActiveMs} " +
               $"{nameof(UpdateNotRequired)}={UpdateNotRequired} " +
               $"{nameof(RebootNotRequired)}={RebootNotRequired}" +
               $"]";
    }
}
