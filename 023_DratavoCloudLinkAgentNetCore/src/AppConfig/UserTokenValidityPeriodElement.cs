/*
 * Token validity period element with its own default; callers may still pass a different value.
 */
namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    public class UserTokenValidityPeriodElement : TokenValidityPeriodElement
    {
        /// <summary>
        /// The default is 300 seconds.
        /// </summary>
        public const double DefaultValue = 300 * 1000;

        /// <summary>
        /// Hands the base DefaultValue, 300 * 1000 = 300000.
        /// </summary>
        public UserTokenValidityPeriodElement() : base(DefaultValue)
        {
        }

        public UserTokenValidityPeriodElement(double value) : base(value)
        {
        }
    }
}
