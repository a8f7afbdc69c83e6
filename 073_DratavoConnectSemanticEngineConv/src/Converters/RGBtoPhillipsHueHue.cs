using System;
using System.Drawing;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter that converts from RGB to Phllips Hue which uses a scale from 0 to 65535.
    /// </summary>
    internal class RGBtoPhillipsHueHue : Converter
    {
        public RGBtoPhillipsHueHue(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            // Colour.GetHue gives 0 to 360, so pure green gives 21845; the float result is not
            // rounded.
            return (ColorTranslator.FromHtml(args[0]).GetHue() * 65535.0f / 360.0f).ToString(CultureInfo.InvariantCulture);
        }

    }
}
