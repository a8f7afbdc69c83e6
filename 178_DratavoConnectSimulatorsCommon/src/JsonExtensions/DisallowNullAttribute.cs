/*
 * Marks a property or field whose JSON value must never be null. The serializer calls
 * CreateConverter, which builds a converter for that member's type.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.JsonExtensions
{
    /// <summary>
    /// Disallow Null Attribute to disallow NULL value explicitly
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DisallowNullAttribute : JsonConverterAttribute
    {
        private readonly string _memberName;
        public DisallowNullAttribute(string memberName)
        {
            _memberName = memberName;
        }
        /// <summary>
        /// Closes the generic converter over the member's type by reflection and passes the member
        /// name on. For example, a string property gets DisallowNullConverter&lt;string&gt;, and
        /// its error messages name that member.
        /// </summary>
        public override JsonConverter? CreateConverter(Type typeToConvert) => (JsonConverter)Activator.CreateInstance(
												typeof(DisallowNullConverter<>).MakeGenericType(typeToConvert),
                                                _memberName);
    }
}
