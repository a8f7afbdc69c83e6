namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Represents a service for finding converter implementations.
/// </summary>
public interface ILanguageConverterService: IDisposable
{
    /// <summary>
    /// Loads every converter library from the configured folder. Failures are logged, not thrown,
    /// and call it once: another call registers the same converters again.
    /// </summary>
    Task InitAsync();

    /// <summary>
    /// Gets the first converter implementation, null if none found.
    /// </summary>
    /// <param name="srcLanguage">The source language.</param>
    /// <param name="targetLanguage">The target language.</param>
    /// <param name="converter">The converter implementation.</param>
    /// <returns>A boolean value indicating if the converter was found.</returns>
    bool TryGetFirstConverter(string srcLanguage, string targetLanguage, out ILanguageConverter converter);
}
