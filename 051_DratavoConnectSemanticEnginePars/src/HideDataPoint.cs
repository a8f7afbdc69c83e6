using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Range = Dratavo.Connect.Common.Definitions.DataTypes.Range;

namespace Dratavo.Connect.SemanticEngine.Parser;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
public class HideDataPoint
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static XmlSerializer serializer;

    [XmlIgnore]
    public bool? BooleanValue { get; set; } = null!;

    [XmlIgnore]
    public Range Range { get; set; } = null!;

    [XmlIgnore]
    public Enumeration Enumeration { get; set; } = null!;

    [XmlElement("BooleanValue", typeof(bool))]
    [XmlElement("Enumeration", typeof(Enumeration))]
    [XmlElement("Range", typeof(Range))]
    public object Item { get; set; }

    [XmlAttribute(DataType = "IDREF")]
    public string dataPointId { get; set; }

    private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(HideDataPoint));

    public bool Initialize()
    {
        if (!PropertyHelper.Exists(dataPointId, nameof(dataPointId)))
        {
            HideDataPoint.Log.Error("{Type} Initialization failed. dataPointId property does not exist", GetType());
            return false;
        }

        // A HideDataPoint is incomplete if it has no dataPointId
        if (string.IsNullOrWhiteSpace(dataPointId))
        {
            HideDataPoint.Log.Error("{Type} Initialization failed. dataPointId is null in Hide", GetType());
            return false;
        }

        if (!PropertyHelper.Exists(Item, nameof(Item)))
        {
            HideDataPoint.Log.Error("{Type} Initialization failed.  Item property does not exist", GetType());
            return false;
        }


        if (!InitStructure())
        {
            HideDataPoint.Log.Error("{Type} Initialization failed.  Item property have invalid type", GetType());
            return false;
        }


        if (!EvaluateRangeEnumerationCondition())
        {
            HideDataPoint.Log.Error("{Type} Initialization failed. Range or Enumeration could not be initialized", GetType());
            return false;
        }

        return true;
    }

    private bool EvaluateRangeEnumerationCondition()
    {
        if (Range is not null)
        {
            return Range.Initialize();
        }

        if (Enumeration is not null)
        {
            return Enumeration.Initialize();
        } //If both Range and Enumeration are null should pass as dp is visible.

        return true;
    }

    private bool InitStructure()
    {
        // start with clean slate: only one Item must be set
        BooleanValue = null;
        Range = null!;
        Enumeration = null!;

        switch (Item)
        {
            case bool b:
                BooleanValue = b;
                break;
            case Range r:
                Range = r;
                break;
            case Enumeration e:
                Enumeration = e;
                break;
            default:
                HideDataPoint.Log.Error("{Type} : item of unknown type", Item.GetType());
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

    public static bool Deserialize(string xml, out HideDataPoint obj, out Exception exception)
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

    public static bool Deserialize(string xml, out HideDataPoint obj)
    {
        return Deserialize(xml, out obj, out _);
    }

    public static HideDataPoint Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (HideDataPoint)Serializer.Deserialize(XmlReader.Create(reader));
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

    public static bool LoadFromFile(string fileName, out HideDataPoint obj, out Exception exception)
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

    public static bool LoadFromFile(string fileName, out HideDataPoint obj)
    {
        return LoadFromFile(fileName, out obj, out _);
    }

    public static HideDataPoint LoadFromFile(string fileName)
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
