using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Simulators.Mqtt.Printers
{
    /// <summary>
    /// Represents the printer state as a JSON string
    /// </summary>
    public class MqttSerializer
    {
        /// <summary>
        /// Stored by the constructor but never read; serialization always works from the runtime
        /// type of the object passed in.
        /// </summary>
        private Type type;
        private StringWriter sw;
        private JsonTextWriter jw;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MqttSerializer(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Creates a JSON string from the printer state
        /// Add individual properties to the FirmwareState class to include their information when creating the JSON string
        /// For an example see brother ql8xx firmware class
        /// </summary>
        /// <param name="printerState">The printer state object</param>
        /// <returns></returns>
        public string SerializePrinterState(object printerState)
        {
            // A fresh writer pair per call, so one instance must not serialize from two threads at
            // once.
            sw = new StringWriter();
            jw = new JsonTextWriter(sw);

            try
            {
                jw.WriteStartObject();
                PropertyInfo[] properties = printerState.GetType().GetProperties();

                //Calls custom serializer for each property in the firmware state
                //Uses reflection to iterate over the lists of items
                if (properties.Length > 0)
                {
                    for (int i = 0; i < properties.Length; i++)
                    {
                        jw.WritePropertyName(properties[i].Name);
                        var value = properties[i].GetValue(printerState);
                        // A null top-level property is written as a JSON null.
                        if (value == null)
                        {
                            jw.WriteNull();
                            continue;
                        }
                        var type = value.GetType();
                        // Only a closed List<T> counts as an array; arrays, other collections and
                        // plain values all go through the object branch.
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            jw.WriteStartArray();
                            // Elements are boxed, so lists of value types are handled as well.
                            var valueAsList = ((System.Collections.IEnumerable)value).Cast<object>();
                            WriteListProperties(valueAsList);
                            jw.WriteEndArray();
                        }
                        else if (IsSimpleType(type))
                        {
                            jw.WriteValue(value);
                        }
                        else
                        {
                            jw.WriteStartObject();
                            WriteObjectProperties(value);
                            jw.WriteEndObject();
                        }
                    }
                }
                //Retains serialization of LabelRollState as a single object. Should only be called by brother ql800/810w
                else
                {
                    // Reached only when the state type has no public properties; its public fields
                    // are then written as flat name/value pairs.
                    FieldInfo[] fields = printerState.GetType().GetFields();
                    List<string> usedFields = new List<string>();
                    foreach (FieldInfo f in fields)
                    {
                        //write property names and values to JSON
                        if (!usedFields.Contains(f.Name) && f.GetValue(printerState) != null)
                        {
                            jw.WritePropertyName(f.Name);
                            jw.WriteValue(f.GetValue(printerState));
                            usedFields.Add(f.Name);
                        }
                    }
                }
                jw.WriteEndObject();
            }
            catch(Exception e)
            {
                // The message is logged and the exception is passed on to the caller.
                Log.Error("Exception: " + e.Message + " serializing printer state");
                throw;
            }

            //Return the JSON printer state as a string
            return sw.ToString();
        }

        /// <summary>
        /// Checks if the given object value is a list
        /// If so, write the members of the list as JSON objects or values
        /// </summary>
        /// <param name="list">List containing object members</param>
        private void WriteListProperties(List<string> list)
        {
            foreach(string value in list)
            {
                jw.WriteValue(value);
            }
        }

        /// <summary>
        /// Simple list elements are written as values; other elements become JSON objects.
        /// </summary>
        private void WriteListProperties(IEnumerable<object> list)
        {
            foreach (object obj in list)
            {
                if (IsSimpleType(obj.GetType()))
                {
                    jw.WriteValue(obj);
                    continue;
                }
                jw.WriteStartObject();
                WriteObjectProperties(obj);
                jw.WriteEndObject();
            }
        }

        private static bool IsSimpleType(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
                || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(Guid);
        }

        /// <summary>
        /// Checks if the given object value is a complex object that needs further serialization
        /// If so, recursively write the complex objects values as JSON objects, values, or lists
        /// </summary>
        /// <param name="obj">Object containing property values</param>
        private void WriteObjectProperties(object obj)
        {
            // Any indexer among these properties makes GetValue throw.
            PropertyInfo[] subProperties = obj.GetType().GetProperties();
            foreach (PropertyInfo p in subProperties)
            {
                var value = p.GetValue(obj);
                jw.WritePropertyName(p.Name);
                if (value != null)
                {
                    var valueType = value.GetType();
                    //Checks if the property is not a primitive type and therefore needs further serialization
                    //Primitive types being .NET Core corelib's Boolean, Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, IntPtr, UIntPtr, Single, and Double
                    if (!IsSimpleType(valueType))
                    {
                        if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            jw.WriteStartArray();
                            // Elements of any type are boxed and written one by one.
                            WriteListProperties(((System.Collections.IEnumerable)value).Cast<object>());
                            jw.WriteEndArray();
                        }
                        else
                        {
                            jw.WriteStartObject();
                            // Recursion has no depth limit, so a reference cycle overflows the
                            // stack.
                            WriteObjectProperties(value);
                            jw.WriteEndObject();
                        }
                    }
                    else
                        jw.WriteValue(value);
                }
                else
                {
                    jw.WriteNull();
                }
            }
        }
    }
}
