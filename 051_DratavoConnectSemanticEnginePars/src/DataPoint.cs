namespace Dratavo.Connect.SemanticEngine.Parser
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;
    using Serilog;
    using Dratavo.Connect.Common.Definitions.DataTypes;
    using Dratavo.Connect.Common.Definitions.ParsingUtilities;

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public partial class DataPoint
    {

        private DataType dataTypeField;

        private SemanticTags semanticTagsField;

        private Hide hideField;

        private DeviceConnectionStatus deviceConnectionStatusField;

        private List<string> overridesField;

        private ConditionalConstantValue conditionalConstantValueField;

        private string idField;

        private string nameField;

        private bool writableField;

        private bool writableFieldSpecified;

        private bool readableField;

        private bool readableFieldSpecified;

        private bool isAbstractField;

        private bool isAbstractFieldSpecified;

        private DataPointSemanticType semanticTypeField;

        private bool semanticTypeFieldSpecified;

        /// <summary>
        /// LongId is the id of the dataPoint prefixed with the prefix passed to Initialize, this longId is used
        /// to uniquely identify a data point
        /// </summary>
        [XmlIgnore]
        public string LongId { get; private set; }

        /// <summary>
        /// Validates the data point and sets its LongId from the given prefix
        /// </summary>
        public bool Initialize(string prefix)
        {
            if (!PropertyHelper.Exists(DataType, nameof(DataType))) {
                Log.Error("{Type} : {Id} Initialization failed. DataType property does not exist in DataPoint", GetType(), id);
                return false;
            }
            if (!PropertyHelper.Exists(id, nameof(id))) {
                Log.Error("{Type} : {Id} Initialization failed. Id property does not exist in DataPoint", GetType(), id);
                return false;
            }
            if (!PropertyHelper.IsValidRestrictedId(id, false)) {
                Log.Error("{Type} : {Id} Initialization failed. Id validation failed", GetType(), id);
                return false;
            }
            if (!PropertyHelper.Exists(name, nameof(name))) {
                Log.Error("{Type} : {Id} Initialization failed. Name property does not exist in DataPoint", GetType(), id);
                return false;
            }

            if (string.IsNullOrWhiteSpace(name)) {
                Log.Error("{Type} : {Id} Initialization failed. Value of name is null", GetType(), id);
                return false;
            }

            if (!DataType.Initialize(true)) {
                Log.Error("{Type} : {Id} Initialization failed. DataType p=could not be initialized", GetType(), id);
                return false;
            }

            if (SemanticTags != null) {
                if (!SemanticTags.Initialize()) {
                    Log.Error("{Type} : {Id} Initialization failed. Flags initialization failed", GetType(), id);
                    return false;
                }
            }

            if (Hide != null) {
                if (!Hide.Initialize()) {
                    Log.Error("{Type} Initialization failed. Data type initialization failed", GetType());
                    return false;
                }
            }

            if (ConditionalConstantValue != null) {
                if (!ConditionalConstantValue.Initialize()) {
                    Log.Error("{Type} Initialization failed. Conditional Constant Value initialization failed", GetType());
                    return false;
                }
            }

            if (overrides != null && overrides.Any()) {
                if (overrides.Any(string.IsNullOrWhiteSpace)) {
                    Log.Error("{Type} : Initialization failed. overrides values are null", GetType());
                    return false;
                }
            }

            LongId = prefix + "#" + id;
            return true;
        }

        /// <summary>
        /// This is a custom implementation of Equals() method
        /// Which implements the equality check of two DataPoint instances
        /// </summary>
        public bool EqualsOrderInvariant(DataPoint other)
        {
            if (other == null
                || idField != other.idField
                || nameField != other.nameField
                || writableField != other.writableField
                || writableFieldSpecified != other.writableFieldSpecified
                || readableField != other.readableField
                || readableFieldSpecified != other.readableFieldSpecified
                || isAbstractField != other.isAbstractField
                || !(ReferenceEquals(overridesField, other.overridesField)
                     || (overridesField != null && other.overridesField != null
                         && overridesField.OrderBy(o => o, StringComparer.Ordinal)
                             .SequenceEqual(other.overridesField.OrderBy(o => o, StringComparer.Ordinal))))
            ) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return dataTypeField.EqualsOrderInvariant(other.dataTypeField);
        }

        /// <remarks/>
        public DataType DataType {
            get => dataTypeField;
            set => dataTypeField = value;
        }

        /// <remarks/>
        public SemanticTags SemanticTags {
            get => semanticTagsField;
            set => semanticTagsField = value;
        }

        /// <remarks/>
        public Hide Hide {
            get => hideField;
            set => hideField = value;
        }

        /// <remarks/>
        public DeviceConnectionStatus DeviceConnectionStatus {
            get => deviceConnectionStatusField;
            set => deviceConnectionStatusField = value;
        }

        /// <remarks/>
        [XmlElement("overrides")]
        public List<string> overrides {
            get => overridesField;
            set => overridesField = value;
        }

        /// <remarks/>
        public ConditionalConstantValue ConditionalConstantValue {
            get => conditionalConstantValueField;
            set => conditionalConstantValueField = value;
        }

        /// <remarks/>
        [XmlAttribute(DataType = "Name")]
        public string id {
            get => idField;
            set => idField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string name {
            get => nameField;
            set => nameField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public bool writable {
            get => writableField;
            set => writableField = value;
        }

        /// <remarks/>
        [XmlIgnore]
        public bool writableSpecified {
            get => writableFieldSpecified;
            set => writableFieldSpecified = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public bool readable {
            get => readableField;
            set => readableField = value;
        }

        /// <remarks/>
        [XmlIgnore]
        public bool readableSpecified {
            get => readableFieldSpecified;
            set => readableFieldSpecified = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public bool isAbstract {
            get => isAbstractField;
            set => isAbstractField = value;
        }

        /// <remarks/>
        [XmlIgnore]
        public bool isAbstractSpecified {
            get => isAbstractFieldSpecified;
            set => isAbstractFieldSpecified = value;
        }


        /// <remarks/>
        [XmlAttribute]
        public DataPointSemanticType semanticType {
            get => semanticTypeField;
            set => semanticTypeField = value;
        }

        /// <remarks/>
        [XmlIgnore]
        public bool semanticTypeSpecified {
            get => semanticTypeFieldSpecified;
            set => semanticTypeFieldSpecified = value;
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get {
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof(DataPoint));
                }
                return serializer;
            }
        }

        public virtual string Serialize()
        {
            StreamReader streamReader = null;
            MemoryStream memoryStream = null;
            try {
                memoryStream = new MemoryStream();
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                streamReader = new StreamReader(memoryStream);
                return streamReader.ReadToEnd();
            }
            finally {
                if (streamReader != null)
                    streamReader.Dispose();
                if (memoryStream != null)
                    memoryStream.Dispose();
            }
        }

        public static bool Deserialize(string xml, out DataPoint obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string xml, out DataPoint obj)
        {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static DataPoint Deserialize(string xml)
        {
            StringReader stringReader = null;
            try {
                stringReader = new StringReader(xml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                return (DataPoint)Serializer.Deserialize(xmlReader);
            }
            finally {
                if (stringReader != null)
                    stringReader.Dispose();
            }
        }

        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                FileInfo xmlFile = new FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if (streamWriter != null)
                    streamWriter.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out DataPoint obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out DataPoint obj)
        {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static DataPoint LoadFromFile(string fileName)
        {
            FileStream file = null;
            StreamReader sr = null;
            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xmlString);
            }
            finally {
                if (file != null)
                    file.Dispose();
                if (sr != null)
                    sr.Dispose();
            }
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
    }
}
