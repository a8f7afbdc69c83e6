using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using log4net;
using Microsoft.IdentityModel.Tokens;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Dratavo.IoT.NetStandardCommon.Jwt
{
    // This class is thread safe can be used as a singleton instance
    public class FsJwtService : IFsJwtService
    {
        private static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ReaderWriterLockSlim signingKeyLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private IEnumerable<SecurityKey> signingKeyThreadUnsafe;
        private SigningCredentials signingCredentialsThreadUnsafe;  

        private ReaderWriterLockSlim tokenLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private string currentToken;
        private DateTimeOffset expirationTime;
        private const int tokenLifetimeMin = 5;

        private SigningCredentials SigningCredentialsThreadSafe {
            get 
            {
                this.signingKeyLocker.EnterReadLock();
                try
                { 
                    if (this.signingCredentialsThreadUnsafe == null)
                    {
                        throw new Exception("JwtService is not initialized");
                    }
                    return this.signingCredentialsThreadUnsafe;
                }
                finally
                {
                    this.signingKeyLocker.ExitReadLock();
                }
            }
        }
        
        public void InitializeTokenProducer(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                Log.Fatal("Failed to initialize FsJwtService - Api token encryption certificate is not defined");
                throw new Exception("Api token encryption certificate is not defined");
            }

            try
            { 
                this.signingKeyLocker.EnterWriteLock();
                try
                { 
                    this.signingCredentialsThreadUnsafe = new X509SigningCredentials(certificate);
                }
                finally
                {
                    this.signingKeyLocker.ExitWriteLock();
                }

                this.tokenLocker.EnterWriteLock();
                try
                {
                    this.currentToken = null;
                    this.expirationTime = default(DateTimeOffset);
                }
                finally
                {
                    this.tokenLocker.ExitWriteLock();
                }                
            }
            catch (Exception e)
            {
                Log.Fatal($"Failed to build Api token encryption certificate from: Thumbprint = {certificate.Thumbprint}, SerialNumber = {certificate.SerialNumber}", e);
                throw;
            }
        }

        public IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters)
        {
            this.signingKeyLocker.EnterReadLock();
            try
            { 
                return this.signingKeyThreadUnsafe ?? new SecurityKey[0];
            }
            finally
            {
                this.signingKeyLocker.ExitReadLock();
            }
        }

        public string GenerateJwtToken()
        {
            string token = null;
            bool tokenIsExpired = false;

            // optimistic concurency version - usefull for high throughput scenario
            this.tokenLocker.EnterReadLock();
            var now = DateTimeOffset.UtcNow;
            try
            {
                if (this.currentToken == null || now >= this.expirationTime)
                {
                    // token is expired time to generate a new one
                    tokenIsExpired = true;
                }
                else
                {
                    token = this.currentToken;
                }
            }
            finally
            {
                this.tokenLocker.ExitReadLock();
            }

            if (tokenIsExpired)
            {
                this.tokenLocker.EnterWriteLock();
                try
                {
                    // go though the double check lock!
                    if (this.currentToken == null || now >= this.expirationTime)
                    {
                        var tokenDescriptor = new SecurityTokenDescriptor
                        {
                            Expires = DateTime.UtcNow.AddMinutes(tokenLifetimeMin),
                            SigningCredentials = this.SigningCredentialsThreadSafe
                        };
                        var tokenHandler = new JwtSecurityTokenHandler();

                        var secToken = tokenHandler.CreateToken(tokenDescriptor);
                        token = tokenHandler.WriteToken(secToken);
                    }
                    else
                    {
                        token = this.currentToken;
                    }

                    if (!string.IsNullOrEmpty(token))
                    {
                        this.currentToken = token;
                        this.expirationTime = DateTimeOffset.UtcNow.AddMinutes(tokenLifetimeMin - 1);
                    }
                }
                finally
                {
                    this.tokenLocker.ExitWriteLock();
                }
            }
            return token ?? "";
        }
    }
}
