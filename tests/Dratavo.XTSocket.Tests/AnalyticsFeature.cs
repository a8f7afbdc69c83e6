using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.XTSocket.Error.Validation.request;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Tests;

/// <summary>
/// The producer's feature: answers polls, pushes an event for each newly subscribed topic and
/// echoes every message back; a message "to:{recipient}" is echoed to that recipient only.
/// </summary>
public sealed class AnalyticsFeature(IEvent events, IMessenger messenger) : IFeature
{
    public override bool Init(JObject parameters) => parameters.ContainsKey("PluginHostApplication");

    public override void StartEvent(List<string> features)
    {
        foreach (var feature in features)
        {
            Task.Run(() => events.SendAsync(feature, new { url = "https://example.test/" }));
        }
    }

    public override void StopEvent(List<string> features)
    {
    }

    public override void OnPreGetData()
    {
    }

    public override object GetData(Request request) => request.key switch
    {
        "battery" => 87,
        "device" => new { name = "laptop", os = "linux" },
        _ => throw new InvalidFeatureException(request.key)
    };

    public override void OnPostGetData()
    {
    }

    public override void OnMessageReceived(string from, string message)
    {
        messenger.SendAsync("echo:" + message, message.StartsWith("to:") ? new List<string> { message[3..] } : null);
    }
}
