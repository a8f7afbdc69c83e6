/*
 * Root of the XML view model: a DeviceView element with DevicePanel and ConditionalsExclusions
 * children, which Serialize turns back into XML text.
 */
using System.IO;
using System.Xml.Serialization;


namespace Dratavo.Connect.SemanticEngine.DeviceViews.Models
{
    [XmlRoot("DeviceView", Namespace = "", IsNullable = false)]
    public class DeviceView
    {
        [XmlElement("DevicePanel")]
        public DevicePanel DevicePanel { get; set; }

        [XmlElement("ConditionalsExclusions")]
        public ConditionalsExclusions ConditionalsExclusions { get; set; }

        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceView));
            StreamReader reader = null;
            MemoryStream ms = null;
            string returnvalue;

            try
            {
                ms = new MemoryStream();
                serializer.Serialize(ms, this);
                // The serializer leaves the position at the end of the written data, so without
                // rewinding, ReadToEnd would return an empty string.
                ms.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(ms);
                returnvalue = reader.ReadToEnd();
            }
            finally
            {
                // Disposing the reader also closes the memory stream, and the second Dispose call
                // on it does nothing.
                reader?.Dispose();
                ms?.Dispose();
            }

            return returnvalue;
        }
    }
}
