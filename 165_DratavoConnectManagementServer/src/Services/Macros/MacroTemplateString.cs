/*
 * Splits a template string into literal parts and macro placeholders once, then on each resolve
 * fills the placeholders and joins all parts back in order. The constructor scans for pairs of the
 * given separator; a pair whose inner id names a macro in the supplied collection becomes a macro
 * part, and anything else stays literal text. ResolveMacrosAsync stores each macro's value on its
 * part and BuildResult reads those stored values, so the parts carry state from one step to the
 * next.
 */
namespace Dratavo.Connect.ManagementServer.Services.Macros;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

internal class MacroTemplateString
{
    #region Properties
    public bool HasMacros { get; private set; }
    public IReadOnlyList<IStringPart> StringParts => stringParts;
    #endregion

    #region Inner Classes
    /// <summary>
    /// One segment of the template: literal text when Macro is null, otherwise a recognized
    /// placeholder with its parsed use case and, after resolving, its value.
    /// </summary>
    private class StringPart : IStringPart
    {
        #region Properties
        public Macro Macro { get; }

        public MacroUseCase UseCase { get; }

        public string MacroValue;
        public string OriginalString;
        #endregion

        #region Constructors
        public StringPart(string originalString)
        {
            this.OriginalString = originalString;
        }
        public StringPart(string originalString, Macro macro, MacroUseCase useCase)
        {
            this.OriginalString = originalString;
            this.Macro = macro;
            this.UseCase = useCase;
        }
        #endregion
    }
    #endregion

    #region Fields
    private string macroSeparator;
    private IMacrosCollection allKnownMacros = null;

    private List<StringPart> stringParts = new List<StringPart>();
    #endregion

    #region Constructors
    public MacroTemplateString(string stringWithMacros, IMacrosCollection allKnownMacros, string macroSeparator)
    {
        this.macroSeparator = macroSeparator;
        this.allKnownMacros = allKnownMacros;            
        HasMacros = false;

        int stringMarker = 0;
        int endMacroIndex = -1;
        // Separator matches use ordinal ignore-case comparison.
        int startMacroIndex = stringWithMacros.IndexOf(this.macroSeparator, StringComparison.OrdinalIgnoreCase);

        // With separator "%" and a known macro X, "a%X%b" gives literal "a", then the closing "%"
        // found at index 3 makes placeholder "%X%", then stringMarker becomes 4 and no further
        // separator is found, so "b" is added as the last literal.
        do
        {
            if (startMacroIndex < 0)
            {
                // Nothing is left after the last placeholder, so no empty literal part is added.
                if (stringMarker == stringWithMacros.Length)
                {
                    break;
                }

                stringParts.Add(new StringPart(stringWithMacros.Substring(stringMarker)));
                return;
            }

            if (stringMarker != startMacroIndex)
            {
                stringParts.Add(new StringPart(stringWithMacros.Substring(stringMarker, startMacroIndex - stringMarker)));
            }

            // The search for the closing separator starts one character after the opening one.
            endMacroIndex = startMacroIndex + 1;
            bool anotherIterationRequired = false;
            do
            {
                anotherIterationRequired = false;
                endMacroIndex = stringWithMacros.IndexOf(this.macroSeparator, endMacroIndex, StringComparison.OrdinalIgnoreCase);
                // A closing separator followed by two '%' characters is treated as escaped; the
                // search skips ahead by the escaped-marker length and looks again.
                if ((endMacroIndex > 0) && (endMacroIndex + MacrosConstants.MacroTemplateMarkerEscapedStringLength < stringWithMacros.Length) && (stringWithMacros[endMacroIndex + 1] == '%') && (stringWithMacros[endMacroIndex + 2] == '%'))
                {
                    endMacroIndex += MacrosConstants.MacroTemplateMarkerEscapedStringLength;
                    anotherIterationRequired = true;
                }
            }
            while (anotherIterationRequired);

            // No closing separator: everything from the opening separator to the end stays
            // literal.
            if (endMacroIndex < 0)
            {
                if (stringMarker == stringWithMacros.Length)
                {
                    break;
                }

                stringParts.Add(new StringPart(stringWithMacros.Substring(startMacroIndex)));
                return;
            }

            string macroPlaceholder = stringWithMacros.Substring(startMacroIndex, endMacroIndex - startMacroIndex + 1);
            MacroUseCase macroUseCase = new MacroUseCase(macroPlaceholder);
            // An empty inner id, as from two adjacent separators, yields no macro.
            Macro macro = GetMacroById(macroUseCase.MacroId);

            if (macro != null)
            {
                stringParts.Add(new StringPart(macroPlaceholder, macro, macroUseCase));
                HasMacros = true;
            }
            else
            {
                // Unknown id: the text up to but not including the closing separator becomes
                // literal, and stepping endMacroIndex back lets that closing separator open the
                // next candidate, so with a known X, "%Y%X%" still yields literal "%Y" plus a
                // macro part for X.
                stringParts.Add(new StringPart(macroPlaceholder.Substring(0, macroPlaceholder.Length - 1)));
                endMacroIndex--;
            }

            stringMarker = endMacroIndex + 1;
            startMacroIndex = stringWithMacros.IndexOf(this.macroSeparator, endMacroIndex + 1, StringComparison.OrdinalIgnoreCase);
        }
        while (endMacroIndex < stringWithMacros.Length);
    }
    #endregion

    public async Task<string> ResolveMacrosAsync(MacroResolvingContext resolvingContext, CancellationToken cancellationToken)
    {
        // Per-call cache keyed by MacroId, so a macro used twice in one template is resolved once;
        // for a counter macro both places get the same number.
        Dictionary<string, string> resolvedMacros = new Dictionary<string, string>();
        foreach (StringPart part in stringParts)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Cleared first so a value from an earlier resolve never survives into this one.
            part.MacroValue = null;
            if (part.Macro != null)
            {
                // Macros read the use case from the context, so it is set before each resolution
                // and cleared once the loop ends.
                resolvingContext.UseCase = part.UseCase;

                if (!resolvedMacros.TryGetValue(part.UseCase.MacroId, out string value))
                {
                    value = await part.Macro.ResolveValueAsync(resolvingContext);
                    resolvedMacros[part.UseCase.MacroId] = value;
                }

                part.MacroValue = value;
            }
        }

        resolvingContext.UseCase = null;

        return BuildResult();
    }

    private string BuildResult()
    {
        var parts = stringParts.Select(x => GetStringPartValue(x));

        return string.Join("", parts);
    }

    /// <summary>
    /// A macro part whose value is null falls back to the default given after "?" if the
    /// placeholder had one, else to the placeholder text itself, so an unresolved macro appears
    /// unchanged in the result.
    /// </summary>
    private string GetStringPartValue(StringPart part)
    {
        if (part.Macro == null)
        {
            return part.OriginalString;
        }

        string value = part.MacroValue;
        if (value == null) {
            if (!part.UseCase.HasDefaultValue)
            {
                return part.OriginalString;
            }
            
            value = part.UseCase.DefaultValue;
        }

        return value;
    }

    private Macro GetMacroById(string macroKey)
    {
        if (string.IsNullOrEmpty(macroKey))
        {
            return null;
        }

        return allKnownMacros.GetMacroById(macroKey);
    }
}
