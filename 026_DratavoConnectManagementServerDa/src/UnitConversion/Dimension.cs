using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// The dimension of a unit
    /// </summary>
    public class Dimension
    {
        /// <summary>
        /// Each dimension is a set of exponents. For example, acceleration is Length 1 and Time -2,
        /// with the other three at 0.
        /// </summary>
        public Dimension()
        {
            // Deserializing constructor   
        }

        public Dimension(double length, double mass, double time, double temperature, double angle)
        {
            Length = length;
            Mass = mass;
            Time = time;
            Temperature = temperature;
            Angle = angle;
        }

        /// <summary>
        /// The degree of the length measurement dimension
        /// </summary>
        [JsonPropertyName("length")]
        public double Length { get; set; }

        /// <summary>
        /// The degree of the mass measurement dimension
        /// </summary>
        [JsonPropertyName("mass")]
        public double Mass { get; set; }

        /// <summary>
        /// The degree of the time measurement dimension
        /// </summary>
        [JsonPropertyName("time")]
        public double Time { get; set; }

        /// <summary>
        /// The degree of the temperature measurement dimension
        /// </summary>
        [JsonPropertyName("temperature")]
        public double Temperature { get; set; }

        /// <summary>
        /// The degree of the angle measurement dimension
        /// </summary>
        [JsonPropertyName("angle")]
        public double Angle { get; set; }

        /// <summary>
        /// Lists Time first, which is not the declaration order.
        /// </summary>
        public string ToString()
        {
            return $"Time {Time}, Angle {Angle}, Length {Length}, Mass {Mass}, Temperature {Temperature}";
        }

        /// <summary>
        /// Compares the calling dimension with the parameter dimension to evaluate whether they are identical.
        /// </summary>
        /// <param name="compareDimension">A dimension to which the calling dimension is compared.</param>
        public bool Equals(Dimension compareDimension)
        {
            // Comparing with a null argument gives false instead of throwing.
            if (compareDimension == null)
            {
                return false;
            }

            // Exact floating-point comparison, so exponents built by different arithmetic paths
            // must come out bit-identical to match.
            return (Time == compareDimension.Time &&
                Angle == compareDimension.Angle &&
                Length == compareDimension.Length &&
                Mass == compareDimension.Mass &&
                Temperature == compareDimension.Temperature);
        }

        /// <summary>
        /// Combines the calling dimension with the dimension parameter to show the combined dimensional structure of a unit.
        /// </summary>
        /// <param name="combineDimension">A dimension that will be combined with the calling dimension.</param>
        /// <returns>The combined dimension of the calling dimension and dimension parameter.</returns>
        public Dimension Combine(Dimension combineDimension)
        {
            // Exponents add, as when multiplying units. For example, Length 1 combined with Time
            // -1 gives Length 1, Time -1. A null argument throws NullReferenceException.
            return new Dimension(Length + combineDimension.Length, Mass + combineDimension.Mass, Time + combineDimension.Time,
                Temperature + combineDimension.Temperature, Angle + combineDimension.Angle);
        }

        /// <summary>
        /// Gives the calling dimension a power.
        /// </summary>
        /// <param name="power">The power to which the calling dimension will be exponential'd by.</param>
        /// <returns>The calling dimension with an applied exponent.</returns>
        public Dimension Power(double power)
        {
            // Each exponent is multiplied by the power. For example, Length 1, Time -2 raised to 2
            // gives Length 2, Time -4. Zero exponents stay exactly 0, because 0 * -2 would give
            // -0.0 and 0 * infinity would give NaN.
            return new Dimension(Length == 0 ? 0 : Length * power,
                                 Mass == 0 ? 0 : Mass * power,
                                 Time == 0 ? 0 : Time * power,
                                 Temperature == 0 ? 0 : Temperature * power,
                                 Angle == 0 ? 0 : Angle * power);
        }
    }
}
