namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Linq;
    using System.Resources;
    using Dratavo.Connect.Common.Encryption;

    /// <summary>
    /// IOT-13740: move certs from dedicated column to untyped (but size limited), that will be able to store protected data
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT13740 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT13740));

        private const string DatabaseDataEncryptionKeyName = "MS_DEK";

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Up()
        {
            CreateTable(
                "dbo.ApplicationConfigs",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 128),
                        Value = c.String(),
                    })
                .PrimaryKey(t => t.Key);
            
            AddColumn("dbo.ConnectCertificates", "Content", c => c.Binary());
            AddColumn("dbo.ConnectCertificates", "ComponentId", c => c.String(nullable: true)); //MSJsonEncryption meta

            MigrateCertBase64ToBinary();

            DropColumn("dbo.ConnectCertificates", "CertificateBase64");
        }

        public override void Down()
        {
            AddColumn("dbo.ConnectCertificates", "CertificateBase64", c => c.String());
            
            MigrateCertBinaryToBase64();

            DropColumn("dbo.ConnectCertificates", "ComponentId");
            DropColumn("dbo.ConnectCertificates", "Content");
            DropTable("dbo.ApplicationConfigs");
        }

        private BaseDataProtector InitializeDataProtector(DbContext dbContext)
        {
            var mainProtector = NgEncryptionHelper.GetMsJsonConfiguredCertificateBasedAesProtector();

            var dataEncryptionKey = dbContext.Database
                .SqlQuery<string>($"SELECT Value FROM dbo.DataEncryptionKeys WHERE Name = '{DatabaseDataEncryptionKeyName}'")
                .FirstOrDefault();

            if (dataEncryptionKey is null)
            {
                return null; //no key == no encryption. shouldn't happen, just a precaution
            }

            var protector = new NgAESDataProtector(
                "secure database data",
                Convert.FromBase64String(mainProtector.Decrypt(dataEncryptionKey)));

            return protector;
        }

        private void MigrateCertBase64ToBinary()
        {
            List<CertToMigrate> result;

            using (var contextBase64 = new DbContext(Config.ManagementServerConnection))
            {
                var dataProtector = InitializeDataProtector(contextBase64);
                if (dataProtector is null)
                {
                    return;
                }

                result = contextBase64.Database.SqlQuery<CertToMigrate>(
                        "SELECT Id, CertificateBase64 FROM ConnectCertificates")
                    .ToList();

                foreach (var c in result)
                {
                    if (dataProtector.TryDecrypt(c.CertificateBase64, out string base64) && base64 != null)
                    {
                        var content = Convert.FromBase64String(base64);

                        c.Content = dataProtector.Encrypt(content);
                    }
                    else if (c.CertificateBase64 != null)
                    {
                        throw new InvalidOperationException($"Stored certificate with Id {c.Id} could not be decrypted for migration.");
                    }
                }
            }


            foreach (var update in result.Where(c => c.Content != null))
            {
                var sqlStringify = BitConverter.ToString(update.Content).Replace("-", string.Empty);

                Sql($"UPDATE dbo.ConnectCertificates SET Content = 0x{sqlStringify} WHERE Id = {update.Id}");
            }
        }

        private void MigrateCertBinaryToBase64()
        {
            List<CertToMigrate> gatheredContent;

            using (var contextBase64 = new DbContext(Config.ManagementServerConnection))
            {
                var dataProtector = InitializeDataProtector(contextBase64);
                if (dataProtector is null)
                {
                    return;
                }

                gatheredContent = contextBase64.Database.SqlQuery<CertToMigrate>(
                        "SELECT Id, Content FROM ConnectCertificates")
                    .ToList();

                foreach (var c in gatheredContent)
                {
                    if (dataProtector.TryDecrypt(c.Content, out byte[] content))
                    {
                        var base64 = Convert.ToBase64String(content);

                        c.CertificateBase64 = dataProtector.Encrypt(base64);
                    }
                }
            }

            foreach (var result in gatheredContent)
            {
                Sql($"UPDATE dbo.ConnectCertificates SET CertificateBase64 = '{result.CertificateBase64?.Replace("'", "''")}' WHERE Id = {result.Id}");
            }
        }

        internal class CertToMigrate
        {
            internal int Id { get; set; }

            internal string CertificateBase64 { get; set; }

            internal byte[] Content { get; set; }
        }

        string IMigrationMetadata.Id => "202206151536131_IOT-13740";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");
    }
}
