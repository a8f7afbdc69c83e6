/*
 * Adds a filter query expression to the paging and sorting options.
 */
using System.ComponentModel;

namespace Dratavo.Connect.Common
{
    public class ItemsQuery : ItemsPaginateOpt
    {
        [Description("Query expression to filter result")]
        public string Query { get; set; }
    }
}
