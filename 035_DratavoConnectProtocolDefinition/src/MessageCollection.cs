namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using Newtonsoft.Json;
using Serilog;
using System.Linq;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
[XmlRootAttribute("Object", Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[JsonObject(MemberSerialization.OptIn)]
public class MessageCollection
{
    private List<Segment> segmentField;
    private List<MessageCollection> objectField;
    private List<DataPointReference> dataPointReferenceField;
    private string idField;
    private static XmlSerializer serializer;

    private readonly Dictionary<string, Segment> segments = [];
    private readonly Dictionary<string, MessageCollection> objects = [];
    private readonly Dictionary<string, DataPointReference> datapoints = [];
    [JsonIgnore] private readonly List<string> deviceVerificationCache = [];
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    [XmlIgnore]
    public IReadOnlyDictionary<string, Segment> Segments => segments;

    [XmlIgnore]
    public IReadOnlyDictionary<string, MessageCollection> Objects => objects;

    [XmlIgnore]
    public IReadOnlyDictionary<string, DataPointReference> Datapoints => datapoints;

    public bool Initialize(IDomain domain)
    {
        //This function should never return true before validating conditions of existence and nullability.

        if (!id.Exists("id"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id property does not exist in MessageCollection", GetType(), id);
            return false;
        }

        if (!id.IsValidRestrictedId())
        {
            Log.Error("{Type}:{Id} Initialization failed. Id Validation failed", GetType(), id);
            return false;
        }

        if (!IsSegmentInitialized())
        {
            Log.Error("{Type}:{Id} Initialization failed. Segment could not be initialized", GetType(), id);
            return false;
        }

        if (!IsObjectInitialized(domain))
        {
            Log.Error("{Type}:{Id} Initialization failed. Object could not be initialized", GetType(), id);
            return false;
        }

        if (!IsDataPointInitialized(domain))
        {
            Log.Error("{Type}:{Id} Initialization failed. Datapoint reference could not be initialized", GetType(), id);
            return false;
        }

        return true;
    }

    private bool IsSegmentInitialized()
    {
        if (Segment == null)
            return true;

        if (!Segment.All(item => item.Initialize()))
            return false;
        if (!segments.TryAddItems(Segment, "id"))
            return false;

        return true;
    }

    private bool IsObjectInitialized(IDomain domain)
    {
        if (Object == null)
            return true;

        if (!Object.All(item => item.Initialize(domain)))
            return false;
        if (!objects.TryAddItems(Object, "id"))
            return false;

        return true;
    }

    private bool IsDataPointInitialized(IDomain domain)
    {
        if (DataPointReference == null)
            return true;

        if (!DataPointReference.All(item => item.Initialize(domain)))
            return false;
        if (!datapoints.TryAddItems(DataPointReference, "id"))
            return false;

        return true;
    }

    public bool Validate(IDomain domain, string? deviceId)
    {
        if (deviceVerificationCache.Contains(deviceId))
            return true;

        if (deviceId == null)
        {
            if (DataPointReference?.Count is not (0 or null))
            {
                Log.Error("Invalid protocol message:\"{Id}\". Message should not include properties.", id);
                return false;
            }

            deviceVerificationCache.Add(null);
            return true;
        }

        if (DataPointReference != null && !DataPointReference.All(b => b.Validate(domain, deviceId)))
            return false;

        deviceVerificationCache.Add(deviceId);
        return true;
    }

    /// <remarks/>
    [XmlElementAttribute("Segment")]
    public List<Segment> Segment
    {
        get
        {
            return segmentField;
        }

        set
        {
            segmentField = value;
        }
    }

    /// <remarks/>
    [XmlElementAttribute("Object")]
    public List<MessageCollection> Object
    {
        get
        {
            return objectField;
        }

        set
        {
            objectField = value;
        }
    }

    /// <remarks/>
    [XmlElementAttribute("DataPointReference")]
    public List<DataPointReference> DataPointReference
    {
        get
        {
            return dataPointReferenceField;
        }

        set
        {
            dataPointReferenceField = value;
        }
    }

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
    private static XmlSerializer Serializer
    {
        get
        {
            if (serializer == null)
            {
                serializer = new XmlSerializer(typeof(MessageCollection));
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
    public static bool Deserialize(string xml, out MessageCollection? obj, out System.Exception? exception)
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
    public static bool Deserialize(string xml, out MessageCollection? obj)
    {
            Exception? exception = default;
            return Deserialize(xml, out obj, out exception);
    }

    /// <remarks/>
    public static MessageCollection Deserialize(string xml)
    {
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return ((MessageCollection)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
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
    public static bool LoadFromFile(string fileName, out MessageCollection obj, out System.Exception exception)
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
    public static bool LoadFromFile(string fileName, out MessageCollection obj)
    {
            System.Exception? exception = default;
            return LoadFromFile(fileName, out obj, out exception);
    }

    /// <remarks/>
    public static MessageCollection LoadFromFile(string fileName)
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
