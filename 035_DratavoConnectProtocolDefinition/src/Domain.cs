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
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ProtocolDefinitions.Parser.Extensions;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
// ReSharper disable once CheckNamespace

namespace Dratavo.Connect.ProtocolDefinitions.Parser
{
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    [JsonObject(MemberSerialization.Fields)]
    public class Domain : IDomain
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static XmlSerializer serializer;

        private List<Domain> importsField;
        private List<MessageCollection> messagesField;
        private List<Transaction> transactionsField;
        private ProtocolDefinition protocolDefinitionField;

        private readonly Dictionary<string, MessageCollection> messages = new Dictionary<string, MessageCollection>();
        private readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
        
        [XmlIgnore]
        public List<MessageCollection> AllMessages => messages.Values.ToList();
        
        [JsonIgnore] 
        [XmlIgnore]
        private ISemanticEngine semanticEngine;

        [XmlArrayItem("Domain", IsNullable = false)]
        public List<Domain> Imports
        {
            get => importsField;
            set => importsField = value;
        }

        [XmlArrayItem("Message", IsNullable = false)]
        public List<MessageCollection> Messages
        {
            get => messagesField;
            set => messagesField = value;
        }

        [XmlArrayItem("Transaction", IsNullable = false)]
        public List<Transaction> Transactions
        {
            get => transactionsField;
            set => transactionsField = value;
        }

        public ProtocolDefinition ProtocolDefinition
        {
            get => protocolDefinitionField;
            set => protocolDefinitionField = value;
        }

        private static XmlSerializer Serializer => serializer ?? (serializer = new XmlSerializer(typeof(Domain)));

        /// <summary>
        /// Validations are run as part of this method.
        /// All linking of parent objects are done as part of this method.
        /// For any more complex sanity checks use a dedicated sanityCheck method once Initialize returns true.
        /// </summary>
        /// <param name="engine">The semantic engine that this model will be evaluated against.</param>
        /// <param name="builder">Builds the output message for debugging.</param>
        public bool Initialize(ISemanticEngine engine, StringBuilder builder)
        {
            semanticEngine = engine;

            if (!this.ProtocolDefinition.Exists("ProtocolDefinition"))
            {
                Log.Error("{Type} Initialization failed. ProtocolDefinition property does not exist in Domain", GetType());
                return false;
            }
            if (!IsImportInitialized(engine))
            {
                Log.Error("{Type} Initialization failed. Import could not be initialized", GetType());
                return false;
            }
            if (!IsMessageInitialized())
            {
                Log.Error("{Type} Initialization failed. Message could not be initialized", GetType());
                return false;
            }
            if (!IsTransactionInitialized())
            {
                Log.Error("{Type} Initialization failed. Transaction could not be initialized", GetType());
                return false;
            }
            if (!this.ProtocolDefinition.Initialize(this))
            {
                Log.Error("{Type} Initialization failed. Protocol Definition could not be initialized", GetType());
                return false;
            }
            
            return true;
        }

        private bool IsImportInitialized(ISemanticEngine engine)
        {
            if (Imports == null)
                return true;
            return Imports.All(d => d.InitializeImportedDomain(engine, messages, transactions));
        }

        private bool IsMessageInitialized()
        {
            if (Messages == null)
                return true;
            if (!messages.TryAddItems(this.Messages, "id"))
                return false;
            if (!this.Messages.All(d => d.Initialize(this)))
                return false;
            
            return true;
        }

        private bool IsTransactionInitialized()
        {
            if (Transactions == null)
                return true;
            if (!transactions.TryAddItems(this.Transactions, "id"))
                return false;
            if (!this.Transactions.All(d => d.Initialize(this)))
                return false;
            
            return true;
        }

        public bool TryGetMessage(string messageId, out MessageCollection message)
        {
            if (messages.TryGetValue(messageId, out message))
            {
                return true;
            }

            Log.Error("Failed to find message with id:{MessageId}", messageId);
            return false;
        }

        public bool TryGetTransaction(string transactionId, out Transaction transaction)
        {
            if (transactions.TryGetValue(transactionId, out transaction))
            {
                return true;
            }

            Log.Error("Failed to find transaction with trid:{TransactionId}", transactionId);
            return false;
        }

        public bool TryGetSemanticProperty(string propertyId, out ISemanticProperty property)
        {
            property = semanticEngine.GetProperty(propertyId);

            if (property != null)
                return true;
            
            Log.Error("Failed to find semantic property with id:{PropertyId}", propertyId);
            return false;
        }

