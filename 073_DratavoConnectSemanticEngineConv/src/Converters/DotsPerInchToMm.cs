using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class DotsPerInchToMm : Converter
    {
        public DotsPerInchToMm(string name) : base(name)
        {
        }

        /// <summary>
        /// args[0] and args[1] are parsed with the current culture. The quotient is passed on as
        /// text to InchToMm.
        /// </summary>
        public override object Execute(string[] args)
        {
            if (args == null || args.Length < 2)
            {
                return null;
            }

            float dots;
            if (!float.TryParse(args[0], out dots))
            {
                return null;
            }

            float dotsPerInch;
            if (!float.TryParse(args[1], out dotsPerInch))
            {
                return null;
            }

            var InchToMm = new InchToMm("InchToMm");

            var imgLength = new string[] { (dots / dotsPerInch).ToString() };

            return InchToMm.Execute(imgLength);
        }
    }
}
