using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Everything except PhoneNumber and SalesForceCustomerId is fixed at construction. Nothing in
    /// this class assigns Id, so a constructed request carries 0.
    /// </summary>
    public class TenantRequest
    {

        /// <summary>
        /// Instantiates a new instance of <see cref="TenantRequest"/> class.
        /// </summary>
        public TenantRequest(string companyName, string tenantName, string contactPersonEmail, string contactPersonFirstName, string contactPersonLastName, CountryCodesEnum countryCodes, string industry)
        {
            // Checks run in this order: tenantName, companyName, email, first name, last name,
            // industry. Only the first empty value is reported. contactPersonEmail is checked for
            // emptiness only, not for format. countryCodes is not checked at all.
            if (string.IsNullOrEmpty(tenantName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(tenantName)));
            }
            else if (string.IsNullOrEmpty(companyName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(companyName)));
            }
            else if (string.IsNullOrEmpty(contactPersonEmail))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(contactPersonEmail)));
            }
            else if (string.IsNullOrEmpty(contactPersonFirstName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(contactPersonFirstName)));
            }
            else if (string.IsNullOrEmpty(contactPersonLastName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(contactPersonLastName)));
            }
            else if (string.IsNullOrEmpty(industry))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(industry)));
            }

            CompanyName = companyName;
            TenantName = tenantName;
            ContactPersonEmail = contactPersonEmail;
            ContactPersonFirstName = contactPersonFirstName;
            ContactPersonLastName = contactPersonLastName;
            CountryIsoCode = countryCodes;
            Industry = industry;
        }
        public int Id { get; private set; }
        /// <summary>
        /// <exception cref="ArgumentNullException">Company Name is null it is mandatory.</exception>
        /// </summary>
        public string CompanyName { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Tenant Name is null it is mandatory.</exception>
        /// </summary>
        public string TenantName { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Contact Person Email is null it is mandatory.</exception>
        /// </summary>
        public string ContactPersonEmail { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Contact Person FirstName is null it is mandatory.</exception>
        /// </summary>
        public string ContactPersonFirstName { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Contact Person LastName is null it is mandatory.</exception>
        /// </summary>
        public string ContactPersonLastName { get; private set; }

        public CountryCodesEnum CountryIsoCode { get; private set; }
        /// <summary>
        /// <exception cref="ArgumentNullException">Industry is null it is mandatory.</exception>
        /// </summary>
        public string Industry { get; private set; }

        /// <summary>
        /// These two fields are optional and can be set after construction.
        /// </summary>
        public string PhoneNumber { get; set; }
        public string SalesForceCustomerId { get; set; }
    }
}
