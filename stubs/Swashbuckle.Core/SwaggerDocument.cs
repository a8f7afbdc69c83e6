// Stands in for the Swagger document model and document filter of the Swashbuckle.Core package (Swashbuckle.Swagger):
// the paths of the document, their operations per HTTP method and the operations' vendor extensions.
namespace Swashbuckle.Swagger
{
    using System.Collections.Generic;
    using System.Web.Http.Description;

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public class SwaggerDocument
    {
        public IDictionary<string, PathItem> paths;
    }

    public class PathItem
    {
        public Operation get;

        public Operation put;

        public Operation post;

        public Operation delete;

        public Operation options;

        public Operation head;

        public Operation patch;
    }

    public class Operation
    {
        public string summary;

        public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
    }

    public class SchemaRegistry
    {
    }
}
