/*
 * Extends Newtonsoft.Json's default contract resolver so that each int, int?, string, bool, bool?
 * or FeatureToggle property gets the matching custom JSON converter. Properties of any other type
 * keep whatever the base resolver set up for them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System;
using System.Reflection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    public class CustomContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            // The type tests exclude each other, so at most one converter is assigned per
            // property; the plain and nullable forms of int and bool share one converter class.
            if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
            {
                prop.Converter = new JsonIntConverter();
            }
            if (prop.PropertyType == typeof(string))
            {
                prop.Converter = new JsonStringConverter();
            }
            if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
            {
                prop.Converter = new JsonBoolConverter();
            }
            if (prop.PropertyType == typeof(FeatureToggle))
            {
                prop.Converter = new JsonFeatureToggleConverter();
            }
            return prop;
        }
    }
}
