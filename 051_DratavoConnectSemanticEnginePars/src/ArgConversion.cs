using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Log = Serilog.Log;

#pragma warning disable 1591

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRootAttribute(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public class ArgConversion
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);

        private List<string> inputArgNameField;
        private string outArgNameField;
        private string scriptField;
        private string functionField;
        private static XmlSerializer serializer;

        /// <summary>
        /// The input arg map (each input arg can be datapoint or action arg).
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Arg> InputArgsMap { get; private set; }

        /// <summary>
        /// The output arg, always action arg.
        /// </summary>
        [XmlIgnore]
        public Arg OutputArg { get; private set; }

        public bool Initialize(ActionConversionInheritedToSpecific actionConversion)
        {
            InputArgsMap = new Dictionary<string, Arg>();

            if (!PropertyHelper.Exists(inputArgName, nameof(ArgConversion.inputArgName)))
            {
                Log.Error("{Type} : Initialization failed. InputArgName property does not exist in ArgConversion", GetType());
                return false;
            }
            if (!inputArgName.All(x => !string.IsNullOrWhiteSpace(x)))
            {
                Log.Error("{Type} : Initialization failed. InputArgName values are null", GetType());
                return false;
            }
            if (!PropertyHelper.Exists(outArgName, nameof(ArgConversion.outArgName)))
            {
                Log.Error("{Type} : Initialization failed. OutArgName property does not exist in ArgConversion", GetType());
                return false;
            }
            if (string.IsNullOrWhiteSpace(outArgName))
            {
                Log.Error("{Type} : Initialization failed. OutArgName is null", GetType());
                return false;
            }
            if (!PropertyHelper.Exists(function, nameof(ArgConversion.function)))
            {
                Log.Error("{Type} : Initialization failed. function property does not exist in ArgConversion", GetType());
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
            if (!InitInputArgsMap(inputArgName, actionConversion.FromAction))
            {
                Log.Error("{Type} : Initialization failed.", GetType());
                return false;
            }
            if (!InitOutputArg(outArgName, actionConversion.ToAction))
            {
                Log.Error("{Type} : Initialization failed.", GetType());
                return false;
            }
            if (!ArgOptionalConsistencyCheck())
            {
                Log.Error("{Type} : Initialization failed.", GetType());
                return false;
            }

            return true;
        }

        private bool InitInputArgsMap(List<string> inputArgName, Action fromAction)
        {
            var initInputArgsMapIsSuccessful = true;
            if (inputArgName.Count == 0)
                return initInputArgsMapIsSuccessful;

            var inputArgs = new List<Arg>();
            var actionArg = new Arg();
            // First arg may be a reference to an action argument
            if (fromAction.ArgsMap.TryGetValue(inputArgName.FirstOrDefault(), out actionArg))
            {
                if (CheckFileStoreTypeNotExistInArg(actionArg))
                    inputArgs.Add(actionArg);
                else
                {
                    Log.Error("From action with id {FromActionId} contains Arg {First} with FileStore type.", fromAction.id, inputArgName.First());
                    initInputArgsMapIsSuccessful = false;
                }
            }
            else
            {
                Log.Error("From action with id {FromActionId} does not contain Arg with name {First}. ", fromAction.id, inputArgName.First());
                initInputArgsMapIsSuccessful = false;
            }
            initInputArgsMapIsSuccessful &= InputArgsMap.TryAddItems(inputArgs, nameof(Arg.name));
            inputArgs.Clear();

            // The rest can only be datapoint references
            foreach (var name in inputArgName.Skip(1))
            {
                inputArgs.Add(new Arg { datapointReference = name });
            }
            initInputArgsMapIsSuccessful &= InputArgsMap.TryAddItems(inputArgs, nameof(Arg.datapointReference));

            return initInputArgsMapIsSuccessful;
        }

        private bool InitOutputArg(string outArgName, Action toAction)
        {
            if (toAction.ArgsMap.TryGetValue(outArgName, out var outputArg))
            {
                if (CheckFileStoreTypeNotExistInArg(outputArg))
                {
                    OutputArg = outputArg;
                    return true;
                }

                Log.Error("From action with id {ToActionId} contains Arg {OutArgName} with FileStore type.", toAction.id, outArgName);
            }
            else
            {
                Log.Error("To action with id {ToActionId} does not contain Arg with name {OutArgName}. ", toAction.id, outArgName);
            }

            return false;
        }

        private bool ArgOptionalConsistencyCheck()
        {
            // if output is optional, then it's fine whatever input is.
            if (OutputArg.optional)
                return true;

            // if output is not optional, then if it contains optional input, then it's false.
            var optionalInputArgCount = InputArgsMap.Count(c => c.Value.optional);
            if (optionalInputArgCount > 0)
            {
                Log.Error("Output arg {OutputArgName} is not optional, the input args contain optional ones. Invalid input args: {Join}",
                    OutputArg.name,
                    string.Join(", ", InputArgsMap.Keys.ToList()));
                return false;
            }

            return true;
        }

        private bool CheckFileStoreTypeNotExistInArg(Arg arg)
        {
            return (arg.DataType.SimpleType.type != Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.filestore);
        }

        [XmlElementAttribute("inputArgName")]
        public List<string> inputArgName
        {
            get { return inputArgNameField; }
            set { inputArgNameField = value; }
        }

        [XmlAttributeAttribute()]
        public string outArgName
        {
            get { return outArgNameField; }
            set { outArgNameField = value; }
        }

        [XmlAttributeAttribute()]
        public string script
        {
            get { return scriptField; }
            set { scriptField = value; }
        }

        [XmlAttributeAttribute(DataType = "Name")]
        public string function
        {
            get { return functionField; }
            set { functionField = value; }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(ArgConversion));
                }
                return serializer;
            }
        }

        public virtual string Serialize()
        {
            using (var memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (var streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string xml, out ArgConversion obj, out Exception exception)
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

        public static bool Deserialize(string xml, out ArgConversion obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static ArgConversion Deserialize(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                return (ArgConversion)Serializer.Deserialize(XmlReader.Create(stringReader));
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
            using (var streamWriter = fileInfo.CreateText())
            {
                streamWriter.WriteLine(xml);
            }
        }

        public static bool LoadFromFile(string fileName, out ArgConversion obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out ArgConversion obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static ArgConversion LoadFromFile(string fileName)
        {
            string xml;
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var streamReader = new StreamReader(fileStream))
            {
                xml = streamReader.ReadToEnd();
            }
            return Deserialize(xml);
        }
    }
}
