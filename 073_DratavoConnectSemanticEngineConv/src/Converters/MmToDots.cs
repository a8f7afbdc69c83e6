/*
 * Turns a length in millimetres into a dot count for a printer resolution, which is given as the
 * second argument in dots per inch.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts mm to dots
    /// </summary>
    internal class MmToDots : Converter
    {
        public MmToDots(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length < 2)
                return null;

            if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;

            if (!Single.TryParse(args[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float dpi))
                return null;

            // The resolution goes through MmToInch, which gives dots per millimetre rounded to one
            // decimal: 203 becomes 8.0.
            float inch = float.Parse((string)(new MmToInch("MmToInch")).Execute(new string[] { dpi.ToString(CultureInfo.InvariantCulture) }), CultureInfo.InvariantCulture);

            // Math.Round with no mode rounds halves to even here. For example, 10 mm at 203 dpi
            // gives 80 dots.
            double dots = Math.Round((inch*val), 0);

            return dots.ToString(CultureInfo.InvariantCulture);
        }
    }
}
