namespace Dratavo.IoT.ProtocolDefinitions.Parser {
    using Newtonsoft.Json;
    using Dratavo.IoT.Common.Definitions.ParsingUtilities;
    using Dratavo.IoT.SemanticEngine;
    using Dratavo.IoT.SemanticEngine.Models;
    using Dratavo.IoT.SemanticEngine.Models.Data;
    using Dratavo.IoT.SemanticEngine.Models.Operations;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [Serializable()]
    [JsonObject(MemberSerialization.Fields)]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class Domain : IDomain {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<string, MessageCollection> messages = new Dictionary<string, MessageCollection>();

        private readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();

        [JsonIgnore]
        [XmlIgnore]
        private ISemanticEngine semanticEngine;

        private List<Domain> importsField;

        private List<MessageCollection> messagesField;

        private List<Transaction> transactionsField;

        private ProtocolDefinition protocolDefinitionField;

        public Domain() {
        }

        [XmlArrayItemAttribute("Domain", IsNullable=false)]
        public List<Domain> Imports {
            get {
                return this.importsField;
            }
            set {
                this.importsField = value;
            }
        }

        [XmlArrayItemAttribute("Message", IsNullable=false)]
        public List<MessageCollection> Messages {
            get {
                return this.messagesField;
            }
            set {
                this.messagesField = value;
            }
        }

        [XmlIgnore]
        public List<MessageCollection> AllMessages {
            get {
                return messages.Values.ToList();
            }
        }

        [XmlArrayItemAttribute("Transaction", IsNullable=false)]
        public List<Transaction> Transactions {
            get {
                return this.transactionsField;
            }
            set {
                this.transactionsField = value;
            }
        }

        public ProtocolDefinition ProtocolDefinition {
            get {
                return this.protocolDefinitionField;
            }
            set {
                this.protocolDefinitionField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(Domain));
                }
                return serializer;
            }
        }

        public bool Initialize(ISemanticEngine engine, StringBuilder builder) {
            semanticEngine = engine;

            if (!PropertyHelper.Exists(ProtocolDefinition, "ProtocolDefinition")) {
                Log.Error("{Type} Initialization failed. ProtocolDefinition property does not exist in Domain", GetType());
                return false;
            }

            if (!IsImportInitialized(engine)) {
                Log.Error("{Type} Initialization failed. Import could not be initialized", GetType());
                return false;
            }

            if (!IsMessageInitialized()) {
                Log.Error("{Type} Initialization failed. Message could not be initialized", GetType());
                return false;
            }

            if (!IsTransactionInitialized()) {
                Log.Error("{Type} Initialization failed. Transaction could not be initialized", GetType());
                return false;
            }

            if (!ProtocolDefinition.Initialize(this)) {
                Log.Error("{Type} Initialization failed. Protocol Definition could not be initialized", GetType());
                return false;
            }

            return true;
        }

        private bool IsImportInitialized(ISemanticEngine engine) {
            if (Imports == null) {
                return true;
            }

            if (Imports.All(d => d.InitializeImportedDomain(engine, messages, transactions))) {
                return true;
            }

            return false;
        }

        private bool IsMessageInitialized() {
            if (Messages == null) {
                return true;
            }

            if (!messages.TryAddItems(Messages, "id")) {
                return false;
            }

            if (!Messages.All(d => d.Initialize(this))) {
                return false;
            }

            return true;
        }

        private bool IsTransactionInitialized() {
            if (Transactions == null) {
                return true;
            }

            if (!transactions.TryAddItems(Transactions, "id")) {
                return false;
            }

            if (!Transactions.All(d => d.Initialize(this))) {
                return false;
            }

            return true;
        }

        public bool TryGetMessage(string messageId, out MessageCollection message) {
            if (messages.TryGetValue(messageId, out message)) {
                return true;
            }

            Log.Error("Failed to find message with id:{MessageId}", messageId);
            return false;
        }

        public bool TryGetTransaction(string transactionId, out Transaction transaction) {
            if (transactions.TryGetValue(transactionId, out transaction)) {
                return true;
            }

            Log.Error("Failed to find transaction with trid:{TransactionId}", transactionId);
            return false;
        }

        public bool TryGetSemanticProperty(string propertyId, out ISemanticProperty property) {
            property = semanticEngine.GetProperty(propertyId);
            if (property != null) {
                return true;
            }

            Log.Error("Failed to find semantic property with id:{PropertyId}", propertyId);
            return false;
        }

        public bool TryGetSemanticEntity(string entityId, out ISemanticEntity entity) {
            entity = semanticEngine.GetSemanticEntity(entityId);

            if (entity != null) {
                return true;
            }

            Log.Error("Failed to find semantic entity with id:{EntityId}", entityId);
            return false;
        }

        public bool TryGetDevice(string deviceId, out Device device) {
            device = ProtocolDefinition.Devices.FirstOrDefault(x => x.id == deviceId);

            if (device != null) {
                return true;
            }

            Log.Error("Failed to find device with Id {DeviceId}", deviceId);
            return false;
        }

        public ISemanticOperation GetSemanticOperation(string operationId) {
            return semanticEngine.GetOperation(operationId);
        }

        public bool IsValidDeviceTransaction(string deviceId, string transactionSemanticId) {
            var entity = semanticEngine.GetSemanticEntity(deviceId);

            if (entity == null) {
                return false;
            }

            if (entity.IsActionHidden(transactionSemanticId)) {
                Log.Information("Semantic representation for transaction: {TransactionSemanticId} for deviceId: {DeviceId} is hidden. Validating anyways.",
                    transactionSemanticId, deviceId);
                return true;
            }

            if (!entity.TryGetOperation(transactionSemanticId, out var transaction)) {
                return false;
            }

            ISemanticEntityOperation inherentConversion = null;
            var containsInherentConversion = !entity.IsInheritedOperation(transactionSemanticId) ||
                                             !entity.TryGetOperationConversion(transactionSemanticId, out inherentConversion);

            if (!containsInherentConversion &&
                inherentConversion != null &&
                inherentConversion.Operation.HideCondition != null &&
                inherentConversion.Operation.HideCondition.HideProtocolConditions != null &&
                inherentConversion.Operation.HideCondition.HideProtocolConditions.Any(x => x == ProtocolDefinition.id)) {
                return true;
            }

            return containsInherentConversion;
        }

        public bool IsValidSpecificDeviceProperty(string deviceId, string propertyId) {
            var entity = semanticEngine.GetSemanticEntity(deviceId);

            if (entity == null) {
                return false;
            }

            if (!entity.TryGetProperty(propertyId, out var entityProperty)) {
                return false;
            }

            return !entity.IsInheritedProperty(propertyId) || !entity.InheritedPropertyHasConversion(propertyId);
        }

        internal bool InitializeImportedDomain(ISemanticEngine engine, Dictionary<string, MessageCollection> domainMessages,
            Dictionary<string, Transaction> domainTransactions) {
            semanticEngine = engine;

            var isImportSuccessful = !(Imports?.Any(d => !d.InitializeImportedDomain(engine, domainMessages, domainTransactions)) ?? false);
            if (!isImportSuccessful) {
                Log.Error("Imported domain initialization failed.");
                return false;
            }

            if (!IsDomainMessageInitialized(domainMessages)) {
                Log.Error("Imported domain initialization failed. Domain message could not be initialized");
                return false;
            }

            if (!IsDomainTransactionInitialized(domainTransactions)) {
                Log.Error("Imported domain initialization failed. Domain transaction could not be initialized");
                return false;
            }

            return true;
        }

        private bool IsDomainMessageInitialized(Dictionary<string, MessageCollection> domainMessages) {
            if (Messages == null) {
                return true;
            }

            if (!messages.TryAddItems(Messages, "id")) {
                return false;
            }

            if (!domainMessages.TryAddItems(Messages, "id")) {
                return false;
            }

            if (!Messages.All(d => d.Initialize(this))) {
                return false;
            }

            return true;
        }

        private bool IsDomainTransactionInitialized(Dictionary<string, Transaction> domainTransactions) {
            if (Transactions == null) {
                return true;
            }

            if (!transactions.TryAddItems(Transactions, "id")) {
                return false;
            }

            if (!domainTransactions.TryAddItems(Transactions, "id")) {
                return false;
            }

            if (!Transactions.All(d => d.Initialize(this))) {
                return false;
            }

            return true;
        }

        public Domain Merge(IDomain domain) {
            var messages = new StringBuilder();
            messages.Append("Merging Domains:\n");


            var deviceSuccess = MergeDevices(domain, messages);
            var transactionSuccess = MergeTransactions(domain, messages);
            var messageResult = MergeMessages(domain, messages);

            messages.Append($"Finished Merging Protocol {domain.ProtocolDefinition.name}\n");
            Log.Debug("{Message}", messages.ToString());

            if (!transactionSuccess || !deviceSuccess) {
                return null;
            }

            return messageResult;
        }

        private Domain MergeMessages(IDomain domain, StringBuilder logMessages) {
            var primary = this;
            var secondary = domain as Domain;

            if (domain == null || this == null) {
                logMessages.Append($"Failed to merge messages in {domain.ProtocolDefinition.name}");
            }

            foreach (var m in secondary.Messages.ToList()) {
                var merged = false;
                foreach (var t in primary.Messages.ToList()) {
                    if (m.id == t.id) {
                        merged = true;
                    }
                }

                if (!merged) {
                    try {
                        primary.Messages.Add(m);
                    } catch (Exception e) {
                        logMessages.Append($"Failed to merge Message {m.id} in {ProtocolDefinition.name}");
                    }
                }
            }

            return primary;
        }

        private bool MergeTransactions(IDomain domain, StringBuilder logMessages) {
            var transactionsToMerge = new List<Transaction>();
            foreach (var t in domain.Transactions ?? new List<Transaction>()) {
                var merged = false;
                foreach (var t2 in Transactions ?? new List<Transaction>()) {
                    if (t.id == t2.id) {
                        merged = true;
                    }
                }

                if (!merged) {
                    try {
                        transactionsToMerge.Add(t);
                    } catch (Exception e) {
                        logMessages.Append($"Failed to merge Transaction {t.id} in {ProtocolDefinition.name}");
                        return false;
                    }
                }
            }

            if (transactionsToMerge.Count > 0) {
                (Transactions ?? (Transactions = new List<Transaction>())).AddRange(transactionsToMerge);
            }

            return true;
        }

        private bool MergeDevices(IDomain domain, StringBuilder logMessages) {
            var devicesToMerge = new List<Device>();
            foreach (var d in domain.ProtocolDefinition.Devices) {
                var merged = false;
                foreach (var g in ProtocolDefinition.Devices) {
                    if (d.id == g.id) {
                        merged = true;
                    }
                }

                if (!merged) {
                    try {
                        devicesToMerge.Add(d);
                    } catch (Exception e) {
                        logMessages.Append($"Failed to merge Device {d.id} in {ProtocolDefinition.name}");
                        return false;
                    }
                }
            }

            ProtocolDefinition.Devices.AddRange(devicesToMerge);

            return true;
        }

        public virtual string Serialize() {
            StreamReader reader = null;
            MemoryStream stream = null;

            try {
                stream = new MemoryStream();

                Serializer.Serialize(stream, this);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
                if ((stream != null)) {
                    stream.Dispose();
                }
            }
        }

        public static bool Deserialize(
            string xml,
            out Domain obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(
            string xml,
            out Domain obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static Domain Deserialize(string xml) {
            StringReader sr = null;
            try {
                sr = new StringReader(xml);
                var reader = XmlReader.Create(sr);
                return ((Domain)(Serializer.Deserialize(reader)));
            }
            finally {
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }

        public virtual bool SaveToFile(
            string fileName,
            out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            StreamWriter sw = null;
            try {
                string xml = Serialize();
                var fi = new FileInfo(fileName);
                sw = fi.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally {
                if ((sw != null)) {
                    sw.Dispose();
                }
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out Domain obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out Domain obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Domain LoadFromFile(string fileName) {
            FileStream file = null;
            StreamReader sr = null;



            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xml = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xml);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }
}
namespace Dratavo.IoT.ProtocolDefinitions.Parser {
    using Dratavo.IoT.Common.Definitions.DataTypes;
    using Dratavo.IoT.Common.Definitions.ParsingUtilities;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class FailureCase {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private Enumeration enumerationField;

        public bool Initialize() {
            if ((Enumeration.Value == null) || (Enumeration.Value.Count == 0)) {
                Log.Error("{Type} Initialization failed. No values provided for failure case", GetType());
                return false;
            }

            return true;
        }

        public Enumeration Enumeration {
            get {
                return this.enumerationField;
            }
            set {
                this.enumerationField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(FailureCase));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            StreamReader reader = null;
            MemoryStream stream = null;

            try {
                stream = new MemoryStream();

                Serializer.Serialize(stream, this);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
                if ((stream != null)) {
                    stream.Dispose();
                }
            }
        }

        public static bool Deserialize(
            string xml,
            out FailureCase obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(
            string xml,
            out FailureCase obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static FailureCase Deserialize(string xml) {
            StringReader sr = null;
            try {
                sr = new StringReader(xml);
                var reader = XmlReader.Create(sr);
                return ((FailureCase)(Serializer.Deserialize(reader)));
            }
            finally {
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }

        public virtual bool SaveToFile(
            string fileName,
            out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            StreamWriter sw = null;
            try {
                string xml = Serialize();
                var fi = new FileInfo(fileName);
                sw = fi.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally {
                if ((sw != null)) {
                    sw.Dispose();
                }
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out FailureCase obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out FailureCase obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static FailureCase LoadFromFile(string fileName) {
            FileStream file = null;
            StreamReader sr = null;



            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xml = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xml);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }
}
namespace Dratavo.IoT.ProtocolDefinitions.Parser {
    using Newtonsoft.Json;
    using Dratavo.IoT.Common.Definitions.ParsingUtilities;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [Serializable()]
    [JsonObject(MemberSerialization.Fields)]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class GoToBlock {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private string blockIdField;

        [XmlIgnoreAttribute()]
        public Block Reference {
            get; private set;
        }

        public bool Initialize(Transaction transaction) {
            Reference = null;

            if (!PropertyHelper.Exists(blockId, "blockId")) {
                Log.Error("{Type}:{BlockId} Initialization failed. BlockId property does not exist in GoToBlock", GetType(), blockId);
                return false;
            }

            if (!transaction.TBlocks.TryGetValue(blockId, out var temp)) {
                Log.Error("{Type}:{BlockId} Initialization failed. BlockId value is not present", GetType(), blockId);
                return false;
            }

            Reference = temp;
            return true;
        }

        [XmlAttributeAttribute(DataType="IDREF")]
        public string blockId {
            get {
                return this.blockIdField;
            }
            set {
                this.blockIdField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(GoToBlock));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            StreamReader reader = null;
            MemoryStream stream = null;

            try {
                stream = new MemoryStream();

                Serializer.Serialize(stream, this);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
                if ((stream != null)) {
                    stream.Dispose();
                }
            }
        }

        public static bool Deserialize(
            string xml,
            out GoToBlock obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(
            string xml,
            out GoToBlock obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static GoToBlock Deserialize(string xml) {
            StringReader sr = null;
            try {
                sr = new StringReader(xml);
                var reader = XmlReader.Create(sr);
                return ((GoToBlock)(Serializer.Deserialize(reader)));
            }
            finally {
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }

        public virtual bool SaveToFile(
            string fileName,
            out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            StreamWriter sw = null;
            try {
                string xml = Serialize();
                var fi = new FileInfo(fileName);
                sw = fi.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally {
                if ((sw != null)) {
                    sw.Dispose();
                }
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out GoToBlock obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out GoToBlock obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static GoToBlock LoadFromFile(string fileName) {
            FileStream file = null;
            StreamReader sr = null;



            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xml = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xml);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }
}
namespace Dratavo.IoT.ProtocolDefinitions.Parser {
    using Newtonsoft.Json;
    using Dratavo.IoT.Common.Definitions.ParsingUtilities;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [Serializable()]
    [JsonObject(MemberSerialization.Fields)]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    public class MessageCase  {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private ReceiveMessage receiveMessageField;

        private BlockAction blockActionField;

        public bool Initialize(IDomain domain, Transaction transaction) {
            if (!PropertyHelper.Exists(ReceiveMessage, "ReceiveMessage")) {
                Log.Error("{Type}: Initialization failed. ReceiveMessage property does not exist in MessageCase", GetType());
                return false;
            }

            if (!PropertyHelper.Exists(BlockAction, "BlockAction")) {
                Log.Error("{Type}: Initialization failed. BlockAction property does not exist in MessageCase", GetType());
                return false;
            }

            if (!ReceiveMessage.Initialize(domain, transaction, false)) {
                Log.Error("{Type}: Initialization failed. ReceiveMessage could not be initialized", GetType());
                return false;
            }

            if (!BlockAction.Initialize(transaction)) {
                Log.Error("{Type}: Initialization failed. BlockAction could not be initialized", GetType());
                return false;
            }

            return true;
        }

        public bool Validate(IDomain domain, string deviceId) {
            return ReceiveMessage.Validate(domain, deviceId);
        }

        public ReceiveMessage ReceiveMessage {
            get {
                return this.receiveMessageField;
            }
            set {
                this.receiveMessageField = value;
            }
        }

        public BlockAction BlockAction {
            get {
                return this.blockActionField;
            }
            set {
                this.blockActionField = value;
            }
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(MessageCase));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            StreamReader reader = null;
            MemoryStream stream = null;

            try {
                stream = new MemoryStream();

                Serializer.Serialize(stream, this);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
                if ((stream != null)) {
                    stream.Dispose();
                }
            }
        }

        public static bool Deserialize(
            string xml,
            out MessageCase obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public static bool Deserialize(
            string xml,
            out MessageCase obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static MessageCase Deserialize(string xml) {
            StringReader sr = null;
            try {
                sr = new StringReader(xml);
                var reader = XmlReader.Create(sr);
                return ((MessageCase)(Serializer.Deserialize(reader)));
            }
            finally {
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }

        public virtual bool SaveToFile(
            string fileName,
            out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            StreamWriter sw = null;
            try {
                string xml = Serialize();
                var fi = new FileInfo(fileName);
                sw = fi.CreateText();
                sw.WriteLine(xml);
                sw.Close();
            }
            finally {
                if ((sw != null)) {
                    sw.Dispose();
                }
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out MessageCase obj,
            out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        public static bool LoadFromFile(
            string fileName,
            out MessageCase obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static MessageCase LoadFromFile(string fileName) {
            FileStream file = null;
            StreamReader sr = null;



            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xml = sr.ReadToEnd();
                sr.Close();
                file.Close();

                return Deserialize(xml);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }
}
