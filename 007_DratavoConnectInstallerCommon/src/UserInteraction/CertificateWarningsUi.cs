/*
 * Turns certificate validation results into warning text for the installer. Both methods pick the
 * first non-null result that carries a warning; if there is none, they return false with null
 * outputs. Otherwise they return true with a generic message. Only a KeyStrengthInsufficient
 * warning gets specific text, taken from InstallerUiConstants.CertValidationWarningMap,
 * translated, and filled with the actual and expected key lengths.
 */
using Dratavo.Connect.Common.Certificate.Validation;

namespace Dratavo.Connect.Installer.Common.UserInteraction;

public static class CertificateWarningsUi
{
    public static bool TryGetWarningMessage(Func<string, string> translate, out string textFormatted, out string caption, params CertificateValidationResult[] validationResults)
    {
        // Results are searched in the order passed, so when several certificates carry warnings
        // only the first is reported; an empty array yields false.
        var validationResult = validationResults.FirstOrDefault(x => x != null && x.Warning != CertificateValidationWarning.None);
        if (validationResult == null || validationResult.Warning == CertificateValidationWarning.None)
        {
            textFormatted = null;
            caption = null;
            return false;
        }

        // These default strings are not passed through translate; only the text looked up in the
        // map is translated.
        textFormatted = "We detected issues with the provided certificate. Proceed?";
        caption = "Security warning";


        if (validationResult.Warning == CertificateValidationWarning.KeyStrengthInsufficient)
        {
            var (textToFormat, captionToTranslate, _) = InstallerUiConstants.CertValidationWarningMap[validationResult.Warning];
            textFormatted = string.Format(translate(textToFormat), validationResult.KeyLength, validationResult.ExpectedKeyLength);
            caption = translate(captionToTranslate);
        }

        return true;
    }

    public static bool TryGetTooltipMessage(Func<string, string> translate, out string textFormatted, params CertificateValidationResult[] validationResults)
    {
        var validationResult = validationResults.FirstOrDefault(x => x != null && x.Warning != CertificateValidationWarning.None);
        if (validationResult == null || validationResult.Warning == CertificateValidationWarning.None)
        {
            textFormatted = null;
            return false;
        }

        textFormatted = "We detected issues with the provided certificate.";

        if (validationResult.Warning == CertificateValidationWarning.KeyStrengthInsufficient)
        {
            // The tooltip uses the third string of the map entry, while the warning dialog above
            // uses the first two.
            var (_, _, stringToTranslate) = InstallerUiConstants.CertValidationWarningMap[validationResult.Warning];
            textFormatted = string.Format(translate(stringToTranslate), validationResult.KeyLength, validationResult.ExpectedKeyLength);
        }

        return true;
    }
}
