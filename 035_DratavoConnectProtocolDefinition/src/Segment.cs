namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[JsonObject(MemberSerialization.OptIn)]
public class Segment
{
    private string idField;
    private PropertyType typeField;
    private string referenceField;
    private bool isArrayField;
    private bool isArrayFieldSpecified;
    private static XmlSerializer serializer;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    [XmlAttributeAttribute(DataType = "ID")]
    public string id
    {
        get
        {
            return idField;
        }
        set
        {
            idField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public PropertyType type
    {
        get
        {
            return typeField;
        }
        set
        {
            typeField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string reference
    {
        get
        {
            return referenceField;
        }
        set
        {
            referenceField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool isArray
    {
        get
        {
            return isArrayField;
        }
        set
        {
            isArrayField = value;
        }
    }

    /// <remarks/>
    [XmlIgnoreAttribute()]
    public bool isArraySpecified
    {
        get
        {
            return isArrayFieldSpecified;
        }
        set
        {
            isArrayFieldSpecified = value;
        }
    }

    /// <remarks/>
    private static XmlSerializer Serializer
    {
        get
        {
            if (serializer == null)
            {
                serializer = new XmlSerializer(typeof(Segment));
            }

            return serializer;
        }
    }

    /// <remarks/>
    public virtual string Serialize()
    {
            StreamReader reader = null;
            MemoryStream memoryStream = null;

            try
            {
                memoryStream = new MemoryStream();
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(memoryStream);
                return reader.ReadToEnd();
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (memoryStream != null) memoryStream.Dispose();
            }
    }

    /// <remarks/>
    public static bool Deserialize(string xml, out Segment? obj, out System.Exception? exception)
    {
            exception = null;
            obj = default;

            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
    }

    /// <remarks/>
    public static bool Deserialize(string xml, out Segment? obj)
    {
            Exception? exception = default;
            return Deserialize(xml, out obj, out exception);
    }

    /// <remarks/>
    public static Segment Deserialize(string xml)
    {
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return (Segment)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))!;
            }
            finally
            {
                if (stringReader != null) stringReader.Dispose();
            }
    }

    /// <remarks/>
    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
            exception = null;

            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e)
            {
                exception = e;
                return false;
            }
    }

    /// <remarks/>
    public virtual void SaveToFile(string fileName)
    {
            StreamWriter sw = null;
            try
            {
                string xmlString = Serialize();
                FileInfo xmlFile = new FileInfo(fileName);
                sw = xmlFile.CreateText();
                sw.WriteLine(xmlString);
                sw.Close();
            }
            finally
            {
                if (sw != null) sw.Dispose();
            }
    }

    /// <remarks/>
    public static bool LoadFromFile(string fileName, out Segment obj, out System.Exception exception)
    {
            exception = null;
            obj = default;

            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception e)
            {
                exception = e;
                return false;
            }
    }

    /// <remarks/>
    public static bool LoadFromFile(string fileName, out Segment obj)
    {
            System.Exception? exception = default;
            return LoadFromFile(fileName, out obj, out exception);
    }

    /// <remarks/>
    public static Segment LoadFromFile(string fileName)
    {
            FileStream file = null;
            StreamReader sr = null;
            try
            {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xmlString);
            }
            finally
            {
                if (file != null) file.Dispose();
                if (sr != null) sr.Dispose();
            }
    }

    public bool Initialize()
    {
        if (!id.Exists("id"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id property does not exist in Segment", GetType(), id);
            return false;
        }

        if (!id.IsValidSegmentId())
        {
            Log.Error("{Type}:{Id} Initialization failed. Segment Id invalid", GetType(), id);
            return false;
        }

        if (!type.Exists("type"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Type property does not exist in Segment", GetType(), id);
            return false;
        }

        if (!string.IsNullOrWhiteSpace(reference) && !reference.IsValidReferenceId())
        {
            Log.Error("{Type}:{Reference} Initialization failed. Invalid Reference", GetType(), reference);
            return false;
        }

        return true;
    }
}
