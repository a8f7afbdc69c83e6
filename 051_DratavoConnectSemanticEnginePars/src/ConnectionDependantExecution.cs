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
    public partial class ConnectionDependantExecution
    {

        private List<string> useOperationIdField;

        public bool Initialize()
        {
            if (UseOperationId.Any(string.IsNullOrWhiteSpace)) {
                Log.Error("{Type} initialization failed. One of the UseOperationId values is empty.", GetType());
                return false;
            }
            return true;
        }

        /// <remarks/>
        [XmlArrayItem("ProtocolId", typeof(string), IsNullable = false)]
        public List<string> UseOperationId {
            get => this.useOperationIdField;
            set => useOperationIdField = value;
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get {
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof(ConnectionDependantExecution));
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

        public static bool Deserialize(string xml, out ConnectionDependantExecution obj, out Exception exception)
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

        public static bool Deserialize(string xml, out ConnectionDependantExecution obj)
        {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static ConnectionDependantExecution Deserialize(string xml)
        {
            StringReader stringReader = null;
            try {
                stringReader = new StringReader(xml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                return (ConnectionDependantExecution)Serializer.Deserialize(xmlReader);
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

        public static bool LoadFromFile(string fileName, out ConnectionDependantExecution obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out ConnectionDependantExecution obj)
        {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static ConnectionDependantExecution LoadFromFile(string fileName)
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
