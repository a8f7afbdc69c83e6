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
	public class Hint
	{

		#region Logger

		private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType);

		#endregion

		#region Fields

		private string hintTextField;

		private string severityField;

		private static XmlSerializer serializer;

		#endregion

		#region Properties

		[XmlAttributeAttribute()]
		public string hintText
		{
			get
			{
				return this.hintTextField;
			}
			set
			{
				this.hintTextField = value;
			}
		}

		[XmlAttributeAttribute()]
		public string severity
		{
			get
			{
				return this.severityField;
			}
			set
			{
				this.severityField = value;
			}
		}

		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(Hint));
				}
				return serializer;
			}
		}

		#endregion

		#region Public methods

		public bool Initialize()
		{
			//check if properties exist
			if (!PropertyHelper.Exists(hintText, nameof(hintText)))
			{
				Log.Error("{Type} Initialization failed. hintText property does not exist", GetType());
				return false;
			}
			if (string.IsNullOrWhiteSpace(hintText))
			{
				Log.Error("{Type} Initialization failed. hintText is null in Hint", GetType());
				return false;
			}

			if (!String.IsNullOrWhiteSpace(severity) && !ValidateSeverity(severity))
			{
				Log.Error("{Type} Initialization failed. severity value is not a valid value {Severity}", GetType(), severity);
				return false;
			}

			return true;
		}

		#endregion

		#region Private methods

		 private bool ValidateSeverity(string severityString)
		{
			return Enum.TryParse(severityString, true, out Severity _);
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

		public static bool Deserialize(string xml, out Hint obj, out Exception exception)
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

		public static bool Deserialize(string xml, out Hint obj)
		{
			return Deserialize(xml, out obj, out Exception _);
		}

		public static Hint Deserialize(string xml)
		{
			using (StringReader stringReader = new StringReader(xml))
			{
				return (Hint)Serializer.Deserialize(XmlReader.Create(stringReader));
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

		public static bool LoadFromFile(string fileName, out Hint obj, out Exception exception)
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

		public static bool LoadFromFile(string fileName, out Hint obj)
		{
			return LoadFromFile(fileName, out obj, out Exception _);
		}

		public static Hint LoadFromFile(string fileName)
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
