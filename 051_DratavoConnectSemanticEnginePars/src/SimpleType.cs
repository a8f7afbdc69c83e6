using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.IO;
using System.Xml;
using Serilog;
using System.Reflection;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser
{
	#pragma warning disable 1591
	
	/// <remarks/>
	[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlType(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
	[XmlRoot(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
	public class SimpleType {
        private Constraint constraintField;

        private PropertyType typeField;

        private bool isArrayField;

        private bool isArrayFieldSpecified;

        /// <remarks/>
        public Constraint Constraint
        {
            get
            {
                return this.constraintField;
            }
            set
            {
                this.constraintField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public PropertyType type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public bool isArray
        {
            get
            {
                return this.isArrayField;
            }
            set
            {
                this.isArrayField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool isArraySpecified
        {
            get
            {
                return this.isArrayFieldSpecified;
            }
            set
            {
                this.isArrayFieldSpecified = value;
            }
        }

        #region Serialize/Deserialize

        /// <summary>
        /// Serializes current SimpleType object into an XML document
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
        /// Deserializes workflow markup into an SimpleType object
        /// </summary>
        /// <param name="xml">string workflow markup to deserialize</param>
        /// <param name="obj">Output SimpleType object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out SimpleType obj, out System.Exception exception)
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

        public static bool Deserialize(string xml, out SimpleType obj)
        {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static SimpleType Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                return ((SimpleType)(Serializer.Deserialize(XmlReader.Create(stringReader))));
            }
        }

        /// <summary>
        /// Serializes current SimpleType object into file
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
        /// Deserializes xml markup from file into an SimpleType object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output SimpleType object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out SimpleType obj, out System.Exception exception)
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

        public static bool LoadFromFile(string fileName, out SimpleType obj)
        {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static SimpleType LoadFromFile(string fileName)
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

        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                if ((serializer == null))
                {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(SimpleType));
                }
                return serializer;
            }
        }

        public bool Initialize()
        {
            if (Constraint != null && !Constraint.Initialize())
            {
                Log.Error("{Type} Initialization failed. Constraint could not be initialized", this.GetType());
                return false;
            }
            if (!PropertyHelper.Exists(type, nameof(type)))
            {
                Log.Error("{Type} Initialization failed. Type property does not exist in SimpleType", this.GetType());
                return false;
            }
            if (Constraint?.Range != null && !ValidateRangeConstraint())
            {
                Log.Error("{Type} Initialization failed. Constraints overflow property type", this.GetType());
                return false;
            }
            return true;
        }

        private bool ValidateRangeConstraint()
        {
            double max;
            if (!double.TryParse(Constraint.Range.max, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out max))
            {
                Log.Error("{Type} Initialization failed. Could not parse max value in Range constraint", this.GetType());
                return false;
            }
            double min;
            if (!double.TryParse(Constraint.Range.min, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min))
            {
                Log.Error("{Type} Initialization failed. Could not parse min value in Range constraint", this.GetType());
                return false;
            }
            bool fits;
            switch (type)
            {
                case PropertyType.@byte:
                    fits = min >= byte.MinValue && max <= byte.MaxValue;
                    break;
                case PropertyType.@short:
                    fits = min >= short.MinValue && max <= short.MaxValue;
                    break;
                case PropertyType.unsignedshort:
                    fits = min >= ushort.MinValue && max <= ushort.MaxValue;
                    break;
                case PropertyType.integer:
                    fits = min >= int.MinValue && max <= int.MaxValue;
                    break;
                case PropertyType.unsignedinteger:
                    fits = min >= uint.MinValue && max <= uint.MaxValue;
                    break;
                case PropertyType.@long:
                    fits = min >= long.MinValue && max <= long.MaxValue;
                    break;
                case PropertyType.unsignedlong:
                    fits = min >= ulong.MinValue && max <= ulong.MaxValue;
                    break;
                case PropertyType.@float:
                    fits = min >= float.MinValue && max <= float.MaxValue;
                    break;
                case PropertyType.@double:
                    fits = min >= double.MinValue && max <= double.MaxValue;
                    break;
                default:
                    fits = false;
                    break;
            }
            return fits;
        }
        #endregion
    }
}
