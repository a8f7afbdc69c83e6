/*
 * Holds one random whole-number limit drawn just below a given ceiling.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Limits
    {
        public Limits(double limit, double range, Random random)
        {
            // The lower bound is inclusive and the upper exclusive, with fractions truncated:
            // (100, 20) gives 80 to 99.
            Limit = random.Next(
                (int)(limit - range),
                (int)limit);
        }

        public double Limit { get; set; }
    }
}
