namespace Dratavo.Connect.ProtocolDefinitions.Parser
{
    using Newtonsoft.Json;
    using Serilog;
    using Dratavo.Connect.Common.Definitions.ParsingUtilities;
    using Dratavo.Connect.SemanticEngine;
    using Dratavo.Connect.SemanticEngine.Models.Operations;
    using Dratavo.Connect.SemanticEngine.Parser;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    [JsonObject(MemberSerialization.Fields)]
    public class Transaction {
        
        private System.Collections.Generic.List<Block> blocksField;
        
        private System.Collections.Generic.List<AlertBlock> alertBlocksField;
        
        private string idField;
        
        private string semanticidField;
        
        private string hintField;
        
        private bool isMetaTransactionField;
        
        private bool isMetaTransactionFieldSpecified;

        private readonly Dictionary<string, Block> tblocks = new();

        private readonly Dictionary<string, VariableDefinition> variables = new();

        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        [XmlArrayItem("Block", IsNullable=false)]
        public System.Collections.Generic.List<Block> Blocks {
            get {
                return this.blocksField;
            }
            set {
                this.blocksField = value;
            }
        }

        [XmlArrayItem("AlertBlock", IsNullable=false)]
        public System.Collections.Generic.List<AlertBlock> AlertBlocks {
            get {
                return this.alertBlocksField;
            }
            set {
                this.alertBlocksField = value;
            }
        }
        
