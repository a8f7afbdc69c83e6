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
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser
{
	[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
	[XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
	public class PropertyConversionSpecificToInherited 
	{
		#region Logger

		private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType);

		#endregion

		#region Fields

		private List<string> fromDataPointIdField;

		private string toDeviceDomainIdField;

		private string toDeviceIdField;

		private string toDataPointIdField;

		private string scriptField;

		private string functionField;

		private static XmlSerializer serializer;

		#endregion

		#region Properties

		[XmlIgnore]
		public IList<DataPoint> FromDataPoints { get; private set; }
		
		[XmlIgnore]
		public DataPoint ToDataPoint { get; private set; }

		[XmlElementAttribute("fromDataPointId", DataType="IDREF")]
		public List<string> fromDataPointId
		{
			get
			{
				return this.fromDataPointIdField;
			}
			set
			{
				this.fromDataPointIdField = value;
			}
		}

		[XmlAttributeAttribute(DataType="IDREF")]
		public string toDeviceDomainId
		{
			get
			{
				return this.toDeviceDomainIdField;
			}
			set
			{
				this.toDeviceDomainIdField = value;
			}
		}

		[XmlAttributeAttribute(DataType="IDREF")]
		public string toDeviceId
		{
			get
			{
				return this.toDeviceIdField;
			}
			set
			{
				this.toDeviceIdField = value;
			}
		}

		[XmlAttributeAttribute(DataType="IDREF")]
		public string toDataPointId
		{
			get
			{
				return this.toDataPointIdField;
			}
			set
			{
				this.toDataPointIdField = value;
			}
		}

		[XmlAttributeAttribute()]
		public string script
		{
			get
			{
				return this.scriptField;
			}
			set
			{
				this.scriptField = value;
			}
		}

		[XmlAttributeAttribute(DataType="Name")]
		public string function
		{
			get
			{
				return this.functionField;
			}
			set
			{
				this.functionField = value;
			}
		}

		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(PropertyConversionSpecificToInherited));
				}
				return serializer;
			}
		}
		#endregion

		#region Public methods
		public bool Initialize(Device device, Domain rootDomain)
		{
			//check if properties exist
			if (!PropertyHelper.Exists(toDeviceDomainId, nameof(toDeviceDomainId)))
			{
				Log.Error("{Type} : Initialization failed. ToDeviceDomainId property does not exist in DataPoint", GetType());
				return false;
			}
			if (string.IsNullOrWhiteSpace(toDeviceDomainId))
			{
				Log.Error("{Type} : Initialization failed. ToDeviceDomainId is null", GetType());
				return false;
			}
			if (!PropertyHelper.Exists(toDeviceId, nameof(toDeviceId)))
			{
				Log.Error("{Type} : Initialization failed. ToDeviceId property does not exist in DataPoint", GetType());
				return false;
			}
			if (string.IsNullOrWhiteSpace(toDeviceId))
			{
				Log.Error("{Type} : Initialization failed. ToDeviceId is null", GetType());
				return false;
			}
			
			if (!PropertyHelper.Exists(fromDataPointId, nameof(fromDataPointId)))
			{
				Log.Error("{Type} : Initialization failed. FromDataPointId property does not exist in DataPoint", GetType());
				return false;
			}
			if (!fromDataPointId.All(x => !string.IsNullOrWhiteSpace(x)))
			{
				Log.Error("{Type} : Initialization failed. FromDataPointId contains null values", GetType());
				return false;
			}
			if (!PropertyHelper.Exists(toDataPointId, nameof(toDataPointId)))
			{
				Log.Error("{Type} : Initialization failed. ToDataPointId property does not exist in DataPoint", GetType());
				return false;
			}
			if (string.IsNullOrWhiteSpace(toDataPointId))
			{
				Log.Error("{Type} : Initialization failed. ToDataPointId is null", GetType());
				return false;
			}
			if (!PropertyHelper.Exists(function, nameof(function)))
			{
				Log.Error("{Type} : Initialization failed. Function property does not exist in DataPoint", GetType());
				return false;
			}
			if (string.IsNullOrWhiteSpace(function))
			{
				Log.Error("{Type} : Initialization failed. Function is null", GetType());
				return false;
			}
			if (script != null && string.IsNullOrWhiteSpace(script))
			{
				Log.Error("{Type} : Initialization failed. Script is null", GetType());
				return false;
			}
			if (!InitDataPoints(device, rootDomain))
			{
				Log.Error("{Type} : Initialization failed. Data Points could not be initialized", GetType());
				return false;
			}

			return true;
		}
		#endregion

		#region Private methods
		private bool InitDataPoints(Device device, Domain rootDomain)
		{
			if (device.TryGetDataPoints(fromDataPointId, out var baseDataPoints)
				&& rootDomain.GetDevice(toDeviceDomainId, toDeviceId, out var toDevice)
				&& toDevice.TryGetDataPoints(new List<string> { toDataPointId }, out var delegateDataPoints))
			{
				FromDataPoints = baseDataPoints;
				ToDataPoint = delegateDataPoints.FirstOrDefault();
				if (CheckFileStoreTypeNotExistInDataPoint())
				{
					return true;
				}
			}

			return false;
		}
		
		private bool CheckFileStoreTypeNotExistInDataPoint()
		{
			bool isBaseDataPointTypeFileStore = FromDataPoints.ToList().Exists(x => x.DataType.SimpleType.type == PropertyType.filestore );
			bool isDelegateDataPointTypeFileStore = ToDataPoint.DataType.SimpleType.type == PropertyType.filestore ;

			//If one of them is file store type, the check fails. 
			return !(isBaseDataPointTypeFileStore || isDelegateDataPointTypeFileStore);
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

		public static bool Deserialize(string xml, out PropertyConversionSpecificToInherited obj, out Exception exception)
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

		public static bool Deserialize(string xml, out PropertyConversionSpecificToInherited obj)
		{
			return Deserialize(xml, out obj, out Exception _);
		}

		public static PropertyConversionSpecificToInherited Deserialize(string xml)
		{
			using (StringReader stringReader = new StringReader(xml))
			{
				return (PropertyConversionSpecificToInherited)Serializer.Deserialize(XmlReader.Create(stringReader));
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

		public static bool LoadFromFile(string fileName, out PropertyConversionSpecificToInherited obj, out Exception exception)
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

		public static bool LoadFromFile(string fileName, out PropertyConversionSpecificToInherited obj)
		{
			return LoadFromFile(fileName, out obj, out Exception _);
		}

		public static PropertyConversionSpecificToInherited LoadFromFile(string fileName)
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
