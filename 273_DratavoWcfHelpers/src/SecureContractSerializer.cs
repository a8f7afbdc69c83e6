/*
 * Renders any object as JSON-like diagnostic text and masks properties marked with
 * SecureAttribute. SerializeContractNoThrow is the entry point: it writes a type header, then a
 * fresh nested Serializer walks the graph recursively over one TextWriter. Non-string enumerables
 * become bracketed lists, System.Tuple values are written item by item, classes with
 * [DataContract] become braces of "name":value pairs, and everything else falls back to ToString.
 * Names and values are written without quoting or escaping, so the output is not strict JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Dratavo.WcfHelpers
{
    public class SecureContractSerializer
    {
        /// <summary>
        /// Per-list cap: a 300-item list prints its first 255 items and then "]", with no sign that
        /// the rest were cut.
        /// </summary>
        private const int MaxElementsCount = 255;
        private readonly IEnumerable<Type> _attributes;

        private SecureContractSerializer(IEnumerable<Type> attributes)
        {
            _attributes = attributes;
        }

        /// <summary>
        /// Exceptions from serialization, including those from property getters, are caught; the
        /// result then holds contract.ToString() plus the exception message and full text.
        /// </summary>
        public static string SerializeContractNoThrow(object contract)
        {
            try
            {
                return SerializeContract(contract);
            }
            catch (Exception ex)
            {
                return "Object: " + (contract == null ? "null" : contract.ToString()) + Environment.NewLine +
                       $"Object serialization failed: {ex.Message}{Environment.NewLine}{ex}";
            }
        }

        private static string SerializeContract(object contract)
        {
            if (contract == null)
            {
                return "null";
            }

            var stringBuilder = new StringBuilder();
            using (var writer = new StringWriter(stringBuilder))
            {
                // The embedded NewLine plus WriteLine leave a blank line between the header and
                // the body.
                writer.WriteLine("Type: " + $"{contract.GetType()}{Environment.NewLine}");
                WriteObject<SecureAttribute>(writer, contract);
            }
            return stringBuilder.ToString();
        }
        
        private static void WriteObject<TAttribute>(TextWriter writer, object graph)
        {
            // The filter holds only TAttribute, so on this path only SecureAttribute hides a
            // property.
            var serializer = new SecureContractSerializer(new[] {typeof(TAttribute)});
            serializer.WriteObject(writer, graph);
        }

        private void WriteObject(TextWriter writer, object graph)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            
            // A new Serializer per call means no state is shared between calls.
            new Serializer(_attributes, writer).Write(graph);
        }
        
        private class Serializer
        {
            private readonly IEnumerable<Type> _attributes;
            private readonly TextWriter _writer;

            public Serializer(IEnumerable<Type> attributes, TextWriter writer)
            {
                _attributes = attributes;
                _writer = writer;
            }

            public void Write(object graph)
            {
                Write(graph, null);
            }

            private static bool IsEnumerable(Type type)
            {
                var result = typeof(IEnumerable).IsAssignableFrom(type);
                // String implements IEnumerable, so it is excluded to print text whole rather than
                // char by char.
                if (typeof(string).IsAssignableFrom(type))
                {
                    result = false;
                }
                return result;
            }

            private static bool IsDataContract(MemberInfo type)
            {
                return Attribute.GetCustomAttribute(type, typeof(DataContractAttribute)) != null;
            }

            private void Write(object graph, string name)
            {
                // The name is null for the root, list items and tuple items, so only properties
                // get a "name": prefix.
                WriteName(name);

                if (graph == null)
                {
                    // A null graph prints the literal null after any name.
                    _writer.Write("null");
                    return;
                }

                var graphType = graph.GetType();
                var enumerable = (IEnumerable) null;
                if (IsEnumerable(graphType))
                {
                    enumerable = graph as IEnumerable;
                }

                if (enumerable == null)
                {
                    // Tuple items are written back to back with no separators: Tuple.Create(1, 2)
                    // prints 12.
                    if (TupleExpansions.IsTuple(graph))
                    {
                        TupleExpansions.ForEach(graph, Write);
                        return;
                    }
                    // Only types with [DataContract] are expanded; other objects, including ones
                    // with public properties, print their ToString text.
                    if (IsDataContract(graph.GetType()))
                    {
                        var properties = graphType.GetProperties();
                        if (!properties.Any())
                        {
                            // A data contract without public properties falls back to ToString.
                            _writer.Write(graph.ToString());
                            return;
                        }
                        WriteObject(graph, properties);
                        return;
                    }
                    _writer.Write(graph.ToString());
                    return;
                }

                WriteEnumerable(enumerable);
            }

            private void WriteObject(object graph, IEnumerable<PropertyInfo> properties)
            {
                _writer.Write("{");

                var first = true;
                
                foreach (var property in properties)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        _writer.Write(",");
                    }

                    var filteredAttribute = (Type) null;
                    var dataContract = false;
                    // The scan stops at the first filtered attribute. dataContract becomes true
                    // when any attribute checked before the loop ends or stops marks a data member.
                    foreach (var attribute in property.GetCustomAttributes(true))
                    {
                        // The match is by exact runtime type, so attributes derived from a
                        // filtered type do not hide the property.
                        if (_attributes.Contains(attribute.GetType()))
                        {
                            filteredAttribute = attribute.GetType();
                            break;
                        }

                        // Once set, the value stays true for later attributes of another kind.
                        dataContract |= (attribute is DataMemberAttribute) || (attribute is EnumMemberAttribute);
                    }

                    if (filteredAttribute == null)
                    {
                        if (dataContract)
                        {
                            // Data members recurse, so nested contracts, lists and tuples expand
                            // under the property name.
                            var value = property.GetValue(graph, null);

                            if (value == null)
                            {
                                WriteName(property.Name);
                                _writer.Write("null");
                            }
                            else
                            {
                                Write(value, property.Name);
                            }
                        }
                        else
                        {
                            var value = property.GetValue(graph, null);
                            // Properties without a data member attribute are reduced to ToString
                            // text and never expanded; a List<int> value prints its type name.
                            Write(value == null ? "null" : value.ToString(), property.Name);
                        }
                    }
                    else
                    {
                       WriteName(property.Name);
                       // The getter is not called for hidden properties, so their values never
                       // reach the writer.
                       _writer.Write($"Property is hidden (Attribute: {filteredAttribute})");
                    }
                }

                _writer.Write("}");
            }

            private void WriteEnumerable(IEnumerable enumerable)
            {
                _writer.Write("[");

                var first = true;
                var count = MaxElementsCount;
                foreach (var item in enumerable)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        _writer.Write(",");
                    }

                    Write(item, null);
                    
                    // The decrement comes after writing: count starts at 255 and reaches zero
                    // right after the 255th item.
                    if (--count == 0)
                    {
                        break;
                    }
                }
                _writer.Write("]");
            }

            private void WriteName(string name)
            {
                if (name != null)
                {
                    // Names are written verbatim, without escaping quotes.
                    _writer.Write("\"" + name + "\":");
                }
            }
        }
    }
}