        public bool TryGetSemanticEntity(string entityId, out ISemanticEntity entity)
        {
            entity = semanticEngine.GetSemanticEntity(entityId);

            if (entity != null)
                return true;
            
            Log.Error("Failed to find semantic entity with id:{EntityId}", entityId);
            return false;
        }

        public bool TryGetDevice(string deviceId, out Device device)
        {
            device = ProtocolDefinition.Devices.FirstOrDefault(x => x.id == deviceId);
            if (device != null)
            {
                return true;
            }
            
            Log.Error("Failed to find device with Id {DeviceId}", deviceId);
            return false;
        }

        public ISemanticOperation GetSemanticOperation(string operationId)
        {
            return semanticEngine.GetOperation(operationId);
        }

        /// <summary>
        /// Validates whether the given transaction semantic id is valid for the specified device.
        /// This method checks if the device has the operation defined in its schema,
        /// and verifies that the operation is not completely hidden from the UI.
        /// </summary>
        /// <param name="deviceId">The device identifier</param>
        /// <param name="transactionSemanticId">The transaction semantic id to check</param>
        /// <returns>True if the transaction is valid for the device, false otherwise</returns>
        public bool IsValidDeviceTransaction(string deviceId, string transactionSemanticId)
        {
            var semanticEntity = semanticEngine.GetSemanticEntity(deviceId);
            if (semanticEntity == null)
            {
                return false;
            }

            if (semanticEntity.IsActionHidden(transactionSemanticId))
            {
                Log.Information(
                    "Semantic representation for transaction: {TransactionSemanticId} for deviceId: {DeviceId} is hidden. Validating anyways.",
                    transactionSemanticId, deviceId);
                return true;
            }

            if (!semanticEntity.TryGetOperation(transactionSemanticId, out _))
            {
                return false;
            }

            // Check if inherited operation and not completely hidden with current protocol selected.
            ISemanticEntityOperation semanticEntityOperation = null;
            var isValidTransaction = !(semanticEntity.IsInheritedOperation(transactionSemanticId) &&
                                       semanticEntity.TryGetOperationConversion(transactionSemanticId,
                                           out semanticEntityOperation));

            if (!isValidTransaction &&
                semanticEntityOperation?.Operation.HideCondition != null &&
                semanticEntityOperation.Operation.HideCondition.HideProtocolConditions != null &&
                semanticEntityOperation.Operation.HideCondition.HideProtocolConditions.Any(x =>
                    x == this.ProtocolDefinition.id))
            {
                return true;
            }

            return isValidTransaction;
        }

        public bool IsValidSpecificDeviceProperty(string deviceId, string propertyId)
        {
            var semanticEntity = semanticEngine.GetSemanticEntity(deviceId);
            if (semanticEntity == null)
            {
                return false;
            }

            if (!semanticEntity.TryGetProperty(propertyId, out var entityProperty))
            {
                return false;
            }
            
            return !semanticEntity.IsInheritedProperty(propertyId) || !semanticEntity.InheritedPropertyHasConversion(propertyId);
        }

        internal bool InitializeImportedDomain(ISemanticEngine engine, Dictionary<string, MessageCollection> domainMessages, Dictionary<string, Transaction> domainTransactions)
        {
            semanticEngine = engine;
            if (Imports != null && !Imports.All(d => d.InitializeImportedDomain(engine, domainMessages, domainTransactions)))
            {
                Log.Error("Imported domain initialization failed.");
                return false;
            }
            if (!IsDomainMessageInitialized(domainMessages))
            {
                Log.Error("Imported domain initialization failed. Domain message could not be initialized");
                return false;
            }
            if (!IsDomainTransactionInitialized(domainTransactions))
            {
                Log.Error("Imported domain initialization failed. Domain transaction could not be initialized");
                return false;
            }

            return true;
        }

        private bool IsDomainMessageInitialized(Dictionary<string, MessageCollection> domainMessages)
        {
            if (Messages == null)
                return true;
            if (!messages.TryAddItems(this.Messages, "id"))
                return false;
            if (!domainMessages.TryAddItems(this.Messages, "id"))
                return false;
            if (!this.Messages.All(d => d.Initialize(this)))
                return false;
            
            return true;
        }

