/*
 * Adds typed parameters to an ICommand, each overload forwarding to command.Parameters.Add and
 * returning the command so calls can chain. AddParameters reflects over an object's public
 * properties and adds one parameter per property, named after it, through a lookup table of
 * per-type delegates. Only the types in that table work with AddParameters, and the Guid overload
 * is the only one that passes an explicit SqlDbType.
 */
using Dratavo.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Dratavo.TelnoNex.Persistence
{
    public static class SqlClientExtensions
    {
        /// <summary>
        /// Keyed by the property's exact declared type; each delegate casts the boxed value back so
        /// the matching typed overload is chosen at compile time, and the nullable entries receive
        /// null for a property holding no value.
        /// </summary>
        private static readonly Dictionary<Type, Action<ICommand, string, object>> SupportedTypes = new Dictionary<Type, Action<ICommand, string, object>>
        {
            { typeof(string), (command, name, value) => command.AddParameter(name, (string)value) },
            { typeof(int), (command, name, value) => command.AddParameter(name, (int)value) },
            { typeof(int?), (command, name, value) => command.AddParameter(name, (int?)value) },
            { typeof(bool), (command, name, value) => command.AddParameter(name, (bool)value) },
            { typeof(byte[]), (command, name, value) => command.AddParameter(name, (byte[])value) },
            { typeof(DateTime), (command, name, value) => command.AddParameter(name, (DateTime)value) },
            { typeof(DateTime?), (command, name, value) => command.AddParameter(name, (DateTime?)value) }
        };

        public static ICommand AddParameters(this ICommand command, object instance)
        {
            // GetType gives the runtime type, so properties declared on a derived class are
            // included; a null instance throws here.
            var type = instance.GetType();

            // Every public property is added; one whose type is missing from SupportedTypes, such
            // as long or Guid, makes the lookup throw KeyNotFoundException.
            foreach (var property in type.GetProperties())
            {
                command.AddParameter(instance, property);
            }

            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, int value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, bool value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, int? value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        /// <summary>
        /// Adds an output parameter, returning its value.
        /// </summary>
        public static ICommand AddParameter(this ICommand command, string name, out Ref<int> value)
        {
            // The output value is handed back through value, and the caller reads it after
            // executing the command, as DataKeyCollection.Create does.
            command.Parameters.Add(name, out value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, byte[] value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, DateTime value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, DateTime? value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        public static ICommand AddParameter(this ICommand command, string name, string value)
        {
            command.Parameters.Add(name, value);
            return command;
        }

        private static void AddParameter(this ICommand command, object instance, PropertyInfo property)
        {
            // Lookup is by exact type: a property declared as object or as an enum finds no entry,
            // even when its value has a supported type.
            var action = SupportedTypes[property.PropertyType];
            action.Invoke(command, property.Name, property.GetValue(instance));
        }

        public static ICommand AddParameter(this ICommand command, string name, Guid value)
        {
            // Guid values are sent with SqlDbType.UniqueIdentifier set explicitly.
            command.Parameters.Add(name, value, SqlDbType.UniqueIdentifier);
            return command;
        }
    }
}
