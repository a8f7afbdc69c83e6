namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.SemanticEngine.Models.Data;

/// <summary>
/// A field of a message that carries the value of a semantic property (data point).
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.OptIn)]
public class DataPointReference
{
    private List<PropertyMapping> propertyMappingField;
    private string idField;
    private string pathField;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    [XmlElementAttribute("PropertyMapping")]
    public List<PropertyMapping> PropertyMapping
    {
        get => propertyMappingField;
        set => propertyMappingField = value;
    }

    /// <summary>
    /// The field's name in the message.
    /// </summary>
    [XmlAttributeAttribute()]
    public string id
    {
        get => idField;
        set => idField = value;
    }

    /// <summary>
    /// The id of the semantic property.
    /// </summary>
    [XmlAttributeAttribute()]
    public string path
    {
        get => pathField;
        set => pathField = value;
    }

    [XmlIgnore]
    public ISemanticProperty Reference { get; private set; }

    [XmlIgnore]
    public IDataType DataType => Reference?.DataType;

    public bool Initialize(IDomain domain)
    {
        if (!id.Exists("id") || !id.IsValidSegmentId() || !path.Exists("path"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id or path is missing or invalid in DataPointReference", GetType(), id);
            return false;
        }

        if (!domain.TryGetSemanticProperty(path, out var property))
        {
            Log.Error("{Type}:{Id} Initialization failed. Semantic property:{Path} not found", GetType(), id, path);
            return false;
        }

        if (PropertyMapping != null && !PropertyMapping.All(item => item.Initialize()))
        {
            Log.Error("{Type}:{Id} Initialization failed. PropertyMapping could not be initialized", GetType(), id);
            return false;
        }

        Reference = property;
        return true;
    }

    public bool Validate(IDomain domain, string deviceId)
    {
        if (domain.IsValidSpecificDeviceProperty(deviceId, path))
            return true;

        Log.Error("Invalid property:{Path} of message field:{Id} for device:{DeviceId}", path, id, deviceId);
        return false;
    }
}
