/*
 * Parses an HTML colour and returns its HSV saturation, which is one minus the ratio of the
 * smallest to the largest channel, scaled to 0–254 and returned as an unrounded double string.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter that converts from RGB to Phllips Saturation which uses a scale from 0 to 254.
    /// </summary>
    internal class RGBtoPhillipsHueSaturation : Converter
    {
        public RGBtoPhillipsHueSaturation(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            Color col = ColorTranslator.FromHtml(args[0]);
            int maxRGB = Math.Max(col.R, Math.Max(col.G, col.B));
            // Black has a largest channel of zero, so its saturation is set to 0 instead of
            // dividing by zero.
            double saturation = maxRGB == 0 ? 0 : (1.0d - 1.0d * Math.Min(col.R, Math.Min(col.G, col.B)) / maxRGB);

            // For example, "#FF0000" gives "254", and any grey gives "0".
            return ((saturation) * 254.0d).ToString(CultureInfo.InvariantCulture);
        }
    }
}