        private bool IsDomainTransactionInitialized(Dictionary<string, Transaction> domainTransactions)
        {
            if (Transactions == null)
                return true;
            if (!transactions.TryAddItems(this.Transactions, "id"))
                return false;
            if (!domainTransactions.TryAddItems(this.Transactions, "id"))
                return false;
            if (!this.Transactions.All(d => d.Initialize(this)))
                return false;
            
            return true;
        }

        public Domain Merge(IDomain domain)
        {
            var devicesMergeStatus = false;

            var logMessages = new StringBuilder();
            logMessages.Append("Merging Domains:\n");
            
            devicesMergeStatus = MergeDevices(domain, logMessages);
            var transactionsMergeStatus = MergeTransactions(domain, logMessages);
            var messageMergeResult = MergeMessages(domain, logMessages);

            logMessages.Append($"Finished Merging Protocol {domain.ProtocolDefinition.name}\n");
            Log.Debug("{Message}", logMessages.ToString());

            if (!transactionsMergeStatus || !devicesMergeStatus)
            {
                return null;
            }

            return messageMergeResult;
        }

        private Domain MergeMessages(IDomain domain, StringBuilder logMessages)
        {
            var thisDomain = this;
            var thatDomain = domain as Domain;
            if (domain == null || this == null)
            {
                logMessages.Append($"Failed to merge messages in {domain.ProtocolDefinition.name}");
            }
            var newMessages = thatDomain.Messages.ToList();
            var existingMessages = thisDomain.Messages ?? (thisDomain.Messages = new List<MessageCollection>());
            foreach (MessageCollection newMessage in newMessages)
            {
                var messageExists = false;
                foreach (MessageCollection existingMessage in existingMessages.ToList())
                {
                    if (newMessage.id == existingMessage.id)
                    {
                        messageExists = true;
                    }
                }

                if (!messageExists)
                {
                    try
                    {
                        existingMessages.Add(newMessage);
                    }
                    catch
                    {
                        logMessages.Append($"Failed to merge Message {newMessage.id} in {this.ProtocolDefinition.name}");
                    }
                }
            }
            return thisDomain;
        }

        private bool MergeTransactions(IDomain domain, StringBuilder logMessages)
        {
            var trailingTransactions = new List<Transaction>();
            foreach (Transaction otherTransaction in domain.Transactions ?? new List<Transaction>())
            {
                var transactionExists = false;
                foreach (Transaction thisTransaction in this.Transactions ?? new List<Transaction>())
                {
                    if (otherTransaction.id == thisTransaction.id)
                    {
                        transactionExists = true;
                    }
                }

                if (!transactionExists)
                {
                    try
                    {
                        trailingTransactions.Add(otherTransaction);
                    }
                    catch(Exception e)
                    {
                        logMessages.Append($"Failed to merge Transaction {otherTransaction.id} in {this.ProtocolDefinition.name}");
                        return false;
                    }
                }
            }
            if (trailingTransactions.Count > 0)
            {
                (this.Transactions ?? (this.Transactions = new List<Transaction>())).AddRange(trailingTransactions);
            }
            return true;
        }

        private bool MergeDevices(IDomain domain, StringBuilder logMessages)
        {
            var trailingDevices = new List<Device>();
            foreach (Device newDevice in domain.ProtocolDefinition.Devices)
            {
                var deviceExists = false;
                foreach (Device oldDevice in this.ProtocolDefinition.Devices)
                {
                    if (newDevice.id == oldDevice.id)
                    {
                        deviceExists = true;
                    }
                }

                if (!deviceExists)
                {
                    try
                    {
                        trailingDevices.Add(newDevice);
                    }
                    catch(Exception e)
                    {
                        logMessages.Append($"Failed to merge Device {newDevice.id} in {this.ProtocolDefinition.name}");
                        return false;
                    }
                }
            }

            this.ProtocolDefinition.Devices.AddRange(trailingDevices);
            return true;
        }

        public virtual string Serialize()
        {
            using (var memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(memoryStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string xml, out Domain obj, out Exception exception)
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

        public static bool Deserialize(string xml, out Domain obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static Domain Deserialize(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                return (Domain)Serializer.Deserialize(XmlReader.Create(stringReader));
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
            var xml = Serialize();
            var fileInfo = new FileInfo(fileName);
            using (var writer = fileInfo.CreateText())
            {
                writer.WriteLine(xml);
            }
        }

        public static bool LoadFromFile(string fileName, out Domain obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out Domain obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static Domain LoadFromFile(string fileName)
        {
            string xml;
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream))
            {
                xml = reader.ReadToEnd();
            }
            return Deserialize(xml);
        }
    }
}
