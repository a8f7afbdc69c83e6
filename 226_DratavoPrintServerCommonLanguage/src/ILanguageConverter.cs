using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Interface representing a language converter.
/// </summary>
public interface ILanguageConverter : IDisposable
{
    /// <summary>
    /// Gets the name of the language converter.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the version of the language converter.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// Gets the source language of a label that this converter can accept.
    /// </summary>
    string SrcLanguage { get; }

    /// <summary>
    /// Gets the set of target languages supported by a language converter.
    /// </summary>
    HashSet<string> TargetLanguages { get; }

    /// <summary>
    /// Initializes the language converter asynchronously.
    /// </summary>
    /// <returns>A task representing the asynchronous operation. The task result indicates whether the initialization was successful.</returns>
    Task<bool> InitializeAsync();

    /// <summary>
    /// Executes the language converter, converting the given label using the provided printers' info.
    /// </summary>
    /// <param name="label">The source label to convert.</param>
    /// <param name="printersInfo">The printer information to use during conversion.</param>
    /// <returns>A task representing the execution of the language converter, with a result containing the converted label.</returns>
    public Task<LanguageConvertResult> ExecuteAsync(IPrintLabel label, IPrintersInfo printersInfo);
}
