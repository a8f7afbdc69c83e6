#region

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

#endregion

namespace Dratavo.Connect.SemanticEngine.Parser
{
	[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
	[XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
	public class Script
	{

		#region Logger

		private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType);

		#endregion

		#region Fields

		private string refField;

		private static XmlSerializer serializer;

		#endregion

		#region Properties

		[XmlAttributeAttribute(DataType="Name")]
		public string @ref
		{
			get
			{
				return this.refField;
			}
			set
			{
				this.refField = value;
			}
		}

		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(Script));
				}
				return serializer;
			}
		}

		#endregion

		#region Public methods

		public bool Initialize()
		{
			if (PropertyHelper.Exists(@ref, nameof(@ref)) && !String.IsNullOrWhiteSpace(@ref))
			{
				return true;
			}
			Log.Error("{Type} with ref {Ref}: Initialization failed", GetType(), @ref);
			return false;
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

		public static bool Deserialize(string xml, out Script obj, out Exception exception)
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

		public static bool Deserialize(string xml, out Script obj)
		{
			return Deserialize(xml, out obj, out Exception _);
		}

		public static Script Deserialize(string xml)
		{
			using (StringReader stringReader = new StringReader(xml))
			{
				return (Script)Serializer.Deserialize(XmlReader.Create(stringReader));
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

		public static bool LoadFromFile(string fileName, out Script obj, out Exception exception)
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

		public static bool LoadFromFile(string fileName, out Script obj)
		{
			return LoadFromFile(fileName, out obj, out Exception _);
		}

		public static Script LoadFromFile(string fileName)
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
