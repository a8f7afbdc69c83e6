using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.NetStandard.Json
{
    /// <summary>
    ///     <see cref="IJsonModificationBuilder"/> implementation based on Newtonsoft JSON deserialization.
    /// </summary>
    public sealed class JsonModificationBuilder : IJsonModificationBuilder
    {
        /// <summary>
        /// Starting with a no-op delegate means ApplyModifications can always invoke the chain,
        /// even when nothing was added.
        /// </summary>
        private Action<JObject> _modifiers = json => { };


        /// <summary>
        ///     Adds custom modification to JSON object on specified path.
        /// </summary>
        /// <param name="modifier"> Action modifying <see cref="JObject"/>. </param>
        /// <param name="jsonPath"> JSON path. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public IJsonModificationBuilder Add(Action<JObject> modifier, IEnumerable<string> jsonPath)
        {
            if (jsonPath == null)
                throw new ArgumentNullException(nameof(jsonPath));
            if (modifier == null)
                throw new ArgumentNullException(nameof(modifier));

            // Modifiers chain as a multicast delegate and run in the order they were added. The
            // jsonPath reference is kept, not a copy, and it is enumerated again on every apply.
            // Later changes to the caller's sequence are therefore seen when the modifiers run.
            _modifiers += json =>
            {
                JObject currentPath = json;
                foreach (string pathSegment in jsonPath)
                {
                    // A missing segment is created as an empty object, so a path such as ["a",
                    // "b"] on {} yields {"a":{"b":{}}} before the modifier runs.
                    if (!currentPath.TryGetValue(pathSegment, out JToken val))
                    {
                        val = new JObject();
                        currentPath[pathSegment] = val;
                    }

                    // An existing non-object value at a segment, such as an array or a number,
                    // stops the walk with an exception. Levels created earlier in this walk, and
                    // changes made by modifiers that already ran, stay in the JSON, because there
                    // is no rollback.
                    if (val is JObject childObject)
                        currentPath = childObject;
                    else
                        throw new InvalidOperationException();
                }

                // An empty path passes the root object itself to the modifier.
                modifier(currentPath);
            };

            return this;
        }

        /// <summary>
        ///     Applies updates stored in builder to provided <see cref="JObject"/>.
        /// </summary>
        /// <param name="json"> Target json. </param>
        public void ApplyModifications(JObject json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));
            // Any exception from a modifier stops the rest of the chain. Whatever ran before it
            // has already changed the target.
            _modifiers(json);
        }
    }

    /// <summary>
    ///     Extension methods for <see cref="IJsonModificationBuilder"/> interface.
    /// </summary>
    public static class JsonModificationBuilderExtensions
    {
        /// <summary>
        ///     Adds custom modification to JSON object on specified path.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="modifier"> Action modifying <see cref="JObject"/>. </param>
        /// <param name="jsonPath"> JSON path. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder Add(this IJsonModificationBuilder builder, Action<JObject> modifier, params string[] jsonPath) =>
            builder.Add(modifier, jsonPath);

        /// <summary>
        ///     Sets property of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, int value, params string[] jsonPath) =>
            UpdateValue(builder, value, (IEnumerable<string>)jsonPath);

        /// <summary>
        ///     Sets string of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, string value, params string[] jsonPath) =>
            UpdateValue(builder, value, (IEnumerable<string>)jsonPath);

        /// <summary>
        ///     Sets value of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, int value, IEnumerable<string> jsonPath) =>
            UpdateValue(builder, (obj, name) => obj[name] = value, jsonPath);

        /// <summary>
        ///     Sets string of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, string value, IEnumerable<string> jsonPath) =>
            UpdateValue(builder, (obj, name) => obj[name] = value, jsonPath);

        /// <summary>
        ///     Sets value of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValueWithPath(this IJsonModificationBuilder builder, string value, string jsonPath) =>
            UpdateValueWithPath(builder, (obj, name) => obj[name] = value, jsonPath);

        /// <summary>
        ///     Sets value of given <see cref="JObject"/> to provided value.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="value"> Property value. </param>
        /// <param name="jsonPath"> JSON path.</param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValueWithPath(this IJsonModificationBuilder builder, int value, string jsonPath) =>
            UpdateValueWithPath(builder, (obj, name) => obj[name] = value, jsonPath);

        /// <summary>
        ///     Modifies property value of given <see cref="JObject"/> using provided action.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="propertyOwnerModifier"> Modification action. </param>
        /// <param name="jsonPath"> JSON path with property name. </param>
        /// <param name="pathSeparator"> Path segment separator. Default value is ':'. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValueWithPath(this IJsonModificationBuilder builder, Action<JObject, string> propertyOwnerModifier, string jsonPath, char pathSeparator = ':')
        {
            // A null, empty or whitespace-only path is rejected here. A path made only of
            // separators still gets through, yields no segments, and fails later at apply time.
            if (string.IsNullOrWhiteSpace(jsonPath))
                throw new ArgumentException(nameof(jsonPath));

            // Empty entries are removed before trimming. So "a::b" gives ["a","b"], but "a: :b"
            // gives ["a","","b"], and the empty segment becomes a property named "".
            return UpdateValue(builder, propertyOwnerModifier,
                jsonPath.Split(new[] { pathSeparator }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()));
        }
        /// <summary>
        ///     Modifies property value of given <see cref="JObject"/> using provided action.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="propertyOwnerModifier"> Modification action. </param>
        /// <param name="jsonPath"> JSON path with property name. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, Action<JObject, string> propertyOwnerModifier, params string[] jsonPath) =>
            UpdateValue(builder, propertyOwnerModifier, (IEnumerable<string>)jsonPath);

        /// <summary>
        ///     Modifies property value of given <see cref="JObject"/> using provided action.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="propertyOwnerModifier"> Modification action. </param>
        /// <param name="jsonPath"> JSON path with property name. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        public static IJsonModificationBuilder UpdateValue(this IJsonModificationBuilder builder, Action<JObject, string> propertyOwnerModifier, IEnumerable<string> jsonPath)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));
            if (jsonPath == null)
                throw new ArgumentNullException(nameof(jsonPath));
            if (propertyOwnerModifier == null)
                throw new ArgumentNullException(nameof(propertyOwnerModifier));

            // The path is materialized once, so Count and Last work on a fixed list and a lazy
            // sequence is not enumerated more than once.
            IReadOnlyCollection<string> path = jsonPath as IReadOnlyCollection<string> ?? jsonPath.ToList();
            // The last segment is the property name and the rest is the owner's path. For example,
            // ["a","b","c"] sets property "c" on the object at a.b. Last runs only when the
            // modifier is applied, so an empty path throws then, not here. Take with a count of -1
            // yields nothing.
            builder.Add(json => propertyOwnerModifier(json, path.Last()), path.Take(path.Count - 1));
            return builder;
        }

        /// <summary>
        ///     Applies queued modifications to given json and saves result to given JSON file.
        /// </summary>
        /// <param name="builder"> JSON modification builder. </param>
        /// <param name="json"> JSON object that will be modified. </param>
        /// <param name="filePath"> Output JSON file path. </param>
        public static void ApplyAndSave(this IJsonModificationBuilder builder, JObject json, string filePath)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));
            if (json == null)
                throw new ArgumentNullException(nameof(json));
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException(nameof(filePath));

            // Modifications change the passed object in place before it is written, so the
            // caller's JObject reflects the saved content.
            builder.ApplyModifications(json);
            // The whole file is overwritten with indented JSON. Any original formatting or
            // comments in an existing file are not kept.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(json, Formatting.Indented));
        }
    }

    /// <summary>
    ///     Utility methods for modification of JSON files.
    /// </summary>
    public static class JsonModificationUtils
    {
        /// <summary>
        ///     Parses JSON file on provided <paramref name="filePath"/>, modifies it using provided <paramref name="modifications"/> 
        ///      and saves result to the same file.
        /// </summary>
        /// <param name="filePath"> Target json file. </param>
        /// <param name="modifications"> Action with json modifications. </param>
        public static void ModifyJsonFile(string filePath, Action<IJsonModificationBuilder> modifications)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException(nameof(filePath));
            if (modifications == null)
                throw new ArgumentNullException(nameof(modifications));

            // All modifications are queued before the file is read, so an exception thrown while
            // building leaves the file untouched.
            var builder = new JsonModificationBuilder();
            modifications(builder);

            // The root of the file must be a JSON object. The result is then written back to the
            // same path it was read from.
            JObject json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(filePath));
            builder.ApplyAndSave(json, filePath);
        }
    }
}
