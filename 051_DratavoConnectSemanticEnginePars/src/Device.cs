using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Serilog;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public class Device
    {
        private List<ExtendsDevice> extensionsField;

        private List<ModuleDef> modulesField;

        private Conversions conversionsField;

        private List<SubDevice> subDevicesField;

        private DeviceFingerprint deviceFingerprintField;
        private FirmwareTracker firmwareTrackerField;

        private SupportedProtocols supportedProtocolsField;

        private string idField;

        private string nameField;

        private bool abstractField;

        private bool abstractFieldSpecified;

        private bool hideField;

        private bool isAgentField;

        private bool isLinkedPrinterField;

        private bool hideFieldSpecified;

        private string remoteControlTemplateField;

        private DeviceRemoteControlCapability remoteControlCapabilityField;

        private bool remoteControlCapabilityFieldSpecified;

        private string oemGroupField;

        [XmlIgnore]
        public Dictionary<string, Action> ActionsMap { get; private set; } = new Dictionary<string, Action>();
        [XmlIgnore]
        public Dictionary<string, DataPoint> DataPointsMap { get; private set; } = new Dictionary<string, DataPoint>();
        [XmlIgnore]
        public Dictionary<string, Event> EventsMap { get; private set; } = new Dictionary<string, Event>();

        [XmlIgnore]
        public Dictionary<string, DataPoint> CompleteDataPointsMap { get; private set; } = new Dictionary<string, DataPoint>();

        [XmlIgnore]
        public Dictionary<string, Action> CompleteActionsMap { get; private set; } = new Dictionary<string, Action>();

        [XmlIgnore]
        public Dictionary<string, Event> CompleteEventsMap { get; private set; } = new Dictionary<string, Event>();

        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        public bool Initialize(Domain rootDomain)
        {
            ActionsMap = new Dictionary<string, Action>();
            DataPointsMap = new Dictionary<string, DataPoint>();
            EventsMap = new Dictionary<string, Event>();

            if (!PropertyHelper.Exists(id, nameof(id)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Id property does not exist in Device",
                    GetType(), id);
                return false;
            }

            if (!PropertyHelper.IsValidRestrictedId(id))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Validation failed for Id",
                    GetType(), id);
                return false;
            }

            if (!PropertyHelper.Exists(name, nameof(name)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Name property does not exist in Device",
                    GetType(), id);
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Name is null",
                    GetType(), id);
                return false;
            }

            if (!Extensions.All(item => item.Initialize(rootDomain)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Extensions could not be initialized",
                    GetType(), id);
                return false;
            }

            if (!PropertyHelper.Exists(Modules, nameof(Modules)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Modules property does not exist in Device",
                    GetType(), id);
                return false;
            }

            if (Modules.Count <= 0)
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Count of modules is < 0",
                    GetType(), id);
                return false;
            }

            if (!Modules.All(item => item.Initialize(rootDomain)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Modules could not be initialized",
                    GetType(), id);
                return false;
            }

            if (!InitMaps())
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Maps could not be initialized",
                    GetType(), id);
                return false;
            }

            if (!TryTieActionInputToDataPoint())
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Action inputs and Data point could not be tied",
                    GetType(), id);
                return false;
            }

            if (!CompleteActionsMap.Values.All(x => x.ValidateConditionalConstraints()))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Constraints could not be validated",
                    GetType(), id);
                return false;
            }

            if (Conversions != null && !Conversions.Initialize(this, rootDomain))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Conversions could not be initialized",
                    GetType(), id);
                return false;
            }

            if (!SubDevices.All(item => item.Initialize(rootDomain)))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Sub devices could not be initialized",
                    GetType(), id);
                return false;
            }

            if (!EvaluateFingerPrintCondition(rootDomain))
            {
                Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Fingerprint evaluation failed",
                     GetType(), id);
                return false;
            }

            if (!CheckOverrides())
            {
                Log.Warning("Initializing device: {Type} with id {S}: Initialization will pass but datapoint overrides are not valid",
                     GetType(), id);
            }

            if (FirmwareTracker != null)
            {
                if (!FirmwareTracker.Initialize())
                {
                    Log.Error("Initializing device: {Type} with id {S}: Initialization failed. Firmware tracker could not be initialized",
                         GetType(), id);
                    return false;
                }
            }
            else
            {
                Log.Information("Initializing device: {Type} with id {S}: Initialization will pass but Firmware Tracker is null",
                     GetType(), id);
            }

            return true;
        }

        private bool EvaluateFingerPrintCondition(Domain rootDomain)
        {
            if (DeviceFingerprint == null)
            {
                return true;
            }

            return EvaluateInnerFingerPrintAndLogic(rootDomain) || DeviceFingerprint.useInternalDeviceId;
        }

        private bool EvaluateInnerFingerPrintAndLogic(Domain rootDomain)
        {
            if (DeviceFingerprint.FingerprintElement == null)
            {
                return false;
            }

            if (DeviceFingerprint.FingerprintElement.Count <= 0)
            {
                return false;
            }

            if (!DeviceFingerprint.FingerprintElement.All(item => item.Initialize(this, rootDomain)))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(DeviceFingerprint.actionId))
            {
                return false;
            }

            return CompleteActionsMap.TryGetValue(DeviceFingerprint.actionId, out _) ||
                   CompleteEventsMap.TryGetValue(DeviceFingerprint.actionId, out _);
        }

        public bool GetAction(string actionId, out Action? action)
        {
            action = null;
            if (CompleteActionsMap.TryGetValue(actionId, out action))
            {
                return true;
            }
            Log.Error("Action with id {ActionId} does not belongs to {Type} with id {Id}", actionId, GetType(), id);
            return false;
        }

        public bool TryGetDataPoints(IList<string> dataPointIds, out IList<DataPoint> dataPoints)
        {
            dataPoints = [];

            foreach (var dataPointId in dataPointIds)
            {
                if (!CompleteDataPointsMap.TryGetValue(dataPointId, out var dataPoint))
                {
                    Log.Error("DataPoint with id {DataPointId} does not belongs to {Type} with id {Id}", dataPointId, GetType(), id);
                    return false;
                }

                dataPoints.Add(dataPoint);
            }

            return true;
        }

        private bool InitMaps()
        {
            var result = true;

            foreach (var module in Modules)
            {
                result &= ActionsMap.TryAddItems(module.ActionsMap.Values.ToList(), "LongId");
                result &= DataPointsMap.TryAddItems(module.DataPointsMap.Values.ToList(), "LongId");
                result &= EventsMap.TryAddItems(module.EventsMap.Values.ToList(), "LongId");

                result &= CompleteDataPointsMap.TryAddItems(module.DataPointsMap.Values.ToList(), "LongId");
                result &= CompleteActionsMap.TryAddItems(module.ActionsMap.Values.ToList(), "LongId");
                result &= CompleteEventsMap.TryAddItems(module.EventsMap.Values.ToList(), "LongId");
            }

            foreach (var ex in Extensions)
            {
                var root = ex.ExtendsFrom;
                result &= CompleteDataPointsMap.TryAddItems(root.CompleteDataPointsMap.Values.ToList(), "LongId");
                result &= CompleteActionsMap.TryAddItems(root.CompleteActionsMap.Values.ToList(), "LongId");
                result &= CompleteEventsMap.TryAddItems(root.CompleteEventsMap.Values.ToList(), "LongId");
            }

            return result;
        }

        private bool TryTieActionInputToDataPoint()
        {
            return ActionsMap.Values.Aggregate(true, (current, action) => current && action.TryTieActionInputToDataPoint(CompleteDataPointsMap));
        }

        private bool CheckOverrides()
        {
            var result = true;

            var parentDatapoints = CompleteDataPointsMap.Except(DataPointsMap).ToDictionary(x=>x.Key, x=>x.Value);

            foreach (var dp in DataPointsMap)
            {
                if (dp.Value.overrides.Count > 0 && !parentDatapoints.ContainsKey(dp.Value.overrides.First()))
                {
                    Log.Warning("{First} does not exist in parent device for {Name}", dp.Value.overrides.First(), name);
                    result = false;
                }
            }

            return result;
        }


        [XmlArrayItemAttribute("ExtendsDevice", IsNullable = false)]
        public List<ExtendsDevice> Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [XmlArrayItemAttribute("Module", IsNullable = false)]
        public List<ModuleDef> Modules
        {
            get
            {
                return this.modulesField;
            }
            set
            {
                this.modulesField = value;
            }
        }

        public Conversions Conversions
        {
            get
            {
                return this.conversionsField;
            }
            set
            {
                this.conversionsField = value;
            }
        }

        [XmlArrayItemAttribute("SubDevice", IsNullable = false)]
        public List<SubDevice> SubDevices
        {
            get
            {
                return this.subDevicesField;
            }
            set
            {
                this.subDevicesField = value;
            }
        }

        public DeviceFingerprint DeviceFingerprint
        {
            get
            {
                return this.deviceFingerprintField;
            }
            set
            {
                this.deviceFingerprintField = value;
            }
        }
        public FirmwareTracker FirmwareTracker
        {
            get
            {
                return this.firmwareTrackerField;
            }
            set
            {
                this.firmwareTrackerField = value;
            }
        }

        [XmlElementAttribute("SupportedProtocols", IsNullable = false)]
        public SupportedProtocols SupportedProtocols
        {
            get
            {
                return this.supportedProtocolsField;
            }
            set
            {
                this.supportedProtocolsField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "Name")]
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

        [XmlAttributeAttribute()]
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

        [XmlAttributeAttribute()]
        public bool @abstract
        {
            get
            {
                return this.abstractField;
            }
            set
            {
                this.abstractField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool abstractSpecified
        {
            get
            {
                return this.abstractFieldSpecified;
            }
            set
            {
                this.abstractFieldSpecified = value;
            }
        }

        [XmlAttributeAttribute()]
        public bool hide
        {
            get
            {
                return this.hideField;
            }
            set
            {
                this.hideField = value;
            }
        }

        [XmlAttributeAttribute()]
        public bool isAgent
        {
            get
            {
                return this.isAgentField;
            }
            set
            {
                this.isAgentField = value;
            }
        }

        [XmlAttributeAttribute()]
        public bool isLinkedPrinter
        {
            get
            {
                return this.isLinkedPrinterField;
            }
            set
            {
                this.isLinkedPrinterField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool hideSpecified
        {
            get
            {
                return this.hideFieldSpecified;
            }
            set
            {
                this.hideFieldSpecified = value;
            }
        }

        [XmlAttributeAttribute()]
        public string remoteControlTemplate
        {
            get
            {
                return this.remoteControlTemplateField;
            }
            set
            {
                this.remoteControlTemplateField = value;
            }
        }

        [XmlAttributeAttribute()]
        public DeviceRemoteControlCapability remoteControlCapability
        {
            get
            {
                return this.remoteControlCapabilityField;
            }
            set
            {
                this.remoteControlCapabilityField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool remoteControlCapabilitySpecified
        {
            get
            {
                return this.remoteControlCapabilityFieldSpecified;
            }
            set
            {
                this.remoteControlCapabilityFieldSpecified = value;
            }
        }

        [XmlAttributeAttribute()]
        public string oemGroup
        {
            get
            {
                return this.oemGroupField;
            }
            set
            {
                this.oemGroupField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(Device));
                }

                return serializer;
            }
        }

        /// <summary>
        /// Serializes current Device object into an XML document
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
        /// Deserializes workflow markup into an Device object
        /// </summary>
        /// <param name="obj">Output Device object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out Device? obj, out Exception? exception)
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

        public static bool Deserialize(string xml, out Device? obj)
        {
            Exception? exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static Device? Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return ((Device)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally
            {
                stringReader?.Dispose();
            }
        }

        /// <summary>
        /// Serializes current Device object into file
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
        /// Deserializes xml markup from file into an Device object
        /// </summary>
        /// <param name="fileName">Full path of xml file to load</param>
        /// <param name="obj">Output Device object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out Device? obj, out Exception? exception)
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

        public static bool LoadFromFile(string fileName, out Device? obj)
        {
            Exception? exception;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Device? LoadFromFile(string fileName)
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
