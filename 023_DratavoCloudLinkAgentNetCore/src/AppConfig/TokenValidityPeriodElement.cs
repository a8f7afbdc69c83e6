using System.Configuration;

namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    /// <summary>
    /// This handles the client certificate token validity period value (in seconds).
    /// </summary>
    public class TokenValidityPeriodElement : ConfigurationElement
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="TokenValidityPeriodElement"/>.
        /// </summary>
        /// <param name="value"></param>
        public TokenValidityPeriodElement(double value)
        {
            // The default constructor passes 600_000 here, so an element built without arguments
            // reports 600000 seconds until configuration overrides it.
            Value = value;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="TokenValidityPeriodElement"/> setting its default constructor value.
        /// </summary>
        public TokenValidityPeriodElement() : this(600_000)
        {
        }

        /// <summary>
        /// The token validity period in seconds.
        /// </summary>
        [ConfigurationProperty(nameof(Value), IsRequired = true)]
        public double Value
        {
            // The stored value is converted through its string form, so whatever type the property
            // bag holds for "Value" is parsed with the current culture's number format.
            get => Convert.ToDouble(this["Value"].ToString());
            set => this["Value"] = value;
        }
    }
}
