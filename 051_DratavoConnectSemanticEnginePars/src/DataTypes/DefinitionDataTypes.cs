using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Serilog;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
    // Value constraints of the connect-definitions schema, used by the semantic model parser
    // (Constraint, Condition, HideDataPoint, FirmwareTracker, DataPoint).

    /// <summary>
    /// Range min..max; bounds are kept as text and parsed against the property type by the users.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class Range
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        [XmlAttribute]
        public string min { get; set; }

        [XmlAttribute]
        public string max { get; set; }

        public bool Initialize()
        {
            if (string.IsNullOrWhiteSpace(min) || string.IsNullOrWhiteSpace(max))
            {
                Log.Error("{Type} Initialization failed. min and max must both be set", GetType());
                return false;
            }

            if (double.TryParse(min, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var low) &&
                double.TryParse(max, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var high) && low > high)
            {
                Log.Error("{Type} Initialization failed. min {Min} is greater than max {Max}", GetType(), min, max);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// List of allowed values, with optional labels (enumValue -> labelValue) and a default.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class Enumeration
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        [XmlElement("Value")]
        public List<string> Value { get; set; } = new List<string>();

        [XmlElement("Label")]
        public List<EnumerationLabel> Label { get; set; } = new List<EnumerationLabel>();

        [XmlAttribute]
        public string defaultValue { get; set; }

        public bool Initialize()
        {
            if (Value == null || Value.Count == 0 || Value.Any(string.IsNullOrWhiteSpace))
            {
                Log.Error("{Type} Initialization failed. Enumeration needs at least one non-empty Value", GetType());
                return false;
            }

            if (Label != null && Label.Any(l => string.IsNullOrWhiteSpace(l.enumValue)))
            {
                Log.Error("{Type} Initialization failed. Label without enumValue", GetType());
                return false;
            }

            return true;
        }
    }

    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class EnumerationLabel
    {
        [XmlAttribute]
        public string enumValue { get; set; }

        [XmlAttribute]
        public string labelValue { get; set; }
    }

    /// <summary>
    /// Tags raised when a data point takes one of the listed values.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class SemanticTags
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        [XmlElement("Enumeration")]
        public List<SemanticTagsEnumeration> Items { get; set; } = new List<SemanticTagsEnumeration>();

        public bool Initialize()
        {
            if (Items == null || Items.Count == 0 || Items.Any(i => i.Value == null || i.Value.Count == 0))
            {
                Log.Error("{Type} Initialization failed. Each tag needs at least one Value", GetType());
                return false;
            }

            // A value may carry one tag only.
            var values = Items.SelectMany(i => i.Value).ToList();
            if (values.Distinct().Count() != values.Count)
            {
                Log.Error("{Type} Initialization failed. A value is tagged more than once", GetType());
                return false;
            }

            return true;
        }
    }

    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class SemanticTagsEnumeration
    {
        [XmlElement("Value")]
        public List<string> Value { get; set; } = new List<string>();

        [XmlAttribute]
        public SemanticTag semanticTag { get; set; }
    }

    /// <summary>
    /// Constant values of a data point, each applied when its expression holds for the device type.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class ConditionalConstantValue
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        [XmlElement("ValueCondition")]
        public List<ConditionalConstantValueValueCondition> ValueCondition { get; set; } = new List<ConditionalConstantValueValueCondition>();

        public bool Initialize()
        {
            if (ValueCondition == null || ValueCondition.Count == 0)
            {
                Log.Error("{Type} Initialization failed. No ValueCondition", GetType());
                return false;
            }

            if (ValueCondition.Any(v => string.IsNullOrWhiteSpace(v.expression)))
            {
                Log.Error("{Type} Initialization failed. ValueCondition needs an expression", GetType());
                return false;
            }

            return true;
        }
    }

    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class ConditionalConstantValueValueCondition
    {
        [XmlAttribute]
        public string expression { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
