/*
 * XML model of one property reference, identified only by its id attribute, used by cards and
 * exclusions.
 */
using System.Xml.Serialization;


namespace Dratavo.Connect.SemanticEngine.DeviceViews.Models
{
    public class ViewProperty
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public override string ToString()
        {
            return "ViewProperty " + Id;
        }
    }
}
