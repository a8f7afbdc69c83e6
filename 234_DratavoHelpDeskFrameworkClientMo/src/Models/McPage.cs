/*
 * Generic page wrapper whose contract name is built from the type argument, so a page of
 * McSearchResultItem serializes as PageOfMcSearchResultItem in the empty namespace.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [ExcludeFromCodeCoverage]
    [DataContractAttribute(Name = "PageOf{0}", Namespace = "")]
    public class McPage<T>
    {
        /// <summary>
        /// MC page results.
        /// </summary>
        [DataMemberAttribute]
        public IEnumerable<T> Results { get; set; }
    }
}
