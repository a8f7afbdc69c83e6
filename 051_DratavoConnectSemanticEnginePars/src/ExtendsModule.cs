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
public class ExtendsModule
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static XmlSerializer serializer;

    [XmlIgnore]
    public ModuleDef ExtendsFrom { get; private set; }

    [XmlAttribute(DataType = "IDREF")]
    public string domain { get; set; }

    [XmlAttribute(DataType = "IDREF")]
    public string id { get; set; }

    private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(ExtendsModule));

    public bool Initialize(Domain rootDomain)
    {
        if (!PropertyHelper.Exists(domain, nameof(domain)))
        {
            ExtendsModule.Log.Error(
                "{Type} with domain {Domain} and id {Id}: Initialization failed. Domain property does not exist in ExtendsFrom", GetType(), domain, id);
            return false;
        }

        if (string.IsNullOrWhiteSpace(domain))
        {
            ExtendsModule.Log.Error(
                "{Type} with domain {Domain} and id {Id}: Initialization failed. Domain is null", GetType(), domain, id);
            return false;
        }

        if (!PropertyHelper.Exists(id, nameof(id)))
        {
            ExtendsModule.Log.Error(
                "{Type} with domain {Domain} and id {Id}: Initialization failed. Id property does not exist in ExtendsFrom", GetType(), domain, id);
            return false;
        }

        if (!PropertyHelper.IsValidRestrictedId(id, false))
        {
            ExtendsModule.Log.Error(
                "{Type} with domain {Domain} and id {Id}: Initialization failed. Validation failed for Id property", GetType(), domain, id);
            return false;
        }

        if (!rootDomain.GetModule(domain, id, out var module))
        {
            ExtendsModule.Log.Error(
                "{Type} with domain {Domain} and id {Id}: Initialization failed. Could not get module", GetType(), domain, id);
            return false;
        }

        ExtendsFrom = module;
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

    public static bool Deserialize(string xml, out ExtendsModule obj, out Exception exception)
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

    public static bool Deserialize(string xml, out ExtendsModule obj)
    {
        return Deserialize(xml, out obj, out _);
    }

    public static ExtendsModule Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (ExtendsModule)Serializer.Deserialize(XmlReader.Create(reader));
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

    public static bool LoadFromFile(string fileName, out ExtendsModule obj, out Exception exception)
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

    public static bool LoadFromFile(string fileName, out ExtendsModule obj)
    {
        return LoadFromFile(fileName, out obj, out _);
    }

    public static ExtendsModule LoadFromFile(string fileName)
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
