/*
 * Wraps an integer into the inclusive range Min to Max, so a value that runs past one end
 * continues from the other end.
 */
namespace Dratavo.IoT.Simulators.Hue.Helpers
{
    public class RotateIntValueGetter
    {
        public RotateIntValueGetter(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }

        public int Max { get; set; }

        public int ConvertValue(int value)
        {
            int targetValue = value;
            if (value < Min)
            {
                // With Min 1 and Max 254, value 0 becomes 254 and -5 becomes 249.
                targetValue = Max - (Min - value - 1) % (Max - Min + 1);
            }
            else if (value > Max)
            {
                targetValue = (value - Max - 1) % (Max - Min + 1) + Min;
            }
            return targetValue;
        }
    }
}
