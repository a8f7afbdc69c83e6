using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Log = Serilog.Log;

#pragma warning disable 1591

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public class Arg
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        private DataType dataTypeField;
        private Dratavo.Connect.Common.Definitions.DataTypes.Constraint constraintField;
        private Dratavo.Connect.Common.Definitions.DataTypes.ConditionalConstraint conditionalConstraintField;
        private Hide hideField;
        private string nameField;
        private string datapointReferenceField;
        private string hintField;
        private bool optionalField;
        private bool optionalFieldSpecified;
        private bool secretField;
        private bool secretFieldSpecified;
        private string linkField;
        private string semanticTypeField;
        private static XmlSerializer serializer;

        public ArgSemanticType ArgSemanticType { get; set; }

        public List<string> Links { get; set; }

        public bool Initialize()
        {
            if (!InitializeSelfDefinedType())
            {
                Log.Error("{Type} Initialization failed. Initialize Self Defined Type failed", GetType());
                return false;
            }

            if (!PropertyHelper.Exists(name, nameof(Arg.name)))
            {
                Log.Error("{Type} Initialization failed. Name property does not exist in Args", GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error("{Type} Initialization failed. Name is null", GetType());
                return false;
            }

            if (!SetArgSemanticTypeFlags())
            {
                Log.Error("{Type} : Initialization failed. semantic type is not valid", GetType());
                return false;
            }

            if (Hide != null)
            {
                if (!Hide.Initialize())
                {
                    Log.Error("{Type} : {Name} failed to initialize hide.", GetType(), name);
                    return false;
                }

                if (Hide.HideDataPoint != null && Hide.HideDataPoint.Count > 0)
                {
                    Log.Error("{Type} : {Name}: Action argument hides cannot be initalized with datapoint hides, only device type hides.", GetType(), name);
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(link) && !InitializeLink())
            {
                Log.Error("{Type} : {Name} failed to initialize link.", GetType(), name);
                return false;
            }

            return true;
        }

        public bool TryTieActionInputToDataPoint(Dictionary<string, DataPoint> dataPointsMap)
        {
            if (!dataPointsMap.TryGetValue(datapointReference, out var dataPoint))
            {
                Log.Error("Cannot find datapoint {DatapointReference}.", datapointReference);
                return false;
            }

            if (dataPoint.DataType.SimpleType == null)
            {
                Log.Error("Datapoint {DatapointReference} is not a SimpleType datapoint, not supported in action input.", datapointReference);
                return false;
            }

            DataType = dataPoint.DataType;
            Constraint = Constraint ?? dataPoint.DataType.SimpleType.Constraint;

            return true;
        }

        private bool SetArgSemanticTypeFlags()
        {
            if (string.IsNullOrEmpty(semanticType))
            {
                ArgSemanticType = ArgSemanticType.Not_Set;
                return true;
            }

            if (!Enum.TryParse(semanticType, out ArgSemanticType parsed))
            {
                Log.Error("Failed to parse enum value {SemanticType}", semanticType);
                return false;
            }

            ArgSemanticType = parsed;
            return true;
        }

        private bool InitializeLink()
        {
            try
            {
                Links = link.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();

                foreach (var linkEntry in Links)
                {
                    if (!PropertyHelper.Exists(linkEntry, nameof(Arg.link)))
                    {
                        Log.Error("{Type} Initialization failed. Linked argument name {Link} doesn't exist in action", GetType(), linkEntry);
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(linkEntry))
                    {
                        Log.Error("Initializing link: {Type} Initialization failed. Link is empty", GetType());
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse link {Link}: {ExMessage}", link, ex.Message);
                return false;
            }
        }

        private bool InitializeSelfDefinedType()
        {
            // (1) Self-defined DataType - action arg doesn't have a DataPoint referenced, so must have self-defined DataType.
            if (datapointReference == null)
            {
                if (DataType == null)
                {
                    Log.Error("{Type} : {Name} DataType information is not provided.", GetType(), name);
                    return false;
                }

                if (!DataType.Initialize(true))
                {
                    return false;
                }
            }
            // (2) Tie to DataPoint
            else if (DataType != null)
            {
                Log.Error("{Type} : {Name} has DataPoint reference, should not have self-defined DataType information.", GetType(), name);
                return false;
            }

            if (Constraint != null && !Constraint.Initialize()) return false;
            if (ConditionalConstraint != null && !ConditionalConstraint.Initialize()) return false;
            return true;
        }

        public bool ValidateRangeEnumerationBounds()
        {
            if (ConditionalConstraint == null)
            {
                return true;
            }

            if (!ConditionalConstraint.ValidateConstraint(Constraint?.Item))
            {
                Log.Error("{Type} : {Name} failed constraint validation.", GetType(), name);
                return false;
            }

            return true;
        }

        public bool ShouldSerializeDataType()
        {
            return (datapointReference == null);
        }

        public DataType DataType
        {
            get { return dataTypeField; }
            set { dataTypeField = value; }
        }

        public Dratavo.Connect.Common.Definitions.DataTypes.Constraint Constraint
        {
            get { return constraintField; }
            set { constraintField = value; }
        }

        [XmlElementAttribute("ConditionalConstraint")]
        public Dratavo.Connect.Common.Definitions.DataTypes.ConditionalConstraint ConditionalConstraint
        {
            get { return conditionalConstraintField; }
            set { conditionalConstraintField = value; }
        }

        public Hide Hide
        {
            get { return hideField; }
            set { hideField = value; }
        }

        [XmlAttributeAttribute()]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlAttributeAttribute()]
        public string datapointReference
        {
            get { return datapointReferenceField; }
            set { datapointReferenceField = value; }
        }

        [XmlAttributeAttribute()]
        public string hint
        {
            get { return hintField; }
            set { hintField = value; }
        }

        [XmlAttributeAttribute()]
        public bool optional
        {
            get { return optionalField; }
            set { optionalField = value; }
        }

        [XmlIgnoreAttribute()]
        public bool optionalSpecified
        {
            get { return optionalFieldSpecified; }
            set { optionalFieldSpecified = value; }
        }

        [XmlAttributeAttribute()]
        public bool secret
        {
            get { return secretField; }
            set { secretField = value; }
        }

        [XmlIgnoreAttribute()]
        public bool secretSpecified
        {
            get { return secretFieldSpecified; }
            set { secretFieldSpecified = value; }
        }

        [XmlAttributeAttribute()]
        public string link
        {
            get { return linkField; }
            set { linkField = value; }
        }

        [XmlAttributeAttribute()]
        public string semanticType
        {
            get { return semanticTypeField; }
            set { semanticTypeField = value; }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(Arg));
                }
                return serializer;
            }
        }

        public virtual string Serialize()
        {
            using (var memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (var streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string xml, out Arg obj, out Exception exception)
        {
            exception = null;
            obj = null;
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

        public static bool Deserialize(string xml, out Arg obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static Arg Deserialize(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                return (Arg)Serializer.Deserialize(XmlReader.Create(stringReader));
            }
        }

        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            var xml = Serialize();
            var fileInfo = new FileInfo(fileName);
            using (var streamWriter = fileInfo.CreateText())
            {
                streamWriter.WriteLine(xml);
            }
        }

        public static bool LoadFromFile(string fileName, out Arg obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Arg obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static Arg LoadFromFile(string fileName)
        {
            string xml;
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var streamReader = new StreamReader(fileStream))
            {
                xml = streamReader.ReadToEnd();
            }
            return Deserialize(xml);
        }
    }
}
