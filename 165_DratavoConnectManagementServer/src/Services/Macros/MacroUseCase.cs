/*
 * Parses one placeholder, including its separators, into a macro id and an optional default value.
 */
namespace Dratavo.Connect.ManagementServer.Services.Macros;

public class MacroUseCase 
{
    #region Properties
    public string MacroId { get; private set; }

    public string PlaceholderText { get; private set; }

    public bool HasDefaultValue { get; private set; }

    public string DefaultValue { get; private set; }
    #endregion


    #region Constructors
    public MacroUseCase(string macroPlaceHolder)
    {
        SetMacroTemplate(macroPlaceHolder);
    }
    #endregion

    private void SetMacroTemplate(string macroPlaceHolder)
    {
        PlaceholderText = macroPlaceHolder;

        if (!string.IsNullOrEmpty(macroPlaceHolder) && macroPlaceHolder.Length >= 2)
        {
            // Drops the first and last character, so "%Name%" gives "Name"; shorter placeholders
            // leave MacroId null.
            string contentWithinMacro = macroPlaceHolder.Substring(1, macroPlaceHolder.Length - 2);            
            // Only the first "?" splits; the id before it is trimmed, while an id without "?" is
            // kept untrimmed, and escaped markers in the default are turned back into plain
            // markers.
            int separatorIndex = contentWithinMacro.IndexOf("?");
            if (separatorIndex >= 0)
            {
                MacroId = contentWithinMacro.Substring(0, separatorIndex).Trim();
                HasDefaultValue = true;
                DefaultValue = contentWithinMacro.Substring(separatorIndex + MacrosConstants.DefaultValueSeparatorLength).Replace(MacrosConstants.MacroTemplateMarkerEscapedString, MacrosConstants.MacroTemplateMarkerString);
            }
            else
            {
                MacroId = contentWithinMacro;
            }
        }

        if (HasDefaultValue == false)
        {
            DefaultValue = null;
        }
    }
}
