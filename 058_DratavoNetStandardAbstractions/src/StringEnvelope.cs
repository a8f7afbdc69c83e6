/*
 * Wraps a string in a reference type that can be built from text in three ways: the constructor,
 * an explicit cast and a TypeConverter. The attribute makes
 * TypeDescriptor.GetConverter(typeof(StringEnvelope)) return the nested converter. Code that
 * converts strings through it therefore gets a StringEnvelope. The wrapped Value cannot change
 * after construction and may be null.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System.ComponentModel;
    using System.Globalization;

    [TypeConverter(typeof(StringEnvelopeConverter))]
    public sealed class StringEnvelope
    {                                                                                                                  
        /// <summary>
        /// No validation: null and empty strings are both stored as given.
        /// </summary>
        public StringEnvelope(string value)                                                                          
        {                                                                                                           
            this.Value = value;                                                                                    
        }                                                                                                               
                                                                                                                    
        public string Value { get; }                                                                                
                                                                                                                    
        /// <summary>
        /// Explicit, so a string never becomes an envelope silently. (StringEnvelope)"abc" gives
        /// Value "abc", and a null string gives an envelope with a null Value rather than a null
        /// reference.
        /// </summary>
        public static explicit operator StringEnvelope(string text)                                                
        {                                                                                                           
            return new StringEnvelope(text);                                                                     
        }                                                                                                               
                                                                                                                       
        private sealed class StringEnvelopeConverter : StringConverter                                                           
        {                                                                                                                  
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)         
            {                                                                                                           
                // Any source value is accepted and turned into text with ToString. So 42 becomes
                // Value "42", and null becomes an envelope whose Value is null. Context and
                // culture are ignored.
                return new StringEnvelope(value?.ToString());                       
            }                                                                                                               
        }                                                                                                                  
    }                                                                                                                  
}
