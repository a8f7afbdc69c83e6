using System.Xml.Serialization;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    /// <summary>
    /// Only the id attribute is read. Any other attributes on Property or Exclude elements are
    /// ignored.
    /// </summary>
    public class ViewProperty
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets a string that represents this object.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            return $"ViewProperty {Id}";
        }
    }
}
