using System.Configuration;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// The "Api" section: the local HTTPS API root and port, the token validity periods and the
    /// token-signing certificate.
    /// </summary>
    public sealed class ApiSection : WritableConfigurationSection
    {
        public ApiSection() : base("Api")
        {
        }

        [ConfigurationProperty(nameof(ApiRoot))]
        public ApiRootElement ApiRoot
        {
            get => (ApiRootElement)this[nameof(ApiRoot)];
            set => this[nameof(ApiRoot)] = value;
        }

        [ConfigurationProperty(nameof(HttpsPort))]
        public HttpsPortElement HttpsPort
        {
            get => (HttpsPortElement)this[nameof(HttpsPort)];
            set => this[nameof(HttpsPort)] = value;
        }

        [ConfigurationProperty(nameof(ApiTokenPeriod))]
        public ApiTokenValidityPeriodElement ApiTokenPeriod
        {
            get => (ApiTokenValidityPeriodElement)this[nameof(ApiTokenPeriod)];
            set => this[nameof(ApiTokenPeriod)] = value;
        }

        [ConfigurationProperty(nameof(UserTokenPeriod))]
        public UserTokenValidityPeriodElement UserTokenPeriod
        {
            get => (UserTokenValidityPeriodElement)this[nameof(UserTokenPeriod)];
            set => this[nameof(UserTokenPeriod)] = value;
        }

        [ConfigurationProperty(nameof(Certificate))]
        public CertificateElement Certificate
        {
            get => (CertificateElement)this[nameof(Certificate)];
            set => this[nameof(Certificate)] = value;
        }
    }

    /// <summary>
    /// The API root path, e.g. "cloudlink".
    /// </summary>
    public sealed class ApiRootElement : ConfigurationElement
    {
        public ApiRootElement()
        {
        }

        public ApiRootElement(string value)
        {
            Value = value;
        }

        [ConfigurationProperty(Keywords.Value)]
        public string Value
        {
            get => (string)this[Keywords.Value];
            set => this[Keywords.Value] = value;
        }
    }

    /// <summary>
    /// The local HTTPS port.
    /// </summary>
    public sealed class HttpsPortElement : ConfigurationElement
    {
        public HttpsPortElement()
        {
        }

        public HttpsPortElement(int value)
        {
            Value = value;
        }

        [ConfigurationProperty(Keywords.Value)]
        public int Value
        {
            get => (int)this[Keywords.Value];
            set => this[Keywords.Value] = value;
        }
    }

    /// <summary>
    /// The API (client) token validity period.
    /// </summary>
    public sealed class ApiTokenValidityPeriodElement : TokenValidityPeriodElement
    {
        public ApiTokenValidityPeriodElement()
        {
        }

        public ApiTokenValidityPeriodElement(double value) : base(value)
        {
        }
    }

    /// <summary>
    /// The token-signing certificate: Base64 PFX and its password.
    /// </summary>
    public sealed class CertificateElement : ConfigurationElement
    {
        public CertificateElement()
        {
        }

        public CertificateElement(string value, string password)
        {
            Value = value;
            Password = password;
        }

        [ConfigurationProperty(Keywords.Value)]
        public string Value
        {
            get => (string)this[Keywords.Value];
            set => this[Keywords.Value] = value;
        }

        [ConfigurationProperty(Keywords.Password)]
        public string Password
        {
            get => (string)this[Keywords.Password];
            set => this[Keywords.Password] = value;
        }
    }
}
