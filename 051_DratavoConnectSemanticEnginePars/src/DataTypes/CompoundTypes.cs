using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.Common.Definitions.DataTypes;

public class CompoundTypeArray : CompoundType
{
    private List<CompoundType> Values = new List<CompoundType>();

    protected override void SetProperty(string property, string value)
    {
    }

    public override bool GetPropertyType(string property, out PropertyType propertyType)
    {
        propertyType = PropertyType.@null;
        return true;
    }

    public void Add(CompoundType compoundType)
    {
        Values.Add(compoundType);
    }

    public override string ToJson()
    {
        var serializedValues = new JsonArray();
        Values.ForEach(value => serializedValues.Add(value.ToJsonObject()));
        return serializedValues.ToJsonString();
    }
}

[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[Serializable]
[DesignerCategory("code")]
[GeneratedCode("System.Xml", "4.8.4084.0")]
public class Constraint
{
    private object itemField;
    [XmlIgnore] public Range Range { get; set; } = null;
    [XmlIgnore] public Enumeration Enumeration { get; set; } = null;

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    [XmlElement(ElementName = "Enumeration", Type = typeof(Enumeration))]
    [XmlElement(ElementName = "Range", Type = typeof(Range))]
    public object Item
    {
        get => itemField;
        set => itemField = value;
    }
    
    public bool Initialize()
    {
        if (!PropertyHelper.Exists(Item, nameof(Item)))
        {
            Log.Error("{Type} Initialization failed. Item property does not exist in Constraint", this.GetType());
            return false;
        }

        if (!InitStructs())
        {
            Log.Error("{Type} Initialization failed.", this.GetType());
            return false;
        }

        if (!EvaluateRangeEnumerationCondition())
        {
            Log.Error("{Type} Initialization failed. Range or Enumeration could not be initialized", GetType());
            return false;
        }

        return true;
    }
    
    private bool EvaluateRangeEnumerationCondition()
    {
        if (Range != null && Range.Initialize())
            return true;
        if (Enumeration != null && Enumeration.Initialize())
            return true;

        return false;
    }
    
    private bool InitStructs()
    {
        Range = null;
        Enumeration = null;

        if (Item is Range range)
        {
            Range = range;
        }
        else if (Item is Enumeration enumeration)
        {
            Enumeration = enumeration;
        }
        else
        {
            Log.Error("{Type} : item of unknown type", this.GetType());
            return false;
        }

        return true;
    }
    
    private static XmlSerializer serializer;

    private static System.Xml.Serialization.XmlSerializer Serializer
    {
        get
        {
            serializer ??= new XmlSerializer(typeof(Constraint));
            return serializer;
        }
    }

    public virtual string Serialize()
    {
        StreamReader streamReader = null;
        MemoryStream memoryStream = null;
        try
        {
            memoryStream = new MemoryStream();
            Serializer.Serialize((Stream)memoryStream, (object)this);
            memoryStream.Seek(0L, SeekOrigin.Begin);
            streamReader = new StreamReader((Stream)memoryStream);
            return streamReader.ReadToEnd();
        }
        finally
        {
            if (streamReader != null)
                streamReader.Dispose();
            if (memoryStream != null)
                memoryStream.Dispose();
        }
    }

    public static bool Deserialize(string xml, out Constraint obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = Deserialize(xml);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool Deserialize(string xml, out Constraint obj)
    {
        System.Exception exception = null;
        return Deserialize(xml, out obj, out exception);
    }

    public static Constraint Deserialize(string xml)
    {
        StringReader stringReader = null;
        try
        {
            stringReader = new StringReader(xml);
            return (Constraint)Serializer.Deserialize(XmlReader.Create((TextReader)stringReader));
        }
        finally
        {
            if (stringReader != null)
                stringReader.Dispose();
        }
    }

    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
        exception = null;
        try
        {
            SaveToFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public virtual void SaveToFile(string fileName)
    {
        StreamWriter streamWriter = null;
        try
        {
            var xmlString = Serialize();
            var fileInfo = new System.IO.FileInfo(fileName);
            streamWriter = fileInfo.CreateText();
            streamWriter.WriteLine(xmlString);
            streamWriter.Close();
        }
        finally
        {
            if (streamWriter != null)
                streamWriter.Dispose();
        }
    }

    public static bool LoadFromFile(string fileName, out Constraint obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = LoadFromFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool LoadFromFile(string fileName, out Constraint obj)
    {
        System.Exception exception = null;
        return LoadFromFile(fileName, out obj, out exception);
    }

    public static Constraint LoadFromFile(string fileName)
    {
        FileStream fileStream = null;
        StreamReader streamReader = null;
        try
        {
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            streamReader = new StreamReader(fileStream);
            var xmlString = streamReader.ReadToEnd();
            streamReader.Close();
            fileStream.Close();

            return Deserialize(xmlString);
        }
        finally
        {
            if (fileStream != null)
                fileStream.Dispose();
            if (streamReader != null)
                streamReader.Dispose();
        }
    }
}

[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[Serializable]
[DesignerCategory("code")]
[GeneratedCode("System.Xml", "4.8.4084.0")]
public class Condition
{
    private object itemField;

    private string expressionField;

    [XmlIgnore] public Range Range { get; set; } = null;

    [XmlIgnore] public Enumeration Enumeration { get; set; } = null;
    
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
    
    public bool Initialize()
    {
        if (!PropertyHelper.Exists(expression, nameof(expression)))
        {
            Log.Error("{Type} Initialization failed. expression does not exist in Condition", GetType());
            return false;
        }
        
        if (!PropertyHelper.Exists(Item, nameof(Item)))
        {
            Log.Error("{Type} Initialization failed. Item property does not exist in Condition", this.GetType());
            return false;
        }

        if (!InitStructs())
        {
            Log.Error("{Type} Initialization failed.", this.GetType());
            return false;
        }

        if (!EvaluateRangeEnumerationCondition())
        {
            Log.Error("{Type} Initialization failed. Range or Enumeration could not be initialized", this.GetType());
            return false;
        }

        return true;
    }

    public bool ValidateRangeEnumerationBounds(object item)
    {
        if (Range != null)
            return ValidateRange(item);
        if (Enumeration != null)
            return ValidateEnumeration(item);

        Log.Error("{Type} No Range or Enumeration condition defined", GetType());
        return false;
    }

    private bool ValidateRange(object item)
    {
        var itemRange = item as Range;
        if (itemRange == null)
        {
            Log.Error("{Type} Initialization failed. Item is not a Range", this.GetType());
            return false;
        }

        if (!(double.TryParse(Range.min, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cMin) &&
              double.TryParse(Range.max, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cMax) &&
              double.TryParse(itemRange.min, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var iMin) && 
              double.TryParse(itemRange.max, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var iMax)))
        {
            Log.Error("{Type} Failed to parse one or more range bounds: Cond[{RangeMin}-{RangeMax}], Item[{ItemMin}-{ItemMax}]", GetType(), Range.min, Range.max, itemRange.min, itemRange.max);
            return false;
        }

        if (cMin > cMax || iMin > iMax)
        {
            Log.Error("{Type} Invalid bound ordering: CondMin({CondMin})>{CondMax} or ItemMin({ItemMin})>{ItemMax}", GetType(), cMin, cMax, iMin, iMax);
            return false;
        }

        var isValid = cMin >= iMin && cMax <= iMax;
        if (!isValid)
            Log.Error("{Type} Range condition ({CondMin}-{CondMax}) exceeds item range ({ItemMin}-{ItemMax})", GetType(), cMin, cMax, iMin, iMax);
        return isValid;
    }

    private bool ValidateEnumeration(object item)
    {
        var itemEnum = item as Enumeration;
        if (itemEnum == null)
        {
            Log.Error("{Type} Initialization failed. Item is not an Enumeration", this.GetType());
            return false;
        }

        if (Enumeration.Value == null || Enumeration.Value.Count == 0)
        {
            Log.Error("{Type} Enumeration condition is empty", GetType());
            return false;
        }

        var allowed = new HashSet<string>(itemEnum.Value ?? Enumerable.Empty<string>());
        var missing = Enumeration.Value.Where(v => !allowed.Contains(v)).ToList();
        if (missing.Count > 0)
        {
            Log.Error("{Type} Enumeration condition contains unsupported values: {Missing}", GetType(), string.Join(", ", missing));
            return false;
        }

        return true;
    }

    private bool EvaluateRangeEnumerationCondition()
    {
        if (Range != null && Range.Initialize())
            return true;
        if (Enumeration != null && Enumeration.Initialize())
            return true;

        return false;
    }
    
    private bool InitStructs()
    {
        Range = null;
        Enumeration = null;

        if (Item is Range range)
        {
            Range = range;
        }
        else if (Item is Enumeration enumeration)
        {
            Enumeration = enumeration;
        }
        else
        {
            Log.Error("{Type} : item of unknown type", this.GetType());
            return false;
        }

        return true;
    }

    [XmlElement("Range", typeof(Range))]
    [XmlElement("Enumeration", typeof(Enumeration))]
    public object Item
    {
        get => itemField;
        set => itemField = value;
    }
    
    [XmlAttribute]
    public string expression
    {
        get => expressionField;
        set => expressionField = value;
    }
    
    private static XmlSerializer serializer;

    private static System.Xml.Serialization.XmlSerializer Serializer
    {
        get
        {
            serializer ??= new XmlSerializer(typeof(Condition));
            return serializer;
        }
    }

    public virtual string Serialize()
    {
        StreamReader streamReader = null;
        MemoryStream memoryStream = null;
        try
        {
            memoryStream = new MemoryStream();
            Serializer.Serialize((Stream)memoryStream, (object)this);
            memoryStream.Seek(0L, SeekOrigin.Begin);
            streamReader = new StreamReader((Stream)memoryStream);
            return streamReader.ReadToEnd();
        }
        finally
        {
            if (streamReader != null)
                streamReader.Dispose();
            if (memoryStream != null)
                memoryStream.Dispose();
        }
    }

    public static bool Deserialize(string xml, out Condition obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = Deserialize(xml);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool Deserialize(string xml, out Condition obj)
    {
        System.Exception exception = null;
        return Deserialize(xml, out obj, out exception);
    }

    public static Condition Deserialize(string xml)
    {
        StringReader stringReader = null;
        try
        {
            stringReader = new StringReader(xml);
            return (Condition)Serializer.Deserialize(XmlReader.Create((TextReader)stringReader));
        }
        finally
        {
            if (stringReader != null)
                stringReader.Dispose();
        }
    }

    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
        exception = null;
        try
        {
            SaveToFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public virtual void SaveToFile(string fileName)
    {
        StreamWriter streamWriter = null;
        try
        {
            var xmlString = Serialize();
            var fileInfo = new System.IO.FileInfo(fileName);
            streamWriter = fileInfo.CreateText();
            streamWriter.WriteLine(xmlString);
            streamWriter.Close();
        }
        finally
        {
            if (streamWriter != null)
                streamWriter.Dispose();
        }
    }

    public static bool LoadFromFile(string fileName, out Condition obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = LoadFromFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool LoadFromFile(string fileName, out Condition obj)
    {
        System.Exception exception = null;
        return LoadFromFile(fileName, out obj, out exception);
    }

    public static Condition LoadFromFile(string fileName)
    {
        FileStream fileStream = null;
        StreamReader streamReader = null;
        try
        {
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            streamReader = new StreamReader(fileStream);
            var xmlString = streamReader.ReadToEnd();
            streamReader.Close();
            fileStream.Close();

            return Deserialize(xmlString);
        }
        finally
        {
            if (fileStream != null)
                fileStream.Dispose();
            if (streamReader != null)
                streamReader.Dispose();
        }
    }
}

[XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
[XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[Serializable]
[DesignerCategory("code")]
[GeneratedCode("System.Xml", "4.8.4084.0")]
public class ConditionalConstraint
{
    private System.Collections.Generic.List<Condition> conditionField;
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
    
    public bool Initialize()
    {
        if (!PropertyHelper.Exists(Condition, nameof(Condition)))
        {
            Log.Error("Initialization failed {Type}. Condition property does not exist in ConditionalConstraint", GetType());
            return false;
        }

        if (Condition.Count < 1)
        {
            Log.Error("Initialization failed {Type}. Condition count is < 1", GetType());
            return false;
        }

        foreach (var condition in this.Condition)
        {
            if (!condition.Initialize())
                return false;
        }

        return true;
    }

    public bool ValidateConstraint(object item)
    {
        return this.Condition.All(x => x.ValidateRangeEnumerationBounds(item));
    }
    
    [XmlElement("Condition")]
    public System.Collections.Generic.List<Condition> Condition {
        get => conditionField;
        set => conditionField = value;
    }

    private static XmlSerializer serializer;

    private static System.Xml.Serialization.XmlSerializer Serializer
    {
        get
        {
            serializer ??= new XmlSerializer(typeof(ConditionalConstraint));
            return serializer;
        }
    }

    public virtual string Serialize()
    {
        StreamReader streamReader = null;
        MemoryStream memoryStream = null;
        try
        {
            memoryStream = new MemoryStream();
            Serializer.Serialize((Stream)memoryStream, (object)this);
            memoryStream.Seek(0L, SeekOrigin.Begin);
            streamReader = new StreamReader((Stream)memoryStream);
            return streamReader.ReadToEnd();
        }
        finally
        {
            if (streamReader != null)
                streamReader.Dispose();
            if (memoryStream != null)
                memoryStream.Dispose();
        }
    }

    public static bool Deserialize(string xml, out ConditionalConstraint obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = Deserialize(xml);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool Deserialize(string xml, out ConditionalConstraint obj)
    {
        System.Exception exception = null;
        return Deserialize(xml, out obj, out exception);
    }

    public static ConditionalConstraint Deserialize(string xml)
    {
        StringReader stringReader = null;
        try
        {
            stringReader = new StringReader(xml);
            return (ConditionalConstraint)Serializer.Deserialize(XmlReader.Create((TextReader)stringReader));
        }
        finally
        {
            if (stringReader != null)
                stringReader.Dispose();
        }
    }

    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
        exception = null;
        try
        {
            SaveToFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public virtual void SaveToFile(string fileName)
    {
        StreamWriter streamWriter = null;
        try
        {
            var xmlString = Serialize();
            var fileInfo = new System.IO.FileInfo(fileName);
            streamWriter = fileInfo.CreateText();
            streamWriter.WriteLine(xmlString);
            streamWriter.Close();
        }
        finally
        {
            if (streamWriter != null)
                streamWriter.Dispose();
        }
    }

    public static bool LoadFromFile(string fileName, out ConditionalConstraint obj, out System.Exception exception)
    {
        exception = null;
        obj = null;
        try
        {
            obj = LoadFromFile(fileName);
            return true;
        }
        catch (System.Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    public static bool LoadFromFile(string fileName, out ConditionalConstraint obj)
    {
        System.Exception exception = null;
        return LoadFromFile(fileName, out obj, out exception);
    }

    public static ConditionalConstraint LoadFromFile(string fileName)
    {
        FileStream fileStream = null;
        StreamReader streamReader = null;
        try
        {
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            streamReader = new StreamReader(fileStream);
            var xmlString = streamReader.ReadToEnd();
            streamReader.Close();
            fileStream.Close();

            return Deserialize(xmlString);
        }
        finally
        {
            if (fileStream != null)
                fileStream.Dispose();
            if (streamReader != null)
                streamReader.Dispose();
        }
    }
}
