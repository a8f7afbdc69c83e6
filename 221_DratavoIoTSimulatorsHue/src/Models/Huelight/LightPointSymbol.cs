/*
 * Holds eight point-symbol values in a dictionary keyed by the strings "1" to "8"; the
 * parameterless constructor, which Json.NET uses, sets each one to "none", while the
 * eight-argument one fills them in argument order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Hue.Models.Huelight
{
    public class LightPointSymbol
    {
        [JsonConstructor]
        public LightPointSymbol()
        {
            PointSymbol = new Dictionary<string, string>();
            // Keys are the decimal strings of 1 through 8, since i stops before 9.
            for (int i = 1; i < 9; i++)
            {
                PointSymbol.Add(i.ToString(), "none");
            }
        }

        public LightPointSymbol(string one, string two, string three, string four, string five, string six, string seven, string eight)
        {
            PointSymbol = new Dictionary<string, string>();
            PointSymbol.Add("1", one);
            PointSymbol.Add("2", two);
            PointSymbol.Add("3", three);
            PointSymbol.Add("4", four);
            PointSymbol.Add("5", five);
            PointSymbol.Add("6", six);
            PointSymbol.Add("7", seven);
            PointSymbol.Add("8", eight);
        }

        public Dictionary<string, string> PointSymbol { get; set; }
    }
}
