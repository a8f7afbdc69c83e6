namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    public static class PADefinitionHelper
    {
        /// <summary>
        /// Update a single definition section.
        /// </summary>
        /// <typeparam name="T">Definition type</typeparam>
        /// <param name="existingDefinitions">Existing set of definitions</param>
        /// <param name="newDefinitions">Set of definitions to update</param>
        /// <returns>Updated set of definitions</returns>
        public static Dictionary<string, T> UpdateDefinition<T>(Dictionary<string, T> existingDefinitions,
            Dictionary<string, T> newDefinitions)
        {
            // Entries in the new set overwrite existing ones with the same key; the existing
            // dictionary is changed in place and returned.
            foreach (var ndef in newDefinitions)
            {
                existingDefinitions[ndef.Key] = ndef.Value;
            }

            return existingDefinitions;
        }

        /// <summary>
        /// Update class properties.
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="existingAPI">Existing API to be updated</param>
        /// <param name="newAPI">New version of the API</param>
        /// <returns>Updated object with new values</returns>
        public static object UpdateClassProperties<T>(T existingAPI, T newAPI)
        {
            // Uses the runtime type of the new object, so both objects must share that type or
            // GetProperty may return null.
            foreach (var property in newAPI.GetType().GetProperties())
            {
                // If the new value isn't null update the original. Only applies to Classes.
                if (property.GetValue(newAPI) is not null and var value && property.GetSetMethod() != null)
                {
                    existingAPI.GetType().GetProperty(property.Name).SetValue(existingAPI, value);
                }
            }

            return existingAPI;
        }

        /// <summary>
        /// Using DataContractSerialization it serialize and save to desired file path
        /// </summary>
        /// <param name="definition">Object needs to be serialize and save</param>
        /// <param name="path">File path to save</param>
        /// <returns>true if successful or false if exception is raised where the exception message will be shown in the output</returns>
        public static bool WritePaDef(object definition, string path)
        {
            try
            {
                // Writes a plain declaration without the encoding attribute; the written file is
                // still UTF-8 from WriteAllText.
                var text = SerializationHelper.Serialize(definition).Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>","<?xml version=\"1.0\"?>");
                File.WriteAllText(path, text);
                Console.Out.WriteLine("SUCCESS writing " + path);

                return true;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("ERROR writing " + path + "\n" + e.Message);
                return false;
            }
        }
    }
}
