/*
 * Builds a ProfileProperty from a semantic property. Top-level fields are copied, and Type is set
 * only for a simple data type. The data type tree is then walked so that each simple leaf becomes
 * a ProfilePropertyDetail added under a path key. A Context created per call carries two stacks,
 * one of path segments joined with no separator and one of display names joined with " > ", and
 * every push in the walk is paired with a pop so that siblings share the same prefix. Structs add
 * ":" and the member name, arrays add "[]" and dictionaries add "{}"; an unrecognised data type
 * throws ArgumentException.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public class ProfilePropertyFactory : IProfilePropertyFactory
    {
        /// <summary>
        /// Walk state for one Create call; both stacks are seeded with the property's id and name.
        /// </summary>
        private class Context
        {
            public ISemanticProperty semanticProperty;
            public ResourceTypeFactory ResourceTypeFactory;
            public ProfileProperty profileProperty;
            public Stack<string> pathStack = new Stack<string>();
            public Stack<string> longNameStack = new Stack<string>();

            /// <summary>
            /// A Stack enumerates top first, so Reverse puts the root segment first.
            /// </summary>
            public string GetPath()
            {
                return string.Join("", pathStack.Reverse());
            }

            /// <summary>
            /// Returns the name of the innermost element on the walk.
            /// </summary>
            public string GetName(IDataType dataType)
            {
                return longNameStack.Peek();
            }

            /// <summary>
            /// Example: a stack holding "Power" at the bottom and "x" on top gives "Power &gt; x".
            /// </summary>
            public string GetLongName(IDataType dataType)
            {
                return string.Join(" > ", longNameStack.Reverse());
            }
        }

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
                Overrides = semanticProperty.Overrides,
            };

            var context = new Context
            {
                semanticProperty = semanticProperty,
                ResourceTypeFactory = new ResourceTypeFactory(),
                profileProperty = profileProperty
            };
            context.pathStack.Push(semanticProperty.Id);
            context.longNameStack.Push(semanticProperty.Name);

            // Compound top-level types leave Type unset; their types exist only on the details.
            if (semanticProperty.DataType is ISimpleDataType simpleDataType)
            {
                profileProperty.Type = context.ResourceTypeFactory.Create(simpleDataType, semanticProperty.Readable, semanticProperty.Writable);
            }

            // A simple top-level type also gets one detail, keyed by the bare id.
            CreateRecursively(semanticProperty.DataType, context);

            return profileProperty;
        }

        /// <summary>
        /// Example: with id "p", name "P" and a struct holding a simple member "x", the detail gets
        /// path "p:x", long name "P &gt; x" and name "x".
        /// </summary>
        private void CreateRecursively(IDataType currentDataType, Context context)
        {
            switch (currentDataType)
            {
                case ISimpleDataType simpleDataType:
                    ProfilePropertyDetail profilePropertyDetail = new ProfilePropertyDetail
                    {
                        Name = context.GetName(simpleDataType),
                        LongName = context.GetLongName(simpleDataType),
                        Type = context.ResourceTypeFactory.Create(simpleDataType, context.semanticProperty.Readable, context.semanticProperty.Writable)
                    };
                    context.profileProperty.AddSubProperty(context.GetPath(), profilePropertyDetail);
                    break;

                case IStructDataType structDataType:
                    context.pathStack.Push(":");
                    foreach (IDataType subProperty in structDataType.Properties)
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
                    // Arrays push no name, so an element detail reuses the enclosing name, for
                    // example path "p[]" with name "P".
                    context.pathStack.Push("[]");
                    CreateRecursively(arrayDataType.DataType, context);
                    context.pathStack.Pop();
                    break;

                // Both key and value get details. Example: with id "p", name "P" and a dictionary
                // "d" with a simple key "k" and a simple value, the key gets path "p{}k" and long
                // name "P > d > k", and the value gets path "p{}", long name "P > d" and name "d".
                case IDictionaryDataType dictionaryDataType:
                    context.pathStack.Push("{}");
                    context.longNameStack.Push(dictionaryDataType.Name);
                    context.longNameStack.Push(dictionaryDataType.KeyDataType.Name);
                    context.pathStack.Push(dictionaryDataType.KeyDataType.Name);
                    CreateRecursively(dictionaryDataType.KeyDataType, context);
                    // The key's segments are popped before the value is visited, so the value sits
                    // directly under "{}".
                    context.longNameStack.Pop();
                    context.pathStack.Pop();
                    CreateRecursively(dictionaryDataType.ValueDataType, context);
                    context.pathStack.Pop();
                    context.longNameStack.Pop();
                    break;

                default:
                    throw new ArgumentException("Unknown DataType for " + context.semanticProperty.Name);
            }
        }
    }
}
