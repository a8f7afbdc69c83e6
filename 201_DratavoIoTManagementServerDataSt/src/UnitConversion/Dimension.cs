using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Class that holds a unit of measure
    /// </summary>
    public class Dimension
    {
        /// <summary>
        /// Create a default dimension.
        /// </summary>
        public Dimension()
        {
        }

        /// <summary>
        /// Create a dimension.
        /// </summary>
        public Dimension(double length, double mass, double time, double temperature, double angle)
        {
            // Each value is the exponent of a base quantity, so speed is length 1 and time -1.
            Length = length;
            Mass = mass;
            Time = time;
            Temperature = temperature;
            Angle = angle;
        }

        /// <summary>
        /// Length of the dimension.
        /// </summary>
        [JsonPropertyName("length")]
        public double Length { get; set; }

        /// <summary>
        /// Mass of the dimension.
        /// </summary>
        [JsonPropertyName("mass")]
        public double Mass { get; set; }

        /// <summary>
        /// Time of the dimension.
        /// </summary>
        [JsonPropertyName("time")]
        public double Time { get; set; }

        /// <summary>
        /// Temperature of the dimension.
        /// </summary>
        [JsonPropertyName("temperature")]
        public double Temperature { get; set; }

        /// <summary>
        /// Angle of the dimension.
        /// </summary>
        [JsonPropertyName("angle")]
        public double Angle { get; set; }

        /// <summary>
        /// Implements ToString for the dimensions class.
        /// </summary>
        /// <returns>A string of the dimensions values.</returns>
        public string ToString()
        {
            // Declared without override, so calls through object or string interpolation use the
            // default ToString instead.
            return $"Time {Time}, Angle {Angle}, Length {Length}, Mass {Mass}, Temperature {Temperature}";
        }

        /// <summary>
        /// Check if the input dimensions is equal to the stored one.
        /// </summary>
        /// <param name="compareDimension">The input dimensions to compare against.</param>
        /// <returns>If the compare dimensions equal the stored one.</returns>
        public bool Equals(Dimension compareDimension)
        {
            // Null never matches, so comparing with a missing dimension gives false rather than
            // throwing.
            if (compareDimension == null)
            {
                return false;
            }

            // Exact double comparison; exponents produced by Power such as 0.5 must match bit for
            // bit.
            return (Time == compareDimension.Time &&
                    Angle == compareDimension.Angle &&
                    Length == compareDimension.Length &&
                    Mass == compareDimension.Mass &&
                    Temperature == compareDimension.Temperature);
        }

        /// <summary>
        /// Multiply two dimensions 
        /// </summary>
        /// <param name="combineDimension">Energy can be created by multiplying Mass by 1/Time to the power of 2</param>
        /// <returns>Will return the energy dimension.</returns>
        public Dimension Combine(Dimension combineDimension)
        {
            // Multiplying quantities adds exponents, e.g. length 1 combined with time -1 gives
            // length 1, time -1. A null argument throws.
            return new Dimension(
            Length + combineDimension.Length,
            Mass + combineDimension.Mass,
            Time + combineDimension.Time,
            Temperature + combineDimension.Temperature,
            Angle + combineDimension.Angle);
        }

        /// <summary>
        /// Takes a dimension to the power of an input.
        /// </summary>
        /// <param name="power">The power for the dimension.</param>
        /// <returns>The dimension to the power specified.</returns>
        public Dimension Power(double power)
        {
            // Zero exponents stay zero so that a negative power never yields negative zero; e.g.
            // length 2 to power 0.5 gives 1.
            return new Dimension(
            Length == 0 ? 0 : Length * power,
            Mass == 0 ? 0 : Mass * power,
            Time == 0 ? 0 : Time * power,
            Temperature == 0 ? 0 : Temperature * power,
            Angle == 0 ? 0 : Angle * power);
        }
    }
}
