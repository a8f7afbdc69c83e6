/*
 * Carries the data key algorithm chosen for protecting sensitive data; it is set once through the
 * constructor.
 */
namespace Dratavo.SensitiveDataProtection.Model
{
    public class SensitiveDataProtectionSettings
    {
        public SensitiveDataProtectionSettings(DataKeyAlgorithm dataProtectionAlgorithm)
        {
            DataProtectionAlgorithm = dataProtectionAlgorithm;
        }

        /// <summary>
        /// This is get-only, so it cannot change after construction, and the constructor accepts
        /// any value, including Unknown.
        /// </summary>
        public DataKeyAlgorithm DataProtectionAlgorithm { get; }
    }
}
