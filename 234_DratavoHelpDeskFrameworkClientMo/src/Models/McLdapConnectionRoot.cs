using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the Mobicontrol system Ldap Connection information.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    [Serializable]
    public class McLdapConnectionRoot
    {
        /// <summary>
        /// Gets or sets the ldap connection.
        /// </summary>
        /// <value>
        /// The ldap connection.
        /// </value>
        [DataMember(Name = "LdapConnections")]
        public ICollection<McLdapConnection> LdapConnections { get; set; }
    }
}
