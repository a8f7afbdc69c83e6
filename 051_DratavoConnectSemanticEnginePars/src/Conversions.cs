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

    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public partial class Conversions
    {
        private List<ActionConversionInheritedToSpecific> actionConversionsField;

        private List<PropertyConversionSpecificToInherited> propertyConversionsField;

        public bool Initialize(Device device, Domain rootDomain)
        {
            var isActionConversionsInit = false;
            var isPropertyConversionsInit = false;
            if (ActionConversions == null) {
                isActionConversionsInit = true;
            }
            else if (ActionConversions.All(item => item.Initialize(device, rootDomain))) {
                isActionConversionsInit = true;
            }

            if (PropertyConversions == null) {
                isPropertyConversionsInit = true;
            }
            else if (PropertyConversions.All(item => item.Initialize(device, rootDomain))) {
                isPropertyConversionsInit = true;
            }

            if (isActionConversionsInit && isPropertyConversionsInit) {
                return true;
            }

            Log.Error("{Type} : Initialization failed", GetType());
            return false;
        }
        /// <remarks/>
        [XmlArrayItem("ActionConversionInheritedToSpecific", IsNullable = false)]
        public List<ActionConversionInheritedToSpecific> ActionConversions {
            get {
                return this.actionConversionsField;
            }
            set {
                this.actionConversionsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("PropertyConversionSpecificToInherited", IsNullable = false)]
        public List<PropertyConversionSpecificToInherited> PropertyConversions {
            get {
                return this.propertyConversionsField;
            }
            set {
                this.propertyConversionsField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get {
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof(Conversions));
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

        public static bool Deserialize(string xml, out Conversions obj, out Exception exception)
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

        public static bool Deserialize(string xml, out Conversions obj)
        {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static Conversions Deserialize(string xml)
        {
            StringReader stringReader = null;
            try {
                stringReader = new StringReader(xml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                return (Conversions)Serializer.Deserialize(xmlReader);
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

        public static bool LoadFromFile(string fileName, out Conversions obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out Conversions obj)
        {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Conversions LoadFromFile(string fileName)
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
