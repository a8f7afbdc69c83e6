using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
public class FirmwareTracker
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static XmlSerializer serializer;

    [XmlIgnore]
    public Dictionary<string, string> ModelToInterpreterMap { get; private set; } = new();

    public Enumeration Enumeration { get; set; }

    private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(FirmwareTracker));

    public bool Initialize()
    {
        if (Enumeration is null  || !Enumeration.Label.Any() || !Enumeration.Value.Any())
        {
            FirmwareTracker.Log.Error("{Type}: Initialization failed. Firmware Tracker is empty", GetType());
            return false;
        }

        if (Enumeration.Value.Count != Enumeration.Label.Count)
        {
            FirmwareTracker.Log.Error(
                "{Type}: Initialization failed. Firmware Tracker model and interpreter counts do not match", GetType());
            return false;
        }

        if (!InitializeMapping())
        {
            FirmwareTracker.Log.Error(
                "{Type}: Initialization failed. Firmware Tracker failed to initialize model to interpreter mapping", GetType());
            return false;
        }

        return true;
    }

    private bool InitializeMapping()
    {
        foreach (var l in Enumeration.Label)
        {
            try
            {
                ModelToInterpreterMap.Add(l.enumValue, l.labelValue);
            }
            catch (Exception e)
            {
                FirmwareTracker.Log.Error(e, "{Type}: Initialization failed. Failed to generate key value pair for mapping", GetType());
                return false;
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

    public static bool Deserialize(string xml, out FirmwareTracker obj, out Exception exception)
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

    public static bool Deserialize(string xml, out FirmwareTracker obj)
    {
        return Deserialize(xml, out obj, out _);
    }

    public static FirmwareTracker Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (FirmwareTracker)Serializer.Deserialize(XmlReader.Create(reader));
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

    public static bool LoadFromFile(string fileName, out FirmwareTracker obj, out Exception exception)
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

    public static bool LoadFromFile(string fileName, out FirmwareTracker obj)
    {
        return LoadFromFile(fileName, out obj, out _);
    }

    public static FirmwareTracker LoadFromFile(string fileName)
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
