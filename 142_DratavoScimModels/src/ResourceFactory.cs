using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Static object containing SchemaIdentifier alias and object mapping. 
    /// </summary>
    public static class ResourceFactory
    {
        /// <summary>
        /// Lazy defers creating the extension list until first read; every later read returns the
        /// same list instance.
        /// </summary>
        private static Lazy<IList<ResourceExtensionTypeInfo>> _extendedResources;
        private static IDictionary<string, Type> _types;

        static ResourceFactory()
        {
            _extendedResources = new Lazy<IList<ResourceExtensionTypeInfo>>(() => new List<ResourceExtensionTypeInfo>());
            SetTypes(new Dictionary<string, Type>());
        }

        /// <summary>
        /// Appends object and schema identifier alias. 
        /// </summary>
        /// <typeparam name="TResource">Object Schema which need to be appended.</typeparam>
        /// <param name="schemaIdentifier">Schema Identifier of schema.</param>
        public static void Add<TResource>(string schemaIdentifier) where TResource : Resource
        {
            // A repeated schema identifier is ignored, so the first type registered for it wins
            // and later registrations are silently dropped.
            if (!_types.Any(x => x.Key == schemaIdentifier))
                _types.Add(schemaIdentifier, typeof(TResource));
        }

        /// <summary>
        /// Get dictionary of schema types. 
        /// </summary>
        /// <returns>IDictionary type object.</returns>
        public static IDictionary<string, Type> GetTypes()
        {
            // Callers receive the live dictionary, not a copy, so changes they make affect every
            // later lookup.
            return _types;
        }

        /// <summary>
        /// Get list of ExtendedTypes.
        /// </summary>
        /// <returns>List object of ExtendedTypes</returns>
        public static IList<ResourceExtensionTypeInfo> GetExtendedResourceTypes()
        {
            // Callers receive the shared list itself, which the User and Group resource
            // definitions read on every access.
            return _extendedResources.Value;
        }

        /// <summary>
        /// Mapping between schema identifier and extended class. 
        /// </summary>
        /// <typeparam name="TResourceExtension">Extension Class.</typeparam>
        /// <param name="baseSchemaIdentifier">Schema identifier of base schema.</param>
        /// <param name="schemaIdentifier">Schema identifier of extension schema.</param>
        public static void AddExtension<TResourceExtension>(string baseSchemaIdentifier, string schemaIdentifier) 
            where TResourceExtension : ResourceExtension
        {
            // Extensions are keyed only by their own schema identifier, so registering the same
            // extension under a second base schema is ignored.
            if (!_extendedResources.Value.Any(x => x.SchemaIdentifier == schemaIdentifier))
                _extendedResources.Value.Add(new ResourceExtensionTypeInfo
                {
                    BaseResourceSchemaIdentifier = baseSchemaIdentifier,
                    SchemaIdentifier = schemaIdentifier,
                    Type = typeof(TResourceExtension)
                });
        }

        private static void SetTypes(IDictionary<string, Type> value)
        {
            _types = value;
        }

    }
}
