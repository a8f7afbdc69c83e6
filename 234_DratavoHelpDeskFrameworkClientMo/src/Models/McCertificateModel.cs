using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public class McCertificateModel
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the name of the subject.
        /// </summary>
        /// <value>
        /// The name of the subject.
        /// </value>
        public string SubjectName { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the issuer.
        /// </summary>
        /// <value>
        /// The name of the issuer.
        /// </value>
        public string IssuerName { get; set; }

        /// <summary>
        /// Gets or sets the not before date.
        /// </summary>
        /// <value>
        /// The not before date.
        /// </value>
        public string NotBeforeDate { get; set; }

        /// <summary>
        /// Gets or sets the not after date.
        /// </summary>
        /// <value>
        /// The not after date.
        /// </value>
        public string NotAfterDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>
        /// The name of the template.
        /// </value>
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the usage.
        /// </summary>
        /// <value>
        /// The usage.
        /// </value>
        public string Usage { get; set; }

        /// <summary>
        /// Gets or sets the is revoked.
        /// </summary>
        /// <value>
        /// The is revoked.
        /// </value>
        public string IsRevoked { get; set; }

        /// <summary>
        /// Gets or sets the was renewed.
        /// </summary>
        /// <value>
        /// The was renewed.
        /// </value>
        public string WasRenewed { get; set; }
    }
}
