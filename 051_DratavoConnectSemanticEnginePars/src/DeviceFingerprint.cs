using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Serilog;
using System.Linq;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    #pragma warning disable 1591

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class DeviceFingerprint
    {

        private List<FingerprintElement> fingerprintElementField;

        private bool useInternalDeviceIdField;

        private bool useInternalDeviceIdFieldSpecified;

        private string actionIdField;

        /// <remarks/>
        [XmlElement("FingerprintElement")]
        public List<FingerprintElement> FingerprintElement
        {
            get
            {
                return this.fingerprintElementField;
            }
            set
            {
                this.fingerprintElementField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public bool useInternalDeviceId
        {
            get
            {
                return this.useInternalDeviceIdField;
            }
            set
            {
                this.useInternalDeviceIdField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool useInternalDeviceIdSpecified
        {
            get
            {
                return this.useInternalDeviceIdFieldSpecified;
            }
            set
            {
                this.useInternalDeviceIdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute(DataType="IDREF")]
        public string actionId
        {
            get
            {
                return this.actionIdField;
            }
            set
            {
                this.actionIdField = value;
            }
        }

        #region Serialize/Deserialize

        /// <summary>
        /// Serializes current DeviceFingerprint object into an XML document
        /// </summary>
        /// <returns>string XML value</returns>
        public virtual string Serialize()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an DeviceFingerprint object
        /// </summary>
        /// <param name="xml">string workflow markup to deserialize</param>
        /// <param name="obj">Output DeviceFingerprint object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out DeviceFingerprint obj, out System.Exception exception)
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

        public static bool Deserialize(string xml, out DeviceFingerprint obj)
        {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static DeviceFingerprint Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                return ((DeviceFingerprint)(Serializer.Deserialize(XmlReader.Create(stringReader))));
            }
        }

        /// <summary>
        /// Serializes current DeviceFingerprint object into file
        /// </summary>
        /// <param name="fileName">full path of outupt xml file</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can serialize and save into file; otherwise, false</returns>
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

        public virtual void SaveToFile(string fileName)
        {
            string xmlString = Serialize();
            FileInfo xmlFile = new System.IO.FileInfo(fileName);
            using (StreamWriter streamWriter = xmlFile.CreateText())
            {
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
        }

        /// <summary>
        /// Deserializes xml markup from file into an DeviceFingerprint object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output DeviceFingerprint object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out DeviceFingerprint obj, out System.Exception exception)
        {
            exception = null;
            obj = null;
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

        public static bool LoadFromFile(string fileName, out DeviceFingerprint obj)
        {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static DeviceFingerprint LoadFromFile(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (StreamReader sr = new StreamReader(file))
            {
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xmlString);
            }
        }
        #endregion

        #region Initialize
        private static System.Xml.Serialization.XmlSerializer serializer;

        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                if ((serializer == null))
                {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(DeviceFingerprint));
                }
                return serializer;
            }
        }
        #endregion
    }
}
