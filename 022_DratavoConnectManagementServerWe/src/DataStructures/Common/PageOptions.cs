using System.Linq;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    /// <summary>
    /// Generic form that looks up TView's static TypeMapping field to map sort names onto TMode
    /// properties.
    /// </summary>
    public class PageOptions<TView, TMode> : PageOptions
    {
        // This must be static
        public const string MappingInfoPropertyName = "TypeMapping";

        /// <summary>
        /// Static, so computed once per TView and TMode pair and shared by all instances.
        /// </summary>
        private static IMappingInfo mappingInfo;

        static PageOptions()
        {
            // GetFields finds public fields only; a property or non-public field named TypeMapping
            // is ignored and mapping stays null.
            var field = typeof(TView).GetFields()
                                     .FirstOrDefault(x => x.Name == MappingInfoPropertyName);

            if (field is not null)
            {
                var globalMap = field.GetValue(null) as IMappingInfoContainer;
                if (globalMap != null)
                    mappingInfo = globalMap.Mapping<TMode>();
            }
        }

        /// <summary>
        /// Parameterless constructor does not resolve the sort path, so SortPropertyPath stays
        /// null.
        /// </summary>
        public PageOptions()
        {
        }

        public PageOptions(string query = null, string sortProperty = null, bool sortAsc = true, int skip = 0, int take = 0) :
            base(query, sortProperty, sortAsc, skip, take, mappingInfo)
        {
        }
    }

    /// <summary>
    /// Paging, sorting and filter options for list queries.
    /// </summary>
    public class PageOptions
    {
        public PageOptions()
        {
        }

        public PageOptions(string query = null, string sortProperty = null, bool sortAsc = true,
            int skip = 0, int take = 0, IMappingInfo viewMappingInfo = null, string coalesceDefaultValue = null)
        {
            Query = query;
            SortProperty = sortProperty;
            SortAsc = sortAsc;
            Skip = skip;
            Take = take;
            CoalesceDefaultValue = coalesceDefaultValue;

            BuildMethodDependentValues(viewMappingInfo);
        }

        /// <summary>
        /// Fills SortPropertyPath only when a sort name and a mapping entry both exist; otherwise
        /// it stays null.
        /// </summary>
        private void BuildMethodDependentValues(IMappingInfo viewMappingInfo)
        {
            //Build SortPropertyPath
            if (SortProperty != null)
            {
                if (viewMappingInfo?.DstToSrcMapping != null)
                {
                    //If viewMappingInfo is present, do the mapping.
                    var viewPropertyName = SortProperty.ToLower();

                    MappingPropertyInfo propMappingInfo;
                    if (viewMappingInfo.DstToSrcMapping.TryGetValue(viewPropertyName, out propMappingInfo))
                    {
                        if (propMappingInfo != null)
                            SortPropertyPath = propMappingInfo.PropertyPath;
                    }
                }
            }
        }

        public string Query { get; set; }

        //We need to have this field because Dratavo.Infra does not support SortByPath.
        public string SortProperty { get; set; }

        //This will be null if, NO MAPPING was found. 
        //If the parent(ManagementServerDataStructures.View.PageOptions) object was mapped, it will point to Db Object properties.
        //Otherwise this will point to View object properties.
        public string[] SortPropertyPath { get; set; }

        public bool SortAsc { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }

        /// <summary>
        /// This value will be used if the 'ReturnCount' or 'ReturnData' value(query parameter) is false. 
        /// Without Coalesce the backend could throw a null reference exception. 
        /// null is a value for string array type that is not nullable
        /// </summary>
        public string CoalesceDefaultValue { get; set; }
    }
}
