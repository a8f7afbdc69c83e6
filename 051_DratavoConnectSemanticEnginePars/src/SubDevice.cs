using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Serilog;
using System.Reflection;
using System.Linq;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser
{
	#pragma warning disable 1591

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public class SubDevice
    {

        private object itemField;

        private string idField;

        private string nameField;

        /// <remarks/>
        [XmlElement("ExtendsDevice", typeof(ExtendsDevice))]
        [XmlElement("Modules", typeof(Modules))]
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

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "Name")]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        #region Serialize/Deserialize

        /// <summary>
        /// Serializes current SubDevice object into an XML document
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
        /// Deserializes workflow markup into an SubDevice object
        /// </summary>
        /// <param name="xml">string workflow markup to deserialize</param>
        /// <param name="obj">Output SubDevice object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out SubDevice obj, out System.Exception exception)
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

        public static bool Deserialize(string xml, out SubDevice obj)
        {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static SubDevice Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                return ((SubDevice)(Serializer.Deserialize(XmlReader.Create(stringReader))));
            }
        }

        /// <summary>
        /// Serializes current SubDevice object into file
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
        /// Deserializes xml markup from file into an SubDevice object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output SubDevice object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out SubDevice obj, out System.Exception exception)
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

        public static bool LoadFromFile(string fileName, out SubDevice obj)
        {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static SubDevice LoadFromFile(string fileName)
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
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static System.Xml.Serialization.XmlSerializer serializer;

        private static System.Xml.Serialization.XmlSerializer Serializer {
			get {
				if ((serializer == null)) {
					serializer = new System.Xml.Serialization.XmlSerializer(typeof(SubDevice));
				}
				return serializer;
			}
		}

        [XmlIgnore]
        public Modules Modules { get; private set; }

        [XmlIgnore]
        public ExtendsDevice ExtendsDevice { get; private set; }

        public bool Initialize(Domain rootDomain)
        {
            Modules = null;
            ExtendsDevice = null;
            if (!PropertyHelper.Exists(id, nameof(id)))
            {
                Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Id property does not exist in ExtendsDevice", this.GetType(), this.id, this.name);
                return false;
            }
            if (!PropertyHelper.IsValidRestrictedId(id, false))
            {
                Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Validation failed for Id property", this.GetType(), this.id, this.name);
                return false;
            }
            if (!PropertyHelper.Exists(name, nameof(name)))
            {
                Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Name property does not exist in ExtendsDevice", this.GetType(), this.id, this.name);
                return false;
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Name is null", this.GetType(), this.id, this.name);
                return false;
            }
            if(!InitStructs(Item))
            {
                Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Structs could not be initialized", this.GetType(), this.id, this.name);
                return false;
            }
            if(ExtendsDevice != null)
            {
                if (!ExtendsDevice.Initialize(rootDomain))
                {
                    Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Extends device could not be initialized", this.GetType(), this.id, this.name);
                    return false;
                }
            }
            if(Modules != null)
            {
                if (!Modules.Module.All(item => { return item.Initialize(rootDomain); }))
                {
                    Log.Error("{Type} with id {Id} and name {Name}: Initialization failed. Modules could not be initialized", this.GetType(), this.id, this.name);
                    return false;
                }
            }
            return true;
        }

        private bool InitStructs(object item)
        {
            if (item is Modules)
            {
                Modules = item as Modules;
                return true;
            }
            else if (item is ExtendsDevice)
            {
                ExtendsDevice = item as ExtendsDevice;
                return true;
            }
            else
            {
                Log.Error("{Type}: item of unknown type or null", this.GetType());
                return false;
            }
        }
        #endregion
    }
}
