using System.Xml.Serialization;
using System;
using System.IO;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using System.Linq;
using System.Reflection;
using Serilog;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    [Obsolete("Not used anymore")]
    public class DeviceConnectionStatus
    {
        private object itemField;

        [XmlIgnore]
        public bool? BooleanValue { get; private set; }
        [XmlIgnore]
        public Enumeration Enumeration { get; private set; }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public bool Initialize()
        {
            if (!PropertyHelper.Exists(Item, nameof(Item)))
            {
                Log.Error("{Type} Initialization failed.  Item property does not exist", GetType());
                return false;
            }

            if (!InitStructure())
            {
                Log.Error("{Type} Initialization failed.  Item property have invalid type", GetType());
                return false;
            }

            if (!EvaluateEnumerationCondition())
            {
                Log.Error("{Type} Initialization failed. Enumeration could not be initialized", GetType());
                return false;
            }

            return true;
        }

        private bool EvaluateEnumerationCondition()
        {
            return Enumeration == null || Enumeration.Initialize();
        }

        private bool InitStructure()
        {
            BooleanValue = null;
            Enumeration = null;

            if (Item is bool value)
            {
                BooleanValue = value;
            }
            else if (Item is Enumeration enumeration)
            {
                Enumeration = enumeration;
            }
            else
            {
                Log.Error("{Type} : item of unknown type", Item.GetType());
                return false;
            }

            return true;
        }

        [XmlElement("BooleanValue", typeof(bool))]
        [XmlElement("Enumeration", typeof(Enumeration))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(DeviceConnectionStatus));
                }

                return serializer;
            }
        }

        /// <summary>
        /// Serializes current DeviceConnectionStatus object into an XML document
        /// </summary>
        /// <returns>string XML value</returns>
        public virtual string Serialize()
        {
            StreamReader? streamReader = null;
            MemoryStream? memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                streamReader = new StreamReader(memoryStream);
                return streamReader.ReadToEnd();
            }
            finally
            {
                streamReader?.Dispose();
                memoryStream?.Dispose();
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an DeviceConnectionStatus object
        /// </summary>
        /// <param name="obj">Output DeviceConnectionStatus object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out DeviceConnectionStatus? obj, out Exception? exception)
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

        public static bool Deserialize(string xml, out DeviceConnectionStatus? obj)
        {
            Exception? exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static DeviceConnectionStatus? Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return ((DeviceConnectionStatus)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally
            {
                stringReader?.Dispose();
            }
        }

        /// <summary>
        /// Serializes current DeviceConnectionStatus object into file
        /// </summary>
        /// <param name="fileName">Full path of outupt xml file</param>
        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            StreamWriter? streamWriter = null;
            try
            {
                string xmlString = Serialize();
                FileInfo xmlFile = new FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally
            {
                streamWriter?.Dispose();
            }
        }

        /// <summary>
        /// Deserializes xml markup from file into an DeviceConnectionStatus object
        /// </summary>
        /// <param name="fileName">Full path of xml file to load</param>
        /// <param name="obj">Output DeviceConnectionStatus object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out DeviceConnectionStatus? obj, out Exception? exception)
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

        public static bool LoadFromFile(string fileName, out DeviceConnectionStatus? obj)
        {
            Exception? exception;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static DeviceConnectionStatus? LoadFromFile(string fileName)
        {
            FileStream? file = null;
            StreamReader? sr = null;
            try
            {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                var xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xmlString);
            }
            finally
            {
                file?.Dispose();
                sr?.Dispose();
            }
        }
    }
}
