namespace Dratavo.Connect.SemanticEngine.Parser
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;
    using Dratavo.Connect.Common.Definitions.ParsingUtilities;
    using Serilog;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class Dict
    {
        
        private Key keyField;
        
        private Value valueField;

        private static XmlSerializer serializer;

        public bool Initialize()
        {
            if (!keyField.Exists("Key")) 
            {
                Log.Error("Initialization of dictionary datatype failed. Key does not exist");
                return false;
            }
    
            if (!valueField.Exists("Value"))
            {
                Log.Error("Initialization of dictionary datatype failed. Value does not exist");
                return false;
            };
    
            if (!this.Key.DataType.Initialize(false))
            {
                Log.Error("Initialization of dictionary datatype failed. Key datatype is not valid");
                return false;
            }
    
            if (!this.Value.DataType.Initialize(false))
            {
                Log.Error("Initialization of dictionary datatype failed. Value datatype is not valid");
                return false;
            }
    
            if (this.Key.DataType.SimpleType is null)
            {
                Log.Error("Initialization of dictionary datatype failed. Key should be a SimpleType");
                return false;
            }
    
            return true;
        }

        public Key Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }

        public Value Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                serializer ??= new XmlSerializer(typeof(Dict));
                return serializer;
            }
        }
        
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
        
        public static bool Deserialize(string xml, out Dict obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out Dict obj)
        {
            Exception? e0 = null;
            return Deserialize(xml, out obj, out e0);
        }

        public static Dict Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return (Dict)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))!;
            }
            finally
            {
                stringReader?.Dispose();
            }
        }
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual bool SaveToFile(string fileName, out Exception? exception)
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
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter? sw = null;
            try
            {
                var xml = Serialize();
                var xmlFile = new FileInfo(fileName);
                sw = xmlFile.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally
            {
                sw?.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out Dict obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out Dict obj)
        {
            Exception? e0 = null;
            return LoadFromFile(fileName, out obj, out e0);
        }

        public static Dict LoadFromFile(string fileName)
        {
            FileStream? fs = null;
            StreamReader? sr = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string xml = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return Deserialize(xml);
            }
            finally
            {
                fs?.Dispose();
                sr?.Dispose();
            }
        }
        // GetLogger shortcut.
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class Domain
    {
        
        private List<Script> scriptsField;
        
        private List<Domain> importsField;
        
        private List<ModuleDef> modulesField;
        
        private List<Device> devicesField;
        
        private string idField;

        private static XmlSerializer serializer;

        [XmlIgnore]
        public Dictionary<string, Domain> ImportedDomainsDict { get; private set; }
        
        [XmlIgnore]
        public Dictionary<string, ModuleDef> ImportedModulesDict { get; private set; }
        
        [XmlIgnore]
        public Dictionary<string, Device> DevicesDict { get; private set; }
        
        [XmlIgnore]
        public Dictionary<string, ModuleDef> ModulesDict { get; private set; }
        
        public bool Initialize()
        {
            ImportedDomainsDict = [];
            ImportedModulesDict = [];
            DevicesDict = [];
            ModulesDict = [];
    
            if (!id.Exists("id"))
            {
                Log.Error("{Type} : {Id} Initialization failed. Id property does not exist in Domain", this.GetType(), id);
                return false;
            }

            if (!id.IsValidRestrictedId(false))
            {
                Log.Error("{Type} : {Id} Initialization failed. Validation failed for Id Property", this.GetType(), id);
                return false;
            }

            if (!this.Imports.All(item => item.Initialize()))
            {
                Log.Error("{Type} : {Id} Initialization failed. Domain imports could not be initialized", this.GetType(), id);
                return false;
            }

            if (!InitializeImportedDomainDict())
            {
                Log.Error("{Type} : {Id} Initialization failed. Domain dictionary could not be initialized", this.GetType(), id);
                return false;
            }

            if (!ModulesDict.TryAddItems(this.Modules, "id"))
            {
                Log.Error("{Type} : {Id} Initialization failed. Could not add items to modules dictionary", this.GetType(), id);
                return false;
            }

            if (!this.Modules.All(item => item.Initialize(this)))
            {
                Log.Error("{Type} : {Id} Initialization failed. Modules could not be initialized", this.GetType(), id);
                return false;
            }

            if (!DevicesDict.TryAddItems(this.Devices, "id"))
            {
                Log.Error("{Type} : {Id} Initialization failed. Could not add items to device dictionary", this.GetType(), id);
                return false;
            }

            if (!this.Devices.All(item => item.Initialize(this)))
            {
                Log.Error("{Type} : {Id} Initialization failed. Devices could not be initialized", this.GetType(), id);
                return false;
            }

            if (!Scripts.All(item => item.Initialize()))
            {
                Log.Error("{Type} : {Id} Initialization failed. Scripts could not be initialized", this.GetType(), id);
                return false;
            }

            return true;
        }
        
        public bool GetDevice(string domainId, string deviceId, out Device device)
        {
            device = null;
            bool returnValue = true;
            bool check = true;

            if (!id.Equals(domainId))
            {
                returnValue = false;
            }
            else if (!DevicesDict.TryGetValue(deviceId, out device))
            {
                returnValue = false;
            }

            if (id.Equals(domainId))
            {
                check = false;
            }
            else if (!ImportedDomainsDict.TryGetValue(domainId, out Domain? domain))
            {
                check = false;
            }
            else if (!domain.GetDevice(domainId, deviceId, out device))
            {
                check = false;
            }

            returnValue = returnValue | check;
            if (!(returnValue))
            {
                Log.Error("Device with id {DeviceId} does not belongs to Domain with id {DomainId}", deviceId, domainId);
            }
            return returnValue;
        }
        
        public bool GetModule(string domainId, string moduleName, out ModuleDef module)
        {
            module = null;
            bool returnValue= true;
            bool check = true;

            if (!id.Equals(domainId))
            {
                returnValue = false;
            }
            else if (!ModulesDict.TryGetValue(moduleName, out module))
            {
                returnValue = false;
            }

            if (id.Equals(domainId))
            {
                check = false;
            }
            else if (!ImportedDomainsDict.TryGetValue(domainId, out Domain? domain))
            {
                check = false;
            }
            else if (!domain.GetModule(domainId, moduleName, out module))
            {
                check = false;
            }

            returnValue = returnValue | check;
            if (!returnValue)
            {
                Log.Error("Module with name {ModuleName} does not belongs to Domain with id {DomainId}", moduleName, domainId);
            }
            return returnValue;
        }
        
        private bool InitializeImportedDomainDict()
        {
            bool retVal = true;
            retVal &= ImportedDomainsDict.TryAddItems(this.Imports, "id");

            foreach (Domain domain in this.Imports)
            {
                List<Domain> allImports = domain.ImportedDomainsDict.Values.ToList();
                retVal &= ImportedModulesDict.TryAddItems(domain.ImportedModulesDict.Values.ToList(), "id");
                retVal &= ImportedModulesDict.TryAddItems(domain.Modules, "id");
                retVal &= ImportedDomainsDict.TryAddItems(allImports, "id");
            }

            return retVal;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Script", IsNullable=false)]
        public List<Script> Scripts {
            get {
                return this.scriptsField;
            }
            set {
                this.scriptsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Domain", IsNullable=false)]
        public List<Domain> Imports {
            get {
                return this.importsField;
            }
            set {
                this.importsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ModuleClass", IsNullable=false)]
        public List<ModuleDef> Modules {
            get {
                return this.modulesField;
            }
            set {
                this.modulesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Device", IsNullable=false)]
        public List<Device> Devices {
            get {
                return this.devicesField;
            }
            set {
                this.devicesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                serializer ??= new XmlSerializer(typeof(Domain));
                return serializer;
            }
        }
        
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
        
        public static bool Deserialize(string xml, out Domain obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out Domain obj)
        {
            Exception? e0 = null;
            return Deserialize(xml, out obj, out e0);
        }

        public static Domain Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return (Domain)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))!;
            }
            finally
            {
                stringReader?.Dispose();
            }
        }
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual bool SaveToFile(string fileName, out Exception? exception)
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
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter? sw = null;
            try
            {
                var xml = Serialize();
                var xmlFile = new FileInfo(fileName);
                sw = xmlFile.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally
            {
                sw?.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out Domain obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out Domain obj)
        {
            Exception? e0 = null;
            return LoadFromFile(fileName, out obj, out e0);
        }

        public static Domain LoadFromFile(string fileName)
        {
            FileStream? fs = null;
            StreamReader? sr = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string xml = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return Deserialize(xml);
            }
            finally
            {
                fs?.Dispose();
                sr?.Dispose();
            }
        }
        // GetLogger shortcut.
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class ExtendsDevice
    {
        
        private string domainField;
        
        private string deviceField;

        private static XmlSerializer serializer;

        [XmlIgnore]
        public Device ExtendsFrom { get; private set; }
        
        public bool Initialize(Domain rootDomain)
        {
            if (!domain.Exists("domain")) 
            {
                Log.Error(
                    "{Type} with domain {Domain} and device {Device}. Initialization failed. Domain property does not exist in ExtendsDevice", 
                    GetType(), domain, device
                );
                return false;
            }
    
            if (string.IsNullOrWhiteSpace(domain))
            {
                Log.Error(
                    "{Type} with domain {Domain} and device {Device}. Initialization failed. Domain is null", 
                    GetType(), domain, device
                );
                return false;
            }
    
            if (!device.Exists("device"))
            {
                Log.Error(
                    "{Type} with domain {Domain} and device {Device}. Initialization failed. Device property does not exist in ExtendsDevice", 
                    GetType(), domain, device
                );
                return false;
            };
    
            if (string.IsNullOrWhiteSpace(device))
            {
                Log.Error(
                    "{Type} with domain {Domain} and device {Device}. Initialization failed. Device is null", 
                    GetType(), domain, device
                );
                return false;
            }
    
            if (!InitExtendsFrom(rootDomain, domain, device))
            {
                Log.Error(
                    "{Type} with domain {Domain} and device {Device}. Initialization failed. Device does not exist in root domain",
                    GetType(), domain, device
                );
                return false;
            }
    
            return true;
        }
        
        private bool InitExtendsFrom(Domain rootDomain, string domain, string device)
        {
            if (rootDomain.GetDevice(this.domain, this.device, out Device? foundDevice))
            {
                ExtendsFrom = foundDevice;
                return true;
            }
    
            return false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string domain {
            get {
                return this.domainField;
            }
            set {
                this.domainField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        private static XmlSerializer Serializer
        {
            get
            {
                serializer ??= new XmlSerializer(typeof(ExtendsDevice));
                return serializer;
            }
        }
        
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
        
        public static bool Deserialize(string xml, out ExtendsDevice obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out ExtendsDevice obj)
        {
            Exception? e0 = null;
            return Deserialize(xml, out obj, out e0);
        }

        public static ExtendsDevice Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return (ExtendsDevice)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))!;
            }
            finally
            {
                stringReader?.Dispose();
            }
        }
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual bool SaveToFile(string fileName, out Exception? exception)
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
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter? sw = null;
            try
            {
                var xml = Serialize();
                var xmlFile = new FileInfo(fileName);
                sw = xmlFile.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally
            {
                sw?.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out ExtendsDevice obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out ExtendsDevice obj)
        {
            Exception? e0 = null;
            return LoadFromFile(fileName, out obj, out e0);
        }

        public static ExtendsDevice LoadFromFile(string fileName)
        {
            FileStream? fs = null;
            StreamReader? sr = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string xml = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return Deserialize(xml);
            }
            finally
            {
                fs?.Dispose();
                sr?.Dispose();
            }
        }
        // GetLogger shortcut.
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class Event
    {
        
        private List<DataPoint> dataField;
        
        private string idField;
        
        private string nameField;

        private static XmlSerializer serializer;

        private readonly Dictionary<string, DataPoint> dataPointsDictionary = [];

        [XmlIgnore]
        public IReadOnlyDictionary<string, DataPoint> DataPointsMap => dataPointsDictionary;
        
        [XmlIgnore]
        public string LongId { get; private set; }
        
        public bool Initialize(string prefix)
        {
            if (!this.Data.All(x => x.Initialize(prefix)))
            {
                Log.Error("{Type} Initialization failed. Data could not be initialized", GetType());
                return false;
            }
    
            if (!this.dataPointsDictionary.TryAddItems(this.Data, "id"))
            {
                Log.Error("{Type} Initialization failed. Could not add items to data points dictionary", GetType());
                return false;
            }
    
            if (!id.Exists("id"))
            {
                Log.Error("{Type} Initialization failed. Id property does not exist in Event", GetType());
                return false;
            }
    
            if (!id.IsValidRestrictedId(false))
            {
                Log.Error("{Type} Initialization failed. Validation failed for Id Property", GetType());
                return false;
            }
    
            if (!name.Exists("name"))
            {
                Log.Error("{Type} Initialization failed. Name property does not exist in Event", GetType());
                return false;
            }
    
            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error("{Type} Initialization failed. Name is null", GetType());
                return false;
            }
    
            LongId = prefix + "#" + id;
    
            return true;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("DataPoint", IsNullable=false)]
        public List<DataPoint> Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="Name")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        private static XmlSerializer Serializer
        {
            get
            {
                serializer ??= new XmlSerializer(typeof(Event));
                return serializer;
            }
        }
        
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
        
        public static bool Deserialize(string xml, out Event obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out Event obj)
        {
            Exception? e0 = null;
            return Deserialize(xml, out obj, out e0);
        }

        public static Event Deserialize(string xml)
        {
            StringReader? stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                return (Event)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))!;
            }
            finally
            {
                stringReader?.Dispose();
            }
        }
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual bool SaveToFile(string fileName, out Exception? exception)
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
        
        /// <summary>Saves the XML document to a specified file.</summary>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter? sw = null;
            try
            {
                var xml = Serialize();
                var xmlFile = new FileInfo(fileName);
                sw = xmlFile.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally
            {
                sw?.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out Event obj, out Exception? exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out Event obj)
        {
            Exception? e0 = null;
            return LoadFromFile(fileName, out obj, out e0);
        }

        public static Event LoadFromFile(string fileName)
        {
            FileStream? fs = null;
            StreamReader? sr = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string xml = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return Deserialize(xml);
            }
            finally
            {
                fs?.Dispose();
                sr?.Dispose();
            }
        }
        // GetLogger shortcut.
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    }
}
