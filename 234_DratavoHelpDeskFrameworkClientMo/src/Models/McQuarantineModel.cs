using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Defines MC Quarantine model
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McQuarantineModel
    {
        /// <summary>
        /// Gets or sets the type of the quarantine item.
        /// </summary>
        /// <value>
        /// The type of the quarantine item.
        /// </value>
        public string QuarantineItemType { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        /// <value>
        /// The size of the file.
        /// </value>
        public string FileSize { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>
        /// The checksum.
        /// </value>
        public string Checksum { get; set; }
    }
}
