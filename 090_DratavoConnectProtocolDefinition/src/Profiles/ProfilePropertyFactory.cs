/*
 * Converts a semantic property into a profile property and flattens its data type into one
 * sub-property entry per simple leaf. Create copies the property's scalar fields, derives its
 * top-level resource type and container kind, then walks the data type recursively. The walk uses
 * a per-call Context holding two stacks: pathStack builds a compact path key and longNameStack a
 * readable name chain. Every branch pushes before recursing and pops afterwards, so both stacks
 * return to their starting contents and sibling leaves never see each other's segments.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public class ProfilePropertyFactory : IProfilePropertyFactory
    {
        public ProfileProperty Create(ISemanticProperty semanticProperty, bool isInherited, bool hasConversion)
        {
            var profileProperty = new ProfileProperty
            {
                Id = semanticProperty.Id,
                Name = semanticProperty.Name,
                LongName = semanticProperty.Name,
                IsInherited = isInherited,
                HasConversion = hasConversion,
                IsAbstract = semanticProperty.IsAbstract,
                SemanticType = semanticProperty.SemanticType,
                IsActionAbstract = semanticProperty.IsActionAbstract,
                Overrides = semanticProperty.Overrides
            };

            var context = new Context
            {
                semanticProperty = semanticProperty,
                ResourceTypeFactory = new ResourceTypeFactory(),
                profileProperty = profileProperty
            };

            // The stacks are seeded so every leaf path starts with the property id and every long
            // name starts with the property name.
            context.pathStack.Push(semanticProperty.Id);
            context.longNameStack.Push(semanticProperty.Name);

            // For struct, array and dictionary data types this is null, because
            // ResourceTypeFactory only describes simple types.
            profileProperty.Type = context.ResourceTypeFactory.Create
                (semanticProperty.DataType, semanticProperty.Readable, semanticProperty.Writable);

            // An unknown data type kind throws here, before any sub-property is built.
            profileProperty.ContainerPropertyType = DetermineContainerDataType(semanticProperty);
            CreateRecursively(semanticProperty.DataType, context);
            return profileProperty;
        }

        private ContainerPropertyType DetermineContainerDataType(ISemanticProperty semanticProperty)
        {
            return semanticProperty.DataType switch
            {
                ISimpleDataType => ContainerPropertyType.Simple,
                IStructDataType => ContainerPropertyType.Struct,
                IArrayDataType => ContainerPropertyType.Array,
                IDictionaryDataType => ContainerPropertyType.Dictionary,
                _ => throw new ArgumentException($"Unknown DataType for {semanticProperty.Name}")
            };
        }

        /// <summary>
        /// Example, for property id p and name P: a struct member a gives path p:a, long name P
        /// &gt; a and name a; an array of simple elements gives path p[] and name P. A dictionary D
        /// whose key type is named K gives key path p{}K with long name P &gt; D &gt; K, and value
        /// path p{} with long name P &gt; D.
        /// </summary>
        private void CreateRecursively(IDataType currentDataType, Context context)
        {
            switch (currentDataType)
            {
                case ISimpleDataType simpleDataType:
                    var profilePropertyDetail = new ProfilePropertyDetail
                    {
                        Name = context.GetName(simpleDataType),
                        LongName = context.GetLongName(simpleDataType),
                        Type = context.ResourceTypeFactory.Create(simpleDataType, context.semanticProperty.Readable, context.semanticProperty.Writable)
                    };
                    // Each simple leaf, including a top-level simple property whose path is just
                    // its id, adds exactly one entry keyed by the current path.
                    context.profileProperty.AddSubProperty(context.GetPath(), profilePropertyDetail);
                    break;
                case IStructDataType structDataType:
                    // The colon goes onto the path only, separating the struct from its member
                    // names; long names are joined with their own separator.
                    context.pathStack.Push(":");
                    foreach (var subProperty in structDataType.Properties)
                    {
                        context.pathStack.Push(subProperty.Name);
                        context.longNameStack.Push(subProperty.Name);
                        CreateRecursively(subProperty, context);
                        context.pathStack.Pop();
                        context.longNameStack.Pop();
                    }

                    context.pathStack.Pop();
                    break;
                case IArrayDataType arrayDataType:
                    // Arrays add only a path marker and no long-name segment, so an element's name
                    // is that of the array's owner.
                    context.pathStack.Push("[]");
                    CreateRecursively(arrayDataType.DataType, context);
                    context.pathStack.Pop();
                    break;
                case IDictionaryDataType dictionaryDataType:
                    context.pathStack.Push("{}");
                    context.longNameStack.Push(dictionaryDataType.Name);
                    context.longNameStack.Push(dictionaryDataType.KeyDataType.Name);
                    // The key type's name goes on both stacks just while the key is walked. The
                    // value is walked under the dictionary name alone.
                    context.pathStack.Push(dictionaryDataType.KeyDataType.Name);
                    CreateRecursively(dictionaryDataType.KeyDataType, context);
                    context.longNameStack.Pop();
                    context.pathStack.Pop();
                    CreateRecursively(dictionaryDataType.ValueDataType, context);
                    context.pathStack.Pop();
                    context.longNameStack.Pop();
                    break;
                default:
                    throw new ArgumentException($"Unknown DataType for {context.semanticProperty.Name}");
            }
        }

        /// <summary>
        /// Holds the walk state for a single Create call. A new instance is made each time, so
        /// calls do not share stacks.
        /// </summary>
        private class Context
        {
            public ISemanticProperty semanticProperty;
            public ResourceTypeFactory ResourceTypeFactory;
            public ProfileProperty profileProperty;

            public string GetPath()
            {
                // A Stack enumerates from the top down, so Reverse gives outermost-first order,
                // joined with no separator.
                return string.Join("", pathStack.Reverse());
            }

            public string GetName(IDataType dataType)
            {
                // Returns the innermost long-name segment, which is the nearest struct member,
                // dictionary or property name.
                return longNameStack.Peek();
            }

            public string GetLongName(IDataType dataType)
            {
                // Joins the long-name chain outermost-first, for example P > D > K.
                return string.Join(" > ", longNameStack.Reverse());
            }

            public Stack<string> pathStack = new Stack<string>();
            public Stack<string> longNameStack = new Stack<string>();
        }
    }
}
