/*
 * Splits a template string once into literal parts and macro placeholders, then substitutes
 * resolved values on each resolve call. The constructor scans for separator pairs and looks up
 * each enclosed id in the supplied macro collection; placeholders with unknown ids are kept as
 * plain text. MacroUseCase parses each pair into an id and an optional default. ResolveMacrosAsync
 * stores each macro's value on its part, setting the resolving context's UseCase before each call.
 * BuildResult joins the parts, falling back to the default value or the original placeholder text
 * when a macro yields null.
 */
using Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    internal class MacroTemplateString
    {
        /// <summary>
        /// Searched for with OrdinalIgnoreCase; the closing search starts one character after an
        /// opener, so the scan treats it as one character long.
        /// </summary>
        private string macroSeparator;
        private IMacrosCollection allKnownMacros;

        /// <summary>
        /// Becomes true once any placeholder matches a known macro; strings with only literals
        /// leave it false.
        /// </summary>
        public bool HasMacros { get; private set; }

        public IReadOnlyList<IStringPart> StringParts => stringParts;
        /// <summary>
        /// Literal and macro parts in source order; BuildResult concatenates them in this order.
        /// </summary>
        private List<StringPart> stringParts = new List<StringPart>();

        public MacroTemplateString(
            string stringWithMacros,
            IMacrosCollection allKnownMacros,
            string macroSeparator)
        {
            this.macroSeparator = macroSeparator;
            this.allKnownMacros = allKnownMacros;

            HasMacros = false;

            // beginSubstring marks the start of text not yet emitted as a part; referenceBegin is
            // the position of the next opening separator.
            int beginSubstring = 0;
            int endSubstring = -1;
            int referenceBegin = stringWithMacros.IndexOf(this.macroSeparator, System.StringComparison.OrdinalIgnoreCase);

            do
            {
                // No separator remains, so the tail becomes one literal part unless the scan
                // already reached the end.
                if (referenceBegin < 0)
                {
                    if (beginSubstring == stringWithMacros.Length)
                    {
                        break;
                    }

                    stringParts.Add(new StringPart(stringWithMacros.Substring(beginSubstring)));
                    break;
                }

                // Text between the previous part and this opener becomes a literal part; adjacent
                // placeholders produce none.
                if (beginSubstring != referenceBegin)
                {
                    stringParts.Add(new StringPart(stringWithMacros.Substring(beginSubstring, referenceBegin - beginSubstring)));
                }

                endSubstring = referenceBegin + 1;

                bool consequtiveSeparatorsFound;
                // Finds the closing separator. When it is followed by two '%' characters and lies
                // far enough from the end, the scan skips MacroTemplateMarkerEscapedStringLength
                // characters and searches again, so that sequence stays inside the placeholder for
                // MacroUseCase to unescape.
                do
                {
                    consequtiveSeparatorsFound = false;
                    endSubstring = stringWithMacros.IndexOf(this.macroSeparator, endSubstring, System.StringComparison.OrdinalIgnoreCase);
                    if (endSubstring > 0)
                    {
                        if (endSubstring + MacrosConstants.MacroTemplateMarkerEscapedStringLength < stringWithMacros.Length &&
                            stringWithMacros[endSubstring + 1] == '%' &&
                            stringWithMacros[endSubstring + 2] == '%')
                        {
                            endSubstring += MacrosConstants.MacroTemplateMarkerEscapedStringLength;
                            consequtiveSeparatorsFound = true;
                        }
                    }
                }
                while (consequtiveSeparatorsFound);

                // An opener with no closing separator keeps everything from it to the end as
                // literal text.
                if (endSubstring < 0)
                {
                    if (beginSubstring == stringWithMacros.Length)
                    {
                        break;
                    }

                    stringParts.Add(new StringPart(stringWithMacros.Substring(referenceBegin)));
                    break;
                }

                // The reference includes both separators, e.g. "%ID%", which is the form
                // MacroUseCase expects.
                var referenceString = stringWithMacros.Substring(referenceBegin, endSubstring - referenceBegin + 1);

                var useCase = new MacroUseCase(referenceString);
                var macroImplementation = GetMacroById(useCase.MacroId);
                if (macroImplementation != null)
                {
                    stringParts.Add(new StringPart(referenceString, macroImplementation, useCase));
                    HasMacros = true;
                }
                else
                {
                    // For an unknown id, the text up to but not including the closing separator is
                    // emitted, and the scan steps back one so that separator is searched again as
                    // the next opener. For "50% off %ID%" the pair "% off %" is unknown, giving
                    // literal "% off ", and the scan restarts at index 8 to find "%ID%".
                    stringParts.Add(new StringPart(referenceString.Substring(0, referenceString.Length - 1)));
                    endSubstring--;
                }

                beginSubstring = endSubstring + 1;
                referenceBegin = stringWithMacros.IndexOf(this.macroSeparator, endSubstring + 1, System.StringComparison.OrdinalIgnoreCase);
            }
            while (endSubstring < stringWithMacros.Length);
        }

        /// <summary>
        /// Values are cached by MacroId within one call, so a repeated macro is resolved once and
        /// every occurrence gets the same value; a counter advances once for two "%N%"
        /// placeholders. Each part is cleared before reuse, and the token is checked before each
        /// part.
        /// </summary>
        public async Task<string> ResolveMacrosAsync(MacroResolvingContext resolvingContext, CancellationToken cancellationToken)
        {
            Dictionary<string, string> resolvedMacros = new Dictionary<string, string>();

            foreach (var part in stringParts)
            {
                cancellationToken.ThrowIfCancellationRequested();

                part.MacroValue = null;

                if (part.Macro != null)
                {
                    // Macros such as PropertyBasedGenericMacro read the placeholder through the
                    // context, so UseCase is set before each resolve and cleared after the loop.
                    resolvingContext.UseCase = part.UseCase;

                    if (!resolvedMacros.TryGetValue(part.UseCase.MacroId, out string macroValue))
                    {
                        macroValue = await part.Macro.ResolveValueAsync(resolvingContext);
                        resolvedMacros[part.UseCase.MacroId] = macroValue;
                    }

                    part.MacroValue = macroValue;
                }
            }

            resolvingContext.UseCase = null;

            return BuildResult();
        }

        private string BuildResult()
        {
            var stringParts = this.stringParts
                .Select(x => GetStringPartValue(x));

            return string.Join("", stringParts);
        }

        /// <summary>
        /// A null macro value falls back to the placeholder's default if it has one, else to the
        /// placeholder text; an empty string counts as a real value.
        /// </summary>
        private string GetStringPartValue(StringPart part)
        {
            if (part.Macro == null)
            {
                return part.OriginalString;
            }

            string result = part.MacroValue;
            if (result == null)
            {
                if (!part.UseCase.HasDefaultValue)
                {
                    return part.OriginalString;
                }

                result = part.UseCase.DefaultValue;
            }

            return result;
        }

        /// <summary>
        /// Empty ids, as from "%%", return null without querying the collection, so such pairs stay
        /// literal.
        /// </summary>
        private Macro GetMacroById(string macroKey)
        {
            if (string.IsNullOrEmpty(macroKey))
            {
                return null;
            }

            return allKnownMacros.GetMacroById(macroKey);
        }

        /// <summary>
        /// MacroValue is rewritten by each ResolveMacrosAsync call; literal parts have a null Macro
        /// and UseCase.
        /// </summary>
        private class StringPart : IStringPart
        {
            public string MacroValue;

            public string OriginalString;
            public Macro Macro { get; }
            public MacroUseCase UseCase { get; }

            public StringPart(string originalString)
            {
                OriginalString = originalString;
            }

            public StringPart(string originalString, Macro macro, MacroUseCase useCase)
            {
                OriginalString = originalString;
                Macro = macro;
                UseCase = useCase;
            }
        }
    }
}
