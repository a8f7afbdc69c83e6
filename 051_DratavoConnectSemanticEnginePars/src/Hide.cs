using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
public class Hide
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static XmlSerializer serializer;

    [XmlIgnore]
    public bool DeviceTypeHidingFlag { get; set; }

    [XmlIgnore]
    public bool DataPointHidingFlag { get; set; }

    [XmlIgnore]
    public bool ProtocolHidingFlag { get; set; }

    [XmlElement("HideDataPoint")]
    public List<HideDataPoint> HideDataPoint { get; set; }

    [XmlArrayItem("DeviceTypeId", typeof(string), IsNullable = false)]
    public List<string> HideDeviceType { get; set; }

    [XmlArrayItem("Protocol", typeof(string), IsNullable = false)]
    public List<string> HideProtocol { get; set; }

    [XmlAttribute]
    public bool useLogicalOrForDataPointHide { get; set; }

    [XmlIgnore]
    public bool useLogicalOrForDataPointHideSpecified { get; set; }

    private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(Hide));

    public bool Initialize()
    {
        if (HideDeviceType is not null && HideDeviceType.Any())
        {
            if (!InitializeDeviceTypeHiding())
            {
                Hide.Log.Error("Initialization for device type hide failed");
                return false;
            }
            DeviceTypeHidingFlag = true;
        }

        if (HideDataPoint is not null && HideDataPoint.Any())
        {
            foreach (var dp in HideDataPoint)
            {
                if (!dp.Initialize())
                {
                    Hide.Log.Error("Initialization for datapoint hide failed");
                    return false;
                }
            }

            DataPointHidingFlag = true;
        }

        if (HideProtocol is not null && HideProtocol.Any())
        {
            if (!InitializeProtocolHiding())
            {
                Hide.Log.Error("Initialization for protocol hide failed");
                return false;
            }

            ProtocolHidingFlag = true;
        }

        return true;
    }

    private bool InitializeDeviceTypeHiding()
    {
        foreach (var deviceId in HideDeviceType)
        {
            if (!PropertyHelper.Exists(deviceId, nameof(deviceId)))
            {
                Hide.Log.Error(
                    "Initializing Device Type Hide: {Type} Initialization failed. DeviceType Id does not exist", GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Hide.Log.Error("Initializing Device Type Hide: {Type} Initialization failed. DeviceType Id is empty", GetType());
                return false;
            }
            if (!PropertyHelper.IsValidEntityItemId(deviceId))
            {
                Hide.Log.Error("Initializing device type id {DeviceId} failed: contains invalid characters", deviceId);
            }
        }
        return true;
    }

    private bool InitializeProtocolHiding()
    {
        foreach (var protocolDefinitionId in HideProtocol)
        {
            if (!PropertyHelper.Exists(protocolDefinitionId, nameof(protocolDefinitionId)))
            {
                Hide.Log.Error(
                    "Initializing Protocol Hide: {Type} Initialization failed. protocol definition Id does not exist",
                    GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(protocolDefinitionId))
            {
                Hide.Log.Error(
                    "Initializing Protocol Hide: {Type} Initialization failed. protocol definition Id is empty",
                    GetType());
                return false;
            }

            if (!PropertyHelper.IsValidEntityItemId(protocolDefinitionId))
            {
                Hide.Log.Error(
                    "Initializing protocol id {ProtocolDefinitionId} failed: contains invalid characters",
                    protocolDefinitionId);
            }
        }

        return true;
    }

    public virtual string Serialize()
    {
        using var stream = new MemoryStream();
        Serializer.Serialize(stream, this);
        stream.Seek(0, SeekOrigin.Begin);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    public static bool Deserialize(string xml, out Hide obj, out Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = Deserialize(xml);
            return true;
        }
        catch (Exception e)
        {
            exception = e;
            return false;
        }
    }

    public static bool Deserialize(string xml, out Hide obj)
    {
        return Deserialize(xml, out obj, out _);
    }

    public static Hide Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (Hide)Serializer.Deserialize(XmlReader.Create(reader));
    }

    public virtual bool SaveToFile(string fileName, out Exception exception)
    {
        exception = null;
        try
        {
            SaveToFile(fileName);
            return true;
        }
        catch (Exception e)
        {
            exception = e;
            return false;
        }
    }

    public virtual void SaveToFile(string fileName)
    {
        var xml = Serialize();
        using var writer = new FileInfo(fileName).CreateText();
        writer.WriteLine(xml);
    }

    public static bool LoadFromFile(string fileName, out Hide obj, out Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = LoadFromFile(fileName);
            return true;
        }
        catch (Exception e)
        {
            exception = e;
            return false;
        }
    }

    public static bool LoadFromFile(string fileName, out Hide obj)
    {
        return LoadFromFile(fileName, out obj, out _);
    }

    public static Hide LoadFromFile(string fileName)
    {
        string xml;
        using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
        using (var reader = new StreamReader(stream))
        {
            xml = reader.ReadToEnd();
        }

        return Deserialize(xml);
    }
}
