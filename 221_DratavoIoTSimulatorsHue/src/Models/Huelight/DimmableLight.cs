/*
 * Data models for simulated dimmable and extended colour lights and their states, serialized with
 * Newtonsoft.Json. Each type has a constructor taking an index and a Random, which builds a fresh
 * light with fixed model data and randomized levels, and a [JsonConstructor] one that rebuilds it
 * from JSON. ExtendedColorLight keeps its ExtendedColorLightState in the inherited State property,
 * whose declared type is DimmableLightState, so code that needs hue, saturation or colour
 * temperature must cast State. Properties marked [JsonIgnore], the increment steps and
 * Transitiontime, hold simulator-side values that never appear in serialized output.
 */
using Newtonsoft.Json;
using System;

namespace Dratavo.IoT.Simulators.Hue.Models.Huelight
{
    public class DimmableLight
    {
        /// <summary>
        /// Leaves every property unset, including State and Pointsymbol.
        /// </summary>
        public DimmableLight() { }

        public DimmableLight(int lightIndex, string typeName, Random rnd)
        {
            State = new DimmableLightState(rnd);
            Type = typeName;
            // With lightIndex 3 this gives the name "Hue Lamp 3" and, below, the unique id
            // "dimmableLight3".
            Name = "Hue Lamp " + lightIndex.ToString();
            Modelid = "LWB006";
            Swversion = "66009461";
            Pointsymbol = new LightPointSymbol();
            Uniqueid = string.Format("dimmableLight{0}", lightIndex);
        }

        [JsonConstructor]
        public DimmableLight(DimmableLightState state, string type, string name, string modelid, string swersion, string uniqueid, LightPointSymbol pointSymbol)
        {
            State = state;
            Type = type;
            Name = name;
            Modelid = modelid;
            Swversion = swersion;
            Uniqueid = uniqueid;
            Pointsymbol = pointSymbol;
        }

        public DimmableLightState State { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Modelid { get; set; }
        public string Swversion { get; set; }
        public LightPointSymbol Pointsymbol { get; set; }
        public string Uniqueid { get; set; }
    }

    public class DimmableLightState
    {
        public DimmableLightState() { }

        public DimmableLightState(Random rnd)
        {
            On = false;
            // Random.Next excludes its upper bound, so the starting brightness is 1 to 254, the
            // same range the brightness update accepts.
            Bri = rnd.Next(1, 255);
            Alert = "none";
            Reachable = true;
            BriInc = 1;
        }

        [JsonConstructor]
        public DimmableLightState(bool on, int bri, string alert, bool reachable)
        {
            On = on;
            Bri = bri;
            Alert = alert;
            Reachable = reachable;
        }

        public bool On { get; set; }
        public int Bri { get; set; }
        public string Alert { get; set; }
        public bool Reachable { get; set; }

        /// <summary>
        /// Last brightness step applied; it is ignored in both directions, so a state rebuilt from
        /// JSON starts with 0 here.
        /// </summary>
        [JsonIgnore]
        public int BriInc { get; set; }
    }
    public class ExtendedColorLight : DimmableLight
    {
        /// <summary>
        /// Leaves State null, as the base parameterless constructor does.
        /// </summary>
        public ExtendedColorLight() { }

        [JsonConstructor]
        public ExtendedColorLight(ExtendedColorLightState state, string type, string name, string modelid, string swversion, string uniqueid, LightPointSymbol pointSymbol)
        {
            State = state;
            Type = type;
            Name = name;
            Modelid = modelid;
            Swversion = swversion;
            Uniqueid = uniqueid;
            Pointsymbol = pointSymbol;
        }

        public ExtendedColorLight(int lightIndex, string typeName, Random rnd)
        {
            State = new ExtendedColorLightState(rnd);
            Type = typeName;
            Name = "Hue Lamp " + lightIndex.ToString();
            Modelid = "LCT002";
            Swversion = "66009461";
            Pointsymbol = new LightPointSymbol();
            Uniqueid = string.Format("extendedColorLight{0}", lightIndex);
        }
    }
    /// <summary>
    /// Json.NET builds instances through the [JsonConstructor] constructor below, matching its
    /// parameters to JSON properties by name.
    /// </summary>
    public class ExtendedColorLightState : DimmableLightState
    {
        [JsonConstructor]
        public ExtendedColorLightState(bool on, int bri, int hue, int sat, int ct, string alert, string effect, string colorMode, bool reachable)
        {
            On = on;
            Bri = bri;
            Hue = hue;
            Sat = sat;
            Ct = ct;
            Alert = alert;
            Effect = effect;
            Colormode = colorMode;
            Reachable = reachable;
        }
        public ExtendedColorLightState(Random rnd)
        {
            On = false;
            // Upper bounds are exclusive, so brightness starts at 1 to 254, hue at 0 to 65535,
            // saturation at 0 to 254 and colour temperature at 153 to 500.
            Bri = rnd.Next(1, 255);
            Hue = rnd.Next(0, 65536);
            Sat = rnd.Next(0, 255);
            Ct = rnd.Next(153, 501);
            Alert = "none";
            Effect = "none";
            Colormode = "xy";
            Reachable = true;
            Transitiontime = 1000;
            BriInc = 1;
            SatInc = 1;
            HueInc = 1;
            CtInc = 1;

        }
        public int Hue { get; set; }
        public int Sat { get; set; }
        public int Ct { get; set; }
        public string Effect { get; set; }
        public string Colormode { get; set; }

        /// <summary>
        /// Kept out of JSON; HueLightService stores request transition times here and hands the
        /// state to the colour loop manager.
        /// </summary>
        [JsonIgnore]
        public int Transitiontime { get; set; }

        [JsonIgnore]
        public int SatInc { get; set; }

        [JsonIgnore]
        public int HueInc { get; set; }

        [JsonIgnore]
        public int CtInc { get; set; }
    }
}
