#region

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
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

#endregion

namespace Dratavo.Connect.SemanticEngine.Parser
{
	[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://www.dratavo.net/connect-definitions")]
	[XmlRootAttribute("ModuleClass", Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
	public class ModuleDef
	{
		#region Logger

		private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType);

		#endregion
		#region Fields

		private ExtendsModule extendsModuleField;

		private List<Action> actionsField;

		private List<DataPoint> dataField;

		private List<Event> eventsField;

		private string idField;

		private static XmlSerializer serializer;

		#endregion
		#region Properties

		[XmlIgnore]
		public Dictionary<string, Action> ActionsMap { get; private set; }

		[XmlIgnore]
		public Dictionary<string, DataPoint> DataPointsMap { get; private set; }

		[XmlIgnore]
		public Dictionary<string, Event> EventsMap { get; private set; }

		public ExtendsModule ExtendsModule
		{
			get
			{
				return this.extendsModuleField;
			}
			set
			{
				this.extendsModuleField = value;
			}
		}

		[XmlArrayItemAttribute("Action", IsNullable=false)]
		public List<Action> Actions
		{
			get
			{
				return this.actionsField;
			}
			set
			{
				this.actionsField = value;
			}
		}

		[XmlArrayItemAttribute("DataPoint", IsNullable=false)]
		public List<DataPoint> Data
		{
			get
			{
				return this.dataField;
			}
			set
			{
				this.dataField = value;
			}
		}

		[XmlArrayItemAttribute("Event", IsNullable=false)]
		public List<Event> Events
		{
			get
			{
				return this.eventsField;
			}
			set
			{
				this.eventsField = value;
			}
		}

		[XmlAttributeAttribute(DataType="ID")]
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

		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(ModuleDef));
				}
				return serializer;
			}
		}

		#endregion

		#region Public methods

		public bool Initialize(Domain rootDomain)
		{
			ActionsMap = new Dictionary<string, Action>();
			DataPointsMap = new Dictionary<string, DataPoint>();
			EventsMap = new Dictionary<string, Event>();

			//check if properties exist
			if (!PropertyHelper.Exists(id, nameof(id)))
			{
				Log.Error("{Type}: {Id} Initialization failed. Id property does not exist in ModuleDef", GetType(), id);
				return false;
			}
			if (!PropertyHelper.IsValidRestrictedId(id))
			{
				Log.Error("{Type}: {Id} Initialization failed. Validation failed for Id property", GetType(), id);
				return false;
			}
			if (ExtendsModule != null && !ExtendsModule.Initialize(rootDomain))
			{
				Log.Error("{Type}: {Id} Initialization failed. Extends module could not be initialized", GetType(), id);
				return false;
			}
			if (!Actions.All(item => item.Initialize(id)))
			{
				Log.Error("{Type}: {Id} Initialization failed. Actions could not be initialized", GetType(), id);
				return false;
			}
			if (!Data.All(item => item.Initialize(id)))
			{
				Log.Error("{Type}: {Id} Initialization failed. Data could not be initialized", GetType(), id);
				return false;
			}
			if (!Events.All(item => item.Initialize(id)))
			{
				Log.Error("{Type}: {Id} Initialization failed. Events could not be initialized", GetType(), id);
				return false;
			}
			if (!InitMaps())
			{
				Log.Error("{Type}: {Id} Initialization failed. Maps could not be initialized", GetType(), id);
				return false;
			}

			return true;
		}

		#endregion

		#region Private methods

		private bool InitMaps()
		{
			bool returnValue = true;
			returnValue &= ActionsMap.TryAddItems(Actions, "LongId");
			returnValue &= DataPointsMap.TryAddItems(Data, "LongId");
			returnValue &= EventsMap.TryAddItems(Events, "LongId");
			if (ExtendsModule != null)
			{
				returnValue &= ActionsMap.TryAddItems(ExtendsModule.ExtendsFrom.Actions, "LongId");
				returnValue &= DataPointsMap.TryAddItems(ExtendsModule.ExtendsFrom.Data, "LongId");
				returnValue &= EventsMap.TryAddItems(ExtendsModule.ExtendsFrom.Events, "LongId");
			}

			return returnValue;
		}
		#endregion
		#region Serialization

		public bool ShouldSerializeActions()
		{
			return Actions != null && Actions.Count > 0;
		}

		public bool ShouldSerializeData()
		{
			return Data != null && Data.Count > 0;
		}

		public bool ShouldSerializeEvents()
		{
			return Events != null && Events.Count > 0;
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

		public static bool Deserialize(string xml, out ModuleDef obj, out Exception exception)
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

		public static bool Deserialize(string xml, out ModuleDef obj)
		{
			return Deserialize(xml, out obj, out Exception _);
		}

		public static ModuleDef Deserialize(string xml)
		{
			using (StringReader stringReader = new StringReader(xml))
			{
				return (ModuleDef)Serializer.Deserialize(XmlReader.Create(stringReader));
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

		public static bool LoadFromFile(string fileName, out ModuleDef obj, out Exception exception)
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

		public static bool LoadFromFile(string fileName, out ModuleDef obj)
		{
			return LoadFromFile(fileName, out obj, out Exception _);
		}

		public static ModuleDef LoadFromFile(string fileName)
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
