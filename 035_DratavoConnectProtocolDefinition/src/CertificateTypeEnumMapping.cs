namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.IO;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
public class CertificateTypeEnumMapping
{
    private CertificateType connectValueField;
    private string deviceValueField;
    private static System.Xml.Serialization.XmlSerializer serializer;

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public CertificateType connectValue
    {
        get
        {
            return connectValueField;
        }

        set
        {
            connectValueField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string deviceValue
    {
        get
        {
            return deviceValueField;
        }

        set
        {
            deviceValueField = value;
        }
    }

    /// <remarks/>
    private static System.Xml.Serialization.XmlSerializer Serializer
    {
        get
        {
            if ((serializer == null))
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(CertificateTypeEnumMapping));
            }

            return serializer;
        }
    }

    /// <remarks/>
    public virtual string Serialize()
    {
        System.IO.StreamReader reader = null;
        System.IO.MemoryStream memoryStream = null;

        try
        {
            memoryStream = new System.IO.MemoryStream();
            Serializer.Serialize(memoryStream, this);
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            reader = new System.IO.StreamReader(memoryStream);
            return reader.ReadToEnd();
        }
        finally
        {
            if ((reader != null))
            {
                reader.Dispose();
            }
            if ((memoryStream != null))
            {
                memoryStream.Dispose();
            }
        }
    }

    /// <remarks/>
    public static bool Deserialize(string xml, out CertificateTypeEnumMapping? obj, out System.Exception? exception)
    {
        exception = default;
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
    public static bool Deserialize(string xml, out CertificateTypeEnumMapping? obj)
    {
        Exception? exception = default;
        return Deserialize(xml, out obj, out exception);
    }

    /// <remarks/>
    public static CertificateTypeEnumMapping Deserialize(string xml)
    {
        System.IO.StringReader stringReader = null;
        try
        {
            stringReader = new System.IO.StringReader(xml);
            return ((CertificateTypeEnumMapping)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
        }
        finally
        {
            if ((stringReader != null))
            {
                stringReader.Dispose();
            }
        }
    }

    /// <remarks/>
    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
        exception = default;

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
        System.IO.StreamWriter streamWriter = null;
        try
        {
            string xmlString = Serialize();
            System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
            streamWriter = xmlFile.CreateText();
            streamWriter.WriteLine(xmlString);
            streamWriter.Close();
        }
        finally
        {
            if ((streamWriter != null))
            {
                streamWriter.Dispose();
            }
        }
    }

    /// <remarks/>
    public static bool LoadFromFile(string fileName, out CertificateTypeEnumMapping? obj, out System.Exception? exception)
    {
        exception = default;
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
    public static bool LoadFromFile(string fileName, out CertificateTypeEnumMapping obj)
    {
        Exception? exception = default;
        return LoadFromFile(fileName, out obj, out exception);
    }

    /// <remarks/>
    public static CertificateTypeEnumMapping LoadFromFile(string fileName)
    {
        System.IO.FileStream file = null;
        System.IO.StreamReader sr = null;
        try
        {
            file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            sr = new System.IO.StreamReader(file);
            string xmlString = sr.ReadToEnd();
            sr.Close();
            file.Close();

            return Deserialize(xmlString);
        }
        finally
        {
            if ((file != null))
            {
                file.Dispose();
            }
            if ((sr != null))
            {
                sr.Dispose();
            }
        }
    }
}
