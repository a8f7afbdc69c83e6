/*
 * Loads translation XML per culture and directory, and looks up keys Try-style, optionally with
 * dynamic values.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services
{
    public interface ITranslationService
    {
        bool ReadTranslationXML(string cultureName, string baseDirectory);
        bool TryGetTranslatedValue(string key, out string value, List<string> dynamicValues = null);
    }
}
