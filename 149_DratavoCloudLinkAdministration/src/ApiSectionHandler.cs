using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Changes one setting of the "Api" section at a time; the section is rebuilt from the current values and saved.
    /// </summary>
    internal class ApiSectionHandler
    {
        private const string TokenSignerSubject = "CN=CloudLink Token Signer";
        private readonly IAppConfig _appConfig;
        private readonly ITimeSupplier _timeSupplier;

        public ApiSectionHandler(IAppConfig appConfig, ITimeSupplier timeSupplier)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _timeSupplier = timeSupplier ?? throw new ArgumentNullException(nameof(timeSupplier));
        }

        public void SetApiRoot(string apiRoot)
        {
            if (string.IsNullOrWhiteSpace(apiRoot))
            {
                throw new UserVisibleException("The API root cannot be empty.");
            }

            Update(section => section.ApiRoot = new ApiRootElement(apiRoot.Trim('/')));
        }

        public void SetHttpsPort(int port)
        {
            if (port < 1 || port > 65535)
            {
                throw new UserVisibleException($"'{port}' is not a valid port number.");
            }

            Update(section => section.HttpsPort = new HttpsPortElement(port));
        }

        public void SetTokenValidityPeriod(TokenType tokenType, double durationMilliseconds)
        {
            switch (tokenType)
            {
                case TokenType.Api:
                    Update(section => section.ApiTokenPeriod = new ApiTokenValidityPeriodElement(durationMilliseconds));
                    break;
                case TokenType.User:
                    Update(section => section.UserTokenPeriod = new UserTokenValidityPeriodElement(durationMilliseconds));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tokenType));
            }
        }

        /// <summary>
        /// Creates a new self-signed RSA token-signing certificate valid for the given days and stores it as a password-protected PFX.
        /// </summary>
        public void SetCertificate(string password, int validityPeriodDays)
        {
            if (validityPeriodDays <= 0)
            {
                throw new UserVisibleException("The validity period must be at least one day.");
            }

            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest(TokenSignerSubject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                var now = _timeSupplier.GetUtcNow();
                using (var certificate = request.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(validityPeriodDays)))
                {
                    var pfx = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, password));
                    Update(section => section.Certificate = new CertificateElement(pfx, password));
                }
            }
        }

        private void Update(Action<ApiSection> change)
        {
            var current = _appConfig.FindSection<ApiSection>("Api") ?? new ApiSection();
            var section = new ApiSection
            {
                ApiRoot = new ApiRootElement(current.ApiRoot.Value),
                HttpsPort = new HttpsPortElement(current.HttpsPort.Value),
                ApiTokenPeriod = new ApiTokenValidityPeriodElement(current.ApiTokenPeriod.Value),
                UserTokenPeriod = new UserTokenValidityPeriodElement(current.UserTokenPeriod.Value),
                Certificate = new CertificateElement(current.Certificate.Value, current.Certificate.Password)
            };
            change(section);
            _appConfig.SetSection(section);
        }
    }
}
