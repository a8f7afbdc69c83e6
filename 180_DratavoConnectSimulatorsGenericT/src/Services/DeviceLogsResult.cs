using System.IO.Pipelines;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

/// <summary>
/// A device log download: its headers, and the callback that streams the body into the response.
/// </summary>
public class DeviceLogsResult
{
    public string FileName { get; set; }

    public string ContentType { get; set; }

    public long? ContentLength { get; set; }

    public Func<PipeWriter, CancellationToken, Task> WriteBodyAsync { get; set; }
}
