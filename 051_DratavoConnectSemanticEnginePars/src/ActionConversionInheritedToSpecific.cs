using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using System.Linq;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.vendor.example/connect-definitions")]
    [XmlRoot(Namespace = "http://www.vendor.example/connect-definitions", IsNullable = false)]
    public class ActionConversionInheritedToSpecific
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static XmlSerializer serializer;

        private List<ArgConversion> argConversionField;
        private string fromDeviceDomainIdField;
        private string fromDeviceIdField;
        private string fromActionIdField;
        private string toActionIdField;

        [XmlIgnore]
        public Action FromAction { get; private set; }

        [XmlIgnore]
        public Action ToAction { get; private set; }

        [XmlElement("ArgConversion")]
        public List<ArgConversion> ArgConversion
        {
            get => argConversionField;
            set => argConversionField = value;
        }

        [XmlAttribute(DataType = "IDREF")]
        public string fromDeviceDomainId
        {
            get => fromDeviceDomainIdField;
            set => fromDeviceDomainIdField = value;
        }

        [XmlAttribute(DataType = "IDREF")]
        public string fromDeviceId
        {
            get => fromDeviceIdField;
            set => fromDeviceIdField = value;
        }

        [XmlAttribute(DataType = "IDREF")]
        public string fromActionId
        {
            get => fromActionIdField;
            set => fromActionIdField = value;
        }

        [XmlAttribute(DataType = "IDREF")]
        public string toActionId
        {
            get => toActionIdField;
            set => toActionIdField = value;
        }

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(ActionConversionInheritedToSpecific));
                }

                return serializer;
            }
        }

        public bool Initialize(
            Device device,
            Domain rootDomain)
        {
            if (!fromDeviceDomainId.Exists("fromDeviceDomainId"))
            {
                Log.Error(
                    "{Type} : Initialization failed. FromDeviceDomainId does not exist in ActionConversionInheritedToSpecific",
                    GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(fromDeviceDomainId))
            {
                Log.Error("{Type} : Initialization failed. FromDeviceDomainId is null", GetType());
                return false;
            }

            if (!fromDeviceId.Exists("fromDeviceId"))
            {
                Log.Error("{Type} : Initialization failed. FromDeviceId does not exist in ActionConversionInheritedToSpecific",
                    GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(fromDeviceId))
            {
                Log.Error("{Type} : Initialization failed. FromDeviceId is null", GetType());
                return false;
            }

            if (!fromActionId.Exists("fromActionId"))
            {
                Log.Error("{Type} : Initialization failed. FromActionId does not exist in ActionConversionInheritedToSpecific",
                    GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(fromActionId))
            {
                Log.Error("{Type} : Initialization failed. FromActionId is null", GetType());
                return false;
            }

            if (!toActionId.Exists("toActionId"))
            {
                Log.Error("{Type} : Initialization failed. ToActionId does not exist in ActionConversionInheritedToSpecific",
                    GetType());
                return false;
            }

            if (string.IsNullOrWhiteSpace(toActionId))
            {
                Log.Error("{Type} : Initialization failed. ToActionId is null", GetType());
                return false;
            }

            if (!InitActions(device, rootDomain))
            {
                Log.Error("{Type} : Initialization failed. Init actions failed for device and root domain", GetType());
                return false;
            }

            if (!ArgConversion.Exists("ArgConversion"))
            {
                Log.Error("{Type} : Initialization failed. ArgConversion does not exist in ActionConversionInheritedToSpecific",
                    GetType());
                return false;
            }

            if (!ArgConversion.All(item => item.Initialize(this)))
            {
                Log.Error("{Type} : Initialization failed. Arg Conversion could not be initialized", GetType());
                return false;
            }
            
            return true;
        }

        private bool InitActions(Device device, Domain rootDomain)
        {
            if (!device.GetAction(toActionId, out var toAction))
            {
                return false;
            }

            if (!rootDomain.GetDevice(fromDeviceDomainId, fromDeviceId, out var referredFromDevice))
            {
                return false;
            }

            if (!referredFromDevice.GetAction(fromActionId, out var fromAction))
            {
                return false;
            }

            ToAction = toAction;
            FromAction = fromAction;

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

        public static bool Deserialize(string xml, out ActionConversionInheritedToSpecific obj, out Exception exception)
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

        public static bool Deserialize(string xml, out ActionConversionInheritedToSpecific obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static ActionConversionInheritedToSpecific Deserialize(string xml)
        {
            using var stringReader = new StringReader(xml);
            return (ActionConversionInheritedToSpecific)Serializer.Deserialize(XmlReader.Create(stringReader));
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

        public static bool LoadFromFile(string fileName, out ActionConversionInheritedToSpecific obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out ActionConversionInheritedToSpecific obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static ActionConversionInheritedToSpecific LoadFromFile(string fileName)
        {
            using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            using var streamReader = new StreamReader(fileStream);
            var xml = streamReader.ReadToEnd();
            return Deserialize(xml);
        }
    }
}