        [XmlAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [XmlAttribute(DataType="IDREF")]
        public string semanticid {
            get {
                return this.semanticidField;
            }
            set {
                this.semanticidField = value;
            }
        }
        
        [XmlAttribute()]
        public string hint {
            get {
                return this.hintField;
            }
            set {
                this.hintField = value;
            }
        }
        
        [XmlAttribute()]
        public bool isMetaTransaction {
            get {
                return this.isMetaTransactionField;
            }
            set {
                this.isMetaTransactionField = value;
            }
        }
        
        [XmlIgnore]
        public bool isMetaTransactionSpecified {
            get {
                return this.isMetaTransactionFieldSpecified;
            }
            set {
                this.isMetaTransactionFieldSpecified = value;
            }
        }
        
        [XmlIgnore]
        [JsonIgnore]
        public ISemanticOperation Operation { get; private set; }

        [XmlIgnore]
        public IReadOnlyDictionary<string, VariableDefinition> Variables => variables;
        [XmlIgnore]
        public IReadOnlyDictionary<string, Block> TBlocks => tblocks;
        [XmlIgnore]
        public Block EntryBlock { get; private set; }
        [XmlIgnore]
        public string Name { get; private set; }
        [XmlIgnore]
        public string ActionId { get; private set; }
        [XmlIgnore]
        public string InitiatingMsgId { get; private set; }
        [XmlIgnore]
        public bool IsReceiveInitiated { get; private set; }

        private static System.Xml.Serialization.XmlSerializer serializer;
        
        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(Transaction));
                }
                return serializer;
            }
        }
        
        public virtual string Serialize() {
            System.IO.StreamReader xmlReader = null;
            System.IO.MemoryStream buffer = null;
            try {
                buffer = new System.IO.MemoryStream();
                Serializer.Serialize(buffer, this);
                buffer.Seek(0, System.IO.SeekOrigin.Begin);
                xmlReader = new System.IO.StreamReader(buffer);
                return xmlReader.ReadToEnd();
            }
            finally {
                if ((xmlReader != null)) {
                    xmlReader.Dispose();
                }
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
        }
        
        public static bool Deserialize(string xml, out Transaction obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out Transaction obj) {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }
        
        public static Transaction Deserialize(string xml) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(xml);
                return ((Transaction)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }
        
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }
        
        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    streamWriter.Dispose();
                }
            }
        }
        
        public static bool LoadFromFile(string fileName, out Transaction obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out Transaction obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }
        
        public static Transaction LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader streamReader = null;
            try {
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                streamReader = new System.IO.StreamReader(file);
                string xmlString = streamReader.ReadToEnd();
                streamReader.Close();
                file.Close();
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((streamReader != null)) {
                    streamReader.Dispose();
                }
            }
        }

        public bool Initialize(IDomain domain)
        {
            EntryBlock = Blocks == null || Blocks.Count == 0 ? null : Blocks[0];
            if (!PropertyHelper.Exists(id, nameof(id)))
            {
                Log.Error("{Type}:{Id} Initialization failed. Id property does not exist in Transaction", GetType(), id);
                return false;
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                Log.Error("{Type}:{Id} Initialization failed. Id is null", GetType(), id);
                return false;
            }

            if (!PropertyHelper.Exists(Blocks, nameof(Blocks)))
            {
                Log.Error("{Type}:{Id} Initialization failed. Blocks property does not exist in Transaction", GetType(), id);
                return false;
            }

            if (semanticid is not null && !InitOperation(domain))
            {
                Log.Error("{Type}:{Id} Initialization failed. Semantic Id could not be initialized", GetType(), id);
                return false;
            }

            if (Blocks.Count <= 0)
            {
                Log.Error("{Type}:{Id} Initialization failed. Count of blocks is 0", GetType(), id);
                return false;
            }

            if (!tblocks.TryAddItems(Blocks, nameof(Block.id))) 
            {
                Log.Error("{Type}:{Id} Initialization failed. Could not add items to block", GetType(), id);
                return false;
            }

            if (!Blocks.All(b => b.Initialize(domain, this, b == EntryBlock)))
            {
                Log.Error("{Type}:{Id} Initialization failed. Blocks could not be initialized", GetType(), id);
                return false;
            }

            if (isMetaTransaction)
            {
                if (AlertBlocks == null || AlertBlocks.Count == 0)
                {
                    Log.Error("{Type}:{Id} Initialization failed. No Alert Block(s) provided for meta transaction", GetType(), id);
                    return false;
                }

                if (!AlertBlocks.All(b => b.Initialize(domain, this)))
                {
                    Log.Error("{Type}:{Id} Initialization failed. Alert Block(s) could not be initialized", GetType(), id);
                    return false;
                }

                //Check if the OperationIdSource is a valid OperationIdEnum
                if (AlertBlocks.Any(b => !Enum.IsDefined(typeof(OperationIdEnum), b.operationIdSource)))
                {
                    Log.Error("{Type}:{Id} Initialization failed. OperationIdSource is not a valid OperationIdEnum", GetType(), id);
                    return false;
                }

                // Check if all alert blocks have the same operation ID flag value
                if (AlertBlocks.Any(b => b.operationIdSource != AlertBlocks.First().operationIdSource))
                {
                    Log.Error("{Type}:{Id} Initialization failed. All alert blocks must have the same operation ID flag value", GetType(), id);
                    return false;
                }

            }
            else if (AlertBlocks != null && AlertBlocks.Count != 0)
            {
                Log.Error("{Type}:{Id} Initialization failed. Alert Block(s) Provided for non meta transaction", GetType(), id);
                return false;
            }

            if (!SetupReceiveInitiation())
            {
                Log.Error("{Type}:{Id} Initialization failed. Receive initiation could not be setup", GetType(), id);
                return false;
            }

            return true;
        }

        public bool AddVariableDefinition(VariableDefinition variable)
            => variables.TryAddItem(variable, nameof(VariableDefinition.id));

        public bool Validate(IDomain domain, string deviceId)
        {
            if (deviceId is not null && (!domain.IsValidDeviceTransaction(deviceId, semanticid) || Operation is null || Operation.IsEvent != IsReceiveInitiated))
            {
                Log.Error("Invalid transaction:{Id} for device:{DeviceId}", id, deviceId);
                return false;
            }

            return Blocks.All(b => b.Validate(domain, deviceId));
        }

        private bool InitOperation(IDomain domain)
        {
            Operation = domain.GetSemanticOperation(semanticid);

            if (Operation is null)
                return false;

            Name = Operation.Name;
            IsReceiveInitiated = Operation.IsEvent;

            return true;
        }

        private bool SetupReceiveInitiation()
        {
            var isReceiveInitiated = EntryBlock.IsReceivedInitiated(out var msgId);
            if (Operation is not null)
            {
                if (IsReceiveInitiated != isReceiveInitiated)
                {
                    Log.Error("{Type}:{Id} entry block starting message does not match operation type", GetType(), id);
                    return false;
                }
            }
            else
                IsReceiveInitiated = isReceiveInitiated;

            if (IsReceiveInitiated)
                InitiatingMsgId = msgId;

            return true;
        }

        
        
        
        /// <summary>
        /// Add user assignment required for the send message Action from the Actions.xml, User Assignments.
        /// This will be based on the data points of the send message.
        /// </summary>
        public void AddUserAssignments(Dictionary<string, List<DataPoint>> sentMessageDict, IList<string> singleValuePayloadMessageNames = null)
        {
            int blockCount = Blocks.Count;  
            for (var i = 0; i < blockCount; i++)
            {
                SendMessage sendMessage = Blocks[i].GetSendMessage();
                if (sendMessage is not null)
                {
                    if (!sentMessageDict.ContainsKey(sendMessage.id))
                    {
                        Log.Debug("Message '{SentMessageId}' does not have a matching list of data points", sendMessage.id);
                        var singleValuePayloadInd = singleValuePayloadMessageNames != null ? singleValuePayloadMessageNames.IndexOf(sendMessage.id) : -1;
                        if (singleValuePayloadInd != -1)
                        {
                            Log.Debug("Message '{SentMessageId}' has a single-value payload", sendMessage.id);
                            ((SendMessage)Blocks[i].Items[0]).UserAssignment.Add(new UserAssignment() { actionArgName = $"arg{singleValuePayloadInd}", path = "Resource" });
                        }
                    }
                    else
                    {
                        foreach (var dataPoint in sentMessageDict[sendMessage.id])
                        {
                            ((SendMessage)Blocks[i].Items[0]).UserAssignment.Add(new UserAssignment() { actionArgName = dataPoint.name, path = "Resource/" + dataPoint.id.Replace('-', '/') });
                        }
                    }
                }
                
            }
        }
    }
}
