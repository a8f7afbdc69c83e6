namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[JsonObject(MemberSerialization.OptIn)]
public class NumericCase
{
    private BlockAction blockActionField;
    private NumericComparator comparatorField;
    private decimal valueField;
    private static XmlSerializer serializer;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <remarks/>
    public BlockAction BlockAction
    {
        get
        {
            return blockActionField;
        }
        set
        {
            blockActionField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public NumericComparator comparator
    {
        get
        {
            return comparatorField;
        }
        set
        {
            comparatorField = value;
        }
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public decimal value
    {
        get
        {
            return valueField;
        }
        set
        {
            valueField = value;
        }
    }

    /// <remarks/>
    private static XmlSerializer Serializer
    {
        get
        {
            if (serializer == null)
            {
                serializer = new XmlSerializer(typeof(NumericCase));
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
    public static bool Deserialize(string xml, out NumericCase? obj, out System.Exception? exception)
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
    public static bool Deserialize(string xml, out NumericCase? obj)
    {
            Exception? exception = default;
            return Deserialize(xml, out obj, out exception);
    }

    /// <remarks/>
    public static NumericCase Deserialize(string xml)
    {
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return ((NumericCase)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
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
    public static bool LoadFromFile(string fileName, out NumericCase obj, out System.Exception exception)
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
    public static bool LoadFromFile(string fileName, out NumericCase obj)
    {
            System.Exception? exception = default;
            return LoadFromFile(fileName, out obj, out exception);
    }

    /// <remarks/>
    public static NumericCase LoadFromFile(string fileName)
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

    public bool Initialize(Transaction transaction)
    {
        if (!value.Exists("value"))
        {
            Log.Error("{Type}: Initialization failed. Value property does not exist in NumericCase", GetType());
            return false;
        }

        if (!comparator.Exists("comparator"))
        {
            Log.Error("{Type}: Initialization failed. Comparator property does not exist in NumericCase", GetType());
            return false;
        }

        if (!BlockAction.Exists("BlockAction"))
        {
            Log.Error("{Type}: Initialization failed. BlockAction property does not exist in NumericCase", GetType());
            return false;
        }

        if (!BlockAction.Initialize(transaction))
        {
            Log.Error("{Type}: Initialization failed. BlockAction could not be initialized", GetType());
            return false;
        }

        return true;
    }
}
