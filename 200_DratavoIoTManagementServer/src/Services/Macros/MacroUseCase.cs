/*
 * Parses one placeholder, separators included, into a macro id and an optional default value.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacroUseCase
    {
        public string MacroId { get; private set; }
        public string PlaceholderText { get; private set; }
        public bool HasDefaultValue { get; private set; }
        public string DefaultValue { get; private set; }

        public MacroUseCase(string macroPlaceHolder)
        {
            SetMacroTemplate(macroPlaceHolder);
        }

        private void SetMacroTemplate(string macroPlaceHolder)
        {
            PlaceholderText = macroPlaceHolder;

            // The first and last characters are dropped as separators. Text before the first '?'
            // becomes the trimmed id, and text after the separator becomes the default with the
            // escaped marker unescaped. "% Name ?x%" gives id "Name" with a default; "%Name%"
            // gives the untrimmed id "Name". Null or one-character input leaves MacroId null.
            if (!string.IsNullOrEmpty(macroPlaceHolder) && macroPlaceHolder.Length >= 2)
            {
                var macroIdAndDefaultValue = macroPlaceHolder.Substring(1, macroPlaceHolder.Length - 2);
                var indexOfDefaultValueSeparator = macroIdAndDefaultValue.IndexOf("?");
                if (indexOfDefaultValueSeparator >= 0)
                {
                    MacroId = macroIdAndDefaultValue.Substring(0, indexOfDefaultValueSeparator).Trim();
                    HasDefaultValue = true;
                    DefaultValue = macroIdAndDefaultValue.Substring(indexOfDefaultValueSeparator + MacrosConstants.DefaultValueSeparatorLength).Replace(MacrosConstants.MacroTemplateMarkerEscapedString, MacrosConstants.MacroTemplateMarkerString);
                }
                else
                {  
                    MacroId = macroIdAndDefaultValue;
                }
            }

            if (HasDefaultValue == false)
            {
                DefaultValue = null;
            }
        }
    }
}
