/*
 * Reads translation XML for a culture from a base directory and looks up translated values by key,
 * with an optional list of dynamic values.
 */
namespace Dratavo.IoT.ManagementServer.Services;

public interface ITranslationService
{
    public bool ReadTranslationXML(string cultureName, string baseDirectory);

    public bool TryGetTranslatedValue(string key, out string value, List<string> dynamicValues = null);
}
