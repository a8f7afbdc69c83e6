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
using Serilog.Core;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// Base class for all kind of actions. 
    /// For ex abstract action types, like set attribute - will have no implementation,
    /// and their implementation will be found in the action arguments.
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.vendor.example/connect-definitions")]
    [XmlRoot(Namespace = "http://www.vendor.example/connect-definitions", IsNullable = false)]
    public class Action
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static XmlSerializer serializer;

        private DataType dataTypeField;
        private List<Arg> argsField;
        private Hide hideField;
        private Hint hintField;
        private List<string> overridesField;
        private string idField;
        private string nameField;
        private bool isAbstractField;
        private bool isAbstractFieldSpecified;
        private bool isLongRunningField;
        private bool isLongRunningFieldSpecified;
        private bool isPingActionField;
        private bool isPingActionFieldSpecified;
        private string semanticTypeField;
        private ConnectionDependantExecution connectionDependantExecutionField;

        private readonly Dictionary<string, Arg> argsDictionary = new();

        [XmlIgnore]
        public IReadOnlyDictionary<string, Arg> ArgsMap => argsDictionary;

        [XmlIgnore]
        public string LongId { get; private set; }

        public ActionSemanticType ActionSemanticType { get; set; }

        public DataType DataType
        {
            get => dataTypeField;
            set => dataTypeField = value;
        }

        public ConnectionDependantExecution ConnectionDependantExecution
        {
            get => connectionDependantExecutionField;
            set => connectionDependantExecutionField = value;
        }

        [XmlArrayItem("Arg", IsNullable = false)]
        public List<Arg> Args
        {
            get => argsField;
            set => argsField = value;
        }

        public Hide Hide
        {
            get => hideField;
            set => hideField = value;
        }

        public Hint Hint
        {
            get => hintField;
            set => hintField = value;
        }

        [XmlElement("overrides")]
        public List<string> overrides
        {
            get => overridesField;
            set => overridesField = value;
        }

        [XmlAttribute(DataType = "Name")]
        public string id
        {
            get => idField;
            set => idField = value;
        }

        [XmlAttribute]
        public string name
        {
            get => nameField;
            set => nameField = value;
        }

        [XmlAttribute]
        public bool isAbstract
        {
            get => isAbstractField;
            set => isAbstractField = value;
        }

        [XmlIgnore]
        public bool isAbstractSpecified
        {
            get => isAbstractFieldSpecified;
            set => isAbstractFieldSpecified = value;
        }

        [XmlAttribute]
        public bool isLongRunning
        {
            get => isLongRunningField;
            set => isLongRunningField = value;
        }

        [XmlIgnore]
        public bool isLongRunningSpecified
        {
            get => isLongRunningFieldSpecified;
            set => isLongRunningFieldSpecified = value;
        }

        [XmlAttribute]
        public bool isPingAction
        {
            get => isPingActionField;
            set => isPingActionField = value;
        }

        [XmlIgnore]
        public bool isPingActionSpecified
        {
            get => isPingActionFieldSpecified;
            set => isPingActionFieldSpecified = value;
        }

        [XmlAttribute]
        public string semanticType
        {
            get => semanticTypeField;
            set => semanticTypeField = value;
        }

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(Action));
                }

                return serializer;
            }
        }

        public bool Initialize(string prefix)
        {
            if (!Args.All(x => x.Initialize()))
            {
                Log.Error("{Type} Initialization failed. Argument initialization failed", GetType());
                return false;
            }

            if (!argsDictionary.TryAddItems(Args, nameof(Arg.name)))
            {
                Log.Error("{Type} Initialization failed. Add items to argument dictionary failed", GetType());
                return false;
            }

            if (DataType != null
                && !DataType.Initialize(false))
            {
                Log.Error("{Type} Initialization failed. Data type initialization failed", GetType());
                return false;
            }

            if (Hide != null && !Hide.Initialize())
            {
                Log.Error("{Type} Initialization failed. Hide initialization failed", GetType());
                return false;
            }

            if (ConnectionDependantExecution != null && !ConnectionDependantExecution.Initialize())
            {
                Log.Error("{Type} Initialization failed. Action scheduler field initialization failed", GetType());
                return false;
            }

            if (Hint != null && !Hint.Initialize())
            {
                Log.Error("{Type} Initialization failed. Hint initialization failed", GetType());
                return false;
            }

            if (!id.Exists("id"))
            {
                Log.Error("{Type} Initialization failed. Id property does not exist in Action", GetType());
                return false;
            }

            if (!id.IsValidRestrictedId(false))
            {
                Log.Error("{Type} Initialization failed. Id validation failed", GetType());
                return false;
            }

            if (!name.Exists("name"))
            {
                Log.Error("{Type} Initialization failed. Name property does not exist in Action", GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error("{Type} Initialization failed. Name is null", GetType());
                return false;
            }

            if (overrides != null && overrides.Any() &&
                overrides.Any(string.IsNullOrWhiteSpace))
            {
                Log.Error("{Type} : Initialization failed. overrides values are null", GetType());
                return false;
            }

            if (!SetActionSemanticTypeFlags())
            {
                Log.Error("{Type} : Initialization failed. semantic type is not valid", GetType());
                return false;
            }

            if (!CheckIfLinksExist())
            {
                Log.Error("{Type} : Initialization failed. One of the links doesn't exist in {Name} action", GetType(),
                    name);
            }

            if (ActionSemanticType.HasFlag(ActionSemanticType.DeployCertificateDeviceAction)
                ^ Args?.Any(a => ArgSemanticTypeHelper.IsForCertificates(a.ArgSemanticType)) == true)
            {
                Log.Error("{Type} : Initialization failed. Action {Name} has mismatch between certificate arguments and action semantic type", GetType(),
                    name);
            }

            LongId = $"{prefix}#{id}";
            return true;
        }

        public bool TryTieActionInputToDataPoint(Dictionary<string, DataPoint> dataPointsMap)
        {
            return Args.Where(x => x.datapointReference != null)
                .Aggregate(true,
                    (current, arg) =>
                        current
                        && arg.TryTieActionInputToDataPoint(dataPointsMap));
        }

        public bool ValidateConditionalConstraints()
        {
            if (!Args.Where(arg => arg.ConditionalConstraint != null)
                .All(arg => arg.ValidateRangeEnumerationBounds()))
            {
                Log.Error("{Type} : {Id} failed constraint validation.", GetType(), LongId);
                return false;
            }

            return true;
        }

        public bool ShouldSerializeArgs()
        {
            return Args != null &&
                   Args.Count() > 0;
        }

        /// <summary>
        /// check that links are in action args
        /// </summary>
        private bool CheckIfLinksExist()
        {
            foreach (var link in Args.Where(x => x.Links != null && x.Links.Count > 0).SelectMany(x => x.Links).ToList())
            {
                if (!Args.Any(x => x.name == link))
                {
                    Log.Error("Link {Link} doesn't exist in the action", link);
                    return false;
                }
            }

            return true;
        }

        public void RemoveArg(Arg arg)
        {
            argsDictionary.Remove(arg.name);
            Args.Remove(arg);
        }

        private bool SetActionSemanticTypeFlags()
        {
            if (string.IsNullOrEmpty(semanticType))
            {
                ActionSemanticType = ActionSemanticType.Unknown;
                return true;
            }

            if (!Enum.TryParse(semanticType, out ActionSemanticType actionSemanticType))
            {
                Log.Error("Failed to parse enum value {SemanticType}", semanticType);
                return false;
            }

            ActionSemanticType = actionSemanticType;
            return true;
        }

        public virtual string Serialize()
        {
            using var memoryStream = new MemoryStream();
            Serializer.Serialize(memoryStream, this);
            memoryStream.Seek(0, SeekOrigin.Begin);
            using var streamReader = new StreamReader(memoryStream);
            return streamReader.ReadToEnd();
        }

        public static bool Deserialize(string xml, out Action obj, out Exception exception)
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

        public static bool Deserialize(string xml, out Action obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static Action Deserialize(string xml)
        {
            using var stringReader = new StringReader(xml);
            return (Action)Serializer.Deserialize(XmlReader.Create(stringReader));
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
            using var streamWriter = fileInfo.CreateText();
            streamWriter.WriteLine(xml);
        }

        public static bool LoadFromFile(string fileName, out Action obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out Action obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static Action LoadFromFile(string fileName)
        {
            using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            using var streamReader = new StreamReader(fileStream);
            var xml = streamReader.ReadToEnd();
            return Deserialize(xml);
        }
    }
}
