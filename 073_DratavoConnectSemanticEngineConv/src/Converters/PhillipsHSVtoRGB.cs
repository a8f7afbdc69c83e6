/*
 * Turns a hue on a 0–65535 scale and a saturation on a 0–255 scale into an "#RRGGBB" string,
 * always at full brightness. Execute converts both to degrees and a 0–1 fraction, and ColorFromHSV
 * then picks one of six 60° sectors.
 */
using System;
using System.Drawing;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter that converts from Phillips Hue and Saturation to RGB colors.
    /// </summary>
    internal class PhillipsHSVtoRGB : Converter
    {
        public PhillipsHSVtoRGB(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length < 2)
                return null;

            if (!int.TryParse(args[0], out int hue) || !int.TryParse(args[1], out int sat))
                return null;

            // A hue of 65535 maps to 360°, which lands back in sector 0, the same as 0°.
            double top_hue = ((double)hue / 65535 * 360);
            double sat_test = sat / (double)255.0;
            Color col1 = ColorFromHSV(top_hue, sat_test, 1); //Brieghtness is not supported within this implementation

            // X2 writes two upper-case hex digits per channel, so hue 0 with saturation 255 gives
            // "#FF0000" and saturation 0 gives "#FFFFFF".
            string hex = "#" + col1.R.ToString("X2") + col1.G.ToString("X2") + col1.B.ToString("X2");

            return hex;
        }

        private static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi selects the sector and f gives the position inside it; Convert.ToInt32 rounds
            // halves to even. A saturation outside 0–255 pushes components past 0–255, and
            // Color.FromArgb then throws ArgumentException.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }

    }
}
