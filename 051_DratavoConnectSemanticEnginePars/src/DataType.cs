namespace Dratavo.Connect.SemanticEngine.Parser
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;
    using Serilog;
    using Dratavo.Connect.Common.Definitions.ParsingUtilities;

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public partial class DataType
    {

        /// <remarks/>
        [XmlIgnore]
        public Array Array {
            get;
            set;
        }

        /// <remarks/>
        [XmlIgnore]
        public Struct Struct {
            get;
            set;
        }

        /// <remarks/>
        [XmlIgnore]
        public SimpleType SimpleType {
            get;
            set;
        }
        
        /// <remarks/>
        [XmlIgnore]
        public Dict DictionaryType {
            get;
            set;
        }

        private object itemField;

        private string nameField;

        private string unitOfMeasureField;

        private string displayPrecisionField;

        private string metricUnitField;

        private string imperialUnitField;

        private string maxStringLengthField;

        private string maxFileSizeKbField;

        private string stepSizeField;

        public bool Initialize(bool isFirst)
        {
            if (!PropertyHelper.Exists(Item, nameof(Item))) {
                Log.Error("{Type} Initialization failed. Item property does not exist in DataType", GetType());
                return false;
            }

            if (!InitStructs()) {
                Log.Error("{Type} Initialization failed. Initialization failed for Structs", GetType());
                return false;
            }

            if (!EvaluateArrayStructSimpleTypeCondition()) {
                Log.Error("{Type} Initialization failed. Array, Struct, Compound Type or Simple Type could not be initialized",
                    GetType());
                return false;
            }

            if (!EvaluateIsFirstCondition(isFirst)) {
                Log.Error("{Type} Initialization failed. Name property does not exist in Data Type and first is false",
                    GetType());
                return false;
            }

            if (unitOfMeasure != null && string.IsNullOrWhiteSpace(unitOfMeasure)) {
                Log.Error("{Type} Initialization failed. Unit of measure is null", GetType());
                return false;
            }

            if (metricUnit != null && string.IsNullOrWhiteSpace(metricUnit)) {
                Log.Error("{Type} Initialization failed. Metric unit is null", GetType());
                return false;
            }

            if (imperialUnit != null && string.IsNullOrWhiteSpace(imperialUnit)) {
                Log.Error("{Type} Initialization failed. Imperial unit is null", GetType());
                return false;
            }

            if (displayPrecision != null && string.IsNullOrWhiteSpace(displayPrecision)) {
                Log.Error("{Type} Initialization failed. Display precision is null", GetType());
                return false;
            }

            if (stepSize != null && string.IsNullOrWhiteSpace(stepSize)) {
                Log.Error("{Type} Initialization failed. Step size is null", GetType());
                return false;
            }

            if (!double.TryParse(stepSize, out _) && stepSize != null) {
                Log.Error("{Type} Initialization failed. Step size is not a valid number", GetType());
                return false;
            }

            if (maxStringLength != null && string.IsNullOrWhiteSpace(maxStringLength)) {
                Log.Error("{Type} Initialization failed. Max string length is null", GetType());
                return false;
            }

            if (!uint.TryParse(maxStringLength, out _) && maxStringLength != null) {
                Log.Error("{Type} Initialization failed. Max string length is not a valid number", GetType());
                return false;
            }

            return true;
        }

        private bool EvaluateArrayStructSimpleTypeCondition()
        {
            var arrayInit = Array != null && Array.Initialize();
            var structInit = Struct != null && Struct.Initialize();
            var simpleTypeInit = SimpleType != null && SimpleType.Initialize();
            var dictInit = DictionaryType != null && DictionaryType.Initialize();
            return arrayInit || structInit || simpleTypeInit || dictInit;
        }

        private bool EvaluateIsFirstCondition(bool isFirst)
        {
            if (!isFirst) {
                if (!PropertyHelper.Exists(name, nameof(name)) || string.IsNullOrWhiteSpace(name)) {
                    return false;
                }
            }

            return true;
        }

        private bool InitStructs()
        {
            Array = null;
            Struct = null;
            SimpleType = null;
            if (Item is Array array) {
                Array = array;
            }
            else if (Item is Struct @struct) {
                Struct = @struct;
            }
            else if (Item is SimpleType simpleType) {
                SimpleType = simpleType;
            }
            else if (Item is Dict dict) {
                DictionaryType = dict;
            } else {
                Log.Error("{Type} : item of unknown type", GetType());
                return false;
            }

            return true;
        }

        public bool EqualsOrderInvariant(DataType other)
        {
            if (other == null || name != other.name) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (Item is SimpleType st) {
                if (other.Item is SimpleType ost && st.type == ost.type) {
                    return true;
                }
            }

            var thisSerialized = Serialize();
            var otherSerialized = other.Serialize();

            return thisSerialized == otherSerialized;
        }

        /// <remarks/>
        [XmlElement("Array", typeof(Array))]
        [XmlElement("Dict", typeof(Dict))]
        [XmlElement("SimpleType", typeof(SimpleType))]
        [XmlElement("Struct", typeof(Struct))]
        public object Item {
            get => itemField;
            set => itemField = value;
        }

        /// <remarks/>
        [XmlAttribute(DataType = "Name")]
        public string name {
            get => nameField;
            set => nameField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string unitOfMeasure {
            get => unitOfMeasureField;
            set => unitOfMeasureField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string displayPrecision {
            get => displayPrecisionField;
            set => displayPrecisionField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string metricUnit {
            get => metricUnitField;
            set => metricUnitField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string imperialUnit {
            get => imperialUnitField;
            set => imperialUnitField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string maxStringLength {
            get => maxStringLengthField;
            set => maxStringLengthField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string maxFileSizeKb {
            get => maxFileSizeKbField;
            set => maxFileSizeKbField = value;
        }

        /// <remarks/>
        [XmlAttribute]
        public string stepSize {
            get => stepSizeField;
            set => stepSizeField = value;
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get {
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof(DataType));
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

        public static bool Deserialize(string xml, out DataType obj, out Exception exception)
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

        public static bool Deserialize(string xml, out DataType obj)
        {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static DataType Deserialize(string xml)
        {
            StringReader stringReader = null;
            try {
                stringReader = new StringReader(xml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                return (DataType)Serializer.Deserialize(xmlReader);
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

        public static bool LoadFromFile(string fileName, out DataType obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out DataType obj)
        {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static DataType LoadFromFile(string fileName)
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
