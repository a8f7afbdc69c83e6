/*
 * Two small data holders: one wraps a single URL string, and a generic observation pairs an
 * identifier with a value of any type.
 */
using System.Text.Json;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using Dratavo.IoT.Common.Extensions;
using log4net;

namespace Dratavo.IoT.Simulators.Common.MQTT;

public class UrlData
{
    public string Url { get; set; }
}

public class Observation<T>
{
    public T Value { get; set; }

    public string Id { get; set; }
}
