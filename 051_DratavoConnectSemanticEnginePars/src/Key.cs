using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
	[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
	[XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
	public class Key
	{
		#region Fields

		private DataType dataTypeField;

		private static XmlSerializer serializer;

		#endregion
		#region Properties
		public DataType DataType
		{
			get
			{
				return this.dataTypeField;
			}
			set
			{
				this.dataTypeField = value;
			}
		}

		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(Key));
				}
				return serializer;
			}
		}
		#endregion

		#region Serialize/Deserialize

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

		public static bool Deserialize(string xml, out Key obj, out Exception exception)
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

		public static bool Deserialize(string xml, out Key obj)
		{
			return Deserialize(xml, out obj, out Exception _);
		}

		public static Key Deserialize(string xml)
		{
			using (StringReader stringReader = new StringReader(xml))
			{
				return (Key)Serializer.Deserialize(XmlReader.Create(stringReader));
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
			string xmlString = Serialize();
			using (StreamWriter streamWriter = new FileInfo(fileName).CreateText())
			{
				streamWriter.WriteLine(xmlString);
			}
		}

		public static bool LoadFromFile(string fileName, out Key obj, out Exception exception)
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

		public static bool LoadFromFile(string fileName, out Key obj)
		{
			return LoadFromFile(fileName, out obj, out Exception _);
		}

		public static Key LoadFromFile(string fileName)
		{
			string xmlString;
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			using (StreamReader streamReader = new StreamReader(file))
			{
				xmlString = streamReader.ReadToEnd();
			}
			return Deserialize(xmlString);
		}

		#endregion

	}
}
