/*
 * Records how a SQL connection update went on one instance, as flags and a name. The class has no
 * key attributes, so the serializer's own naming applies.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster
{
  using System.Text.Json.Serialization;

  using Newtonsoft.Json;

  public class SqlServerConnectionUpdateIndividualResult
  {
    public bool ActiveMs { get; set; }

    public string InstanceName { get; set; }

    public bool ServerAvailable { get; set; }

    public bool UpdateNotRequired { get; set; }

    public bool RebootNotRequired { get; set; }

    /// <summary>
    /// Gives a one-line bracketed summary of all five fields.
    /// </summary>
    public override string ToString() =>
      $"[InstanceName={this.InstanceName} ServerAvailable={this.ServerAvailable} ActiveMs={this.ActiveMs} UpdateNotRequired={this.UpdateNotRequired} RebootNotRequired={this.RebootNotRequired}]";
  }
}
