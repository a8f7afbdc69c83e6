using System;
using System.ComponentModel;
using System.IO;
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
public class FingerprintElement
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static XmlSerializer serializer;

    [XmlAttribute(DataType = "IDREF")]
    public string dataPointId { get; set; }

    private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(FingerprintElement));

    public bool Initialize(Device device, Domain rootDomain)
    {
        if (string.IsNullOrWhiteSpace(dataPointId))
        {
            FingerprintElement.Log.Error("{Type} : Initialization failed. DataPointId is null", GetType());
            return false;
        }

        // sanity check: fingerprint datapoint id must be part of datapoints group
        if (!device.CompleteDataPointsMap.TryGetValue(dataPointId, out _))
        {
            FingerprintElement.Log.Error(
                "{Type} : Initialization failed. Could not get values from CompleteDataPointsMap", GetType());
            return false;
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

    public static bool Deserialize(string xml, out FingerprintElement obj, out Exception exception)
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

    public static bool Deserialize(string xml, out FingerprintElement obj)
    {
        return Deserialize(xml, out obj, out _);
    }

    public static FingerprintElement Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (FingerprintElement)Serializer.Deserialize(XmlReader.Create(reader));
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

    public static bool LoadFromFile(string fileName, out FingerprintElement obj, out Exception exception)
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

    public static bool LoadFromFile(string fileName, out FingerprintElement obj)
    {
        return LoadFromFile(fileName, out obj, out _);
    }

    public static FingerprintElement LoadFromFile(string fileName)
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
