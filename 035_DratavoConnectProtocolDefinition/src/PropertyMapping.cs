namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Newtonsoft.Json;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[JsonObject(MemberSerialization.OptIn)]
public class PropertyMapping
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private Dictionary<string, CertificateType>? certificateTypeEnumMappingDict = null;
    private string idField;
    private string propertyField;
    private MappingType mappingTypeField;
    private CertificateProperty certificatePropertyField;
    private static XmlSerializer serializer;

    [XmlIgnore]
    public Dictionary<string, CertificateType> CertificateTypeEnumMappingDict =>
        certificateTypeEnumMappingDict ?? throw new NullReferenceException("PropertyMapping:" + id + " should be initialised before accessing.");
    
    public bool Initialize()
    {
        if (!id.Exists("id"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id property does not exist in PropertyMapping", GetType(), id);
            return false;
        }

        if (!id.IsValidSegmentId())
        {
            Log.Error("{Type}:{Id} Initialization failed. Segment Id invalid", GetType(), id);
            return false;
        }

        certificateTypeEnumMappingDict ??= new Dictionary<string, CertificateType>();

        if (CertificateTypeEnumMappings?.Count > 0)
        {
            foreach (CertificateTypeEnumMapping k in CertificateTypeEnumMappings)
            {
                certificateTypeEnumMappingDict.TryAdd(k.deviceValue, k.connectValue);
            }
        }

        return true;
    }

    /// <remarks/>
    [XmlArray("CertificateTypeEnumMappings")]
    [XmlArrayItem("CertificateTypeEnumMapping", IsNullable = false)]
    public List<CertificateTypeEnumMapping>? CertificateTypeEnumMappings
    {
        get; set;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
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
    public string property
    {
        get
        {
            return propertyField;
        }
        set
        {
            propertyField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public MappingType mappingType
    {
        get
        {
            return mappingTypeField;
        }
        set
        {
            mappingTypeField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public CertificateProperty certificateProperty
    {
        get
        {
            return certificatePropertyField;
        }
        set
        {
            certificatePropertyField = value;
        }
    }

    /// <remarks/>
    private static XmlSerializer Serializer
    {
        get
        {
            if (serializer == null)
            {
                serializer = new XmlSerializer(typeof(PropertyMapping));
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
    public static bool Deserialize(string xml, out PropertyMapping? obj, out System.Exception? exception)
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
    public static bool Deserialize(string xml, out PropertyMapping? obj)
    {
            Exception? exception = default;
            return Deserialize(xml, out obj, out exception);
    }

    /// <remarks/>
    public static PropertyMapping Deserialize(string xml)
    {
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return ((PropertyMapping)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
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
    public static bool LoadFromFile(string fileName, out PropertyMapping obj, out System.Exception exception)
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
    public static bool LoadFromFile(string fileName, out PropertyMapping obj)
    {
            System.Exception? exception = default;
            return LoadFromFile(fileName, out obj, out exception);
    }

    /// <remarks/>
    public static PropertyMapping LoadFromFile(string fileName)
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
}
