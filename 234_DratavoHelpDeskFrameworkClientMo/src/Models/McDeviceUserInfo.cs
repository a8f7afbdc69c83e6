using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object used retrieve the device's user information
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceUserInfo
    {
        /// <summary>
        /// The username of the user assigned to the device
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The First Name of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the FirstName in their profile Page.
        /// </remarks>
        [DataMember]
        public string FirstName { get; set; }

        /// <summary>
        /// The Middle Name of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the MiddleName in their profile Page.
        /// </remarks>
        [DataMember]
        public string MiddleName { get; set; }

        /// <summary>
        /// The Last Name of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the LastName in their profile Page.
        /// </remarks>
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// The Domain Name the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user is recieved from an LDAP Source.
        /// </remarks>
        [DataMember]
        public string DomainName { get; set; }

        /// <summary>
        /// The User Principle Name of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the UPN in their profile Page.
        /// (or an OU with the UPN is used at enrollment)
        /// </remarks>
        [DataMember]
        public string UPN { get; set; }

        /// <summary>
        /// The Phone Number of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the PhoneNumber in their profile Page.
        /// </remarks>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The Email Address of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in the EmailAddress in their profile Page.
        /// </remarks>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// The Custom Property 1 of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in  Custom Property 1 in their profile Page.
        /// </remarks>
        [DataMember]
        public string CustomProperty1 { get; set; }

        /// <summary>
        /// The Custom Property 2 of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in  Custom Property 2 in their profile Page.
        /// </remarks>
        [DataMember]
        public string CustomProperty2 { get; set; }

        /// <summary>
        /// The Custom Property 3 of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in CustomProperty 3 in their profile Page.
        /// </remarks>
        [DataMember]
        public string CustomProperty3 { get; set; }

        /// <summary>
        /// The Security Identifier of the user assigned to the device
        /// </summary>
        /// <remarks>
        /// This will only be filled if is configured by the Company Admin,
        /// and the user has filled in their SID in their profile Page.
        /// </remarks>
        [DataMember]
        public string Identifier { get; set; }
    }
}
