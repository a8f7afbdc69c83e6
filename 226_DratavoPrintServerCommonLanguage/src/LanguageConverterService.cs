/*
 * Finds language converter types in the DLL files of a configured folder, creates and initializes
 * one instance of each, and indexes it under every (source, target) language pair it declares.
 * InitAsync must run before TryGetFirstConverter can find anything; it hands each DLL in turn to
 * LoadConvertersAsync, which fills the shared Converters dictionary. Lookups match language names
 * case-insensitively and return the converter registered first for a pair. Dispose releases each
 * distinct converter once, and failures while loading or disposing are logged, not thrown.
 */
using System.Reflection;
using System.Runtime.Loader;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Represents a service that loads all language converters from dlls and provides finding converter for specific
/// src and target language.
/// </summary>
public class LanguageConverterService : ILanguageConverterService
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(typeof(LanguageConverterService));
    private bool _isDisposed;
    private readonly string _converterDir;

    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageConverterService" /> class.
    /// </summary>
    /// <param name="languageConverterConfig">The language converter configuration.</param>
    public LanguageConverterService(LanguageConverterConfig languageConverterConfig)
    {
        // The comparer makes keys such as ("ZPL", "PDF") and ("zpl", "pdf") refer to the same
        // entry, so converters that spell a language differently share one list.
        Converters = new Dictionary<(string srcLang, string targetLang), ICollection<ILanguageConverter>>(new CaseInsensitiveTupleKeyComparer());
        // A null config leaves the directory null; Directory.Exists then returns false, so
        // InitAsync logs an error and loads nothing.
        _converterDir = languageConverterConfig?.Path;
    }

    /// <summary>
    /// Represents a service for initializing the language converter.
    /// Loads all language converters from the converter dll folder.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task InitAsync()
    {
        try
        {
            if (!Directory.Exists(_converterDir))
            {
                Log.Error($"Cannot load language converters because path does not exist: {_converterDir}");
                return;
            }

            Log.Info($"Loading language converters from {_converterDir}");
            // Only DLLs directly in the folder are enumerated, and each is fully loaded before the
            // next, so list order within a pair follows file enumeration order.
            foreach (var path in Directory.EnumerateFiles(_converterDir, "*.dll"))
            {
                await LoadConvertersAsync(path);
            }
            // Converters.Count is the number of distinct language pairs, not the number of
            // converter instances.
            Log.Info($"Loaded {Converters.Count} language converters");
        }
        catch (Exception e)
        {
            Log.Error("Failed to initialize language converters", e);
        }
    }

    /// <inheritdoc />
    public bool TryGetFirstConverter(string srcLanguage, string targetLanguage, out ILanguageConverter converter)
    {
        converter = null;
        if (Converters.TryGetValue((srcLanguage, targetLanguage), out var converters))
        {
            // The first element is the converter added earliest for this pair during loading.
            converter = converters.FirstOrDefault();
        }

        return converter != null;
    }

    /// <summary>
    /// Disposes the service.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        // One instance can be registered under several target languages, so Distinct keeps it from
        // being disposed more than once.
        foreach (var converter in Converters.SelectMany(x => x.Value).Distinct())
        {
            // Catching per converter lets the remaining converters still be disposed after one
            // throws.
            try
            {
                converter.Dispose();
            }
            catch (Exception e)
            {
                Log.Error($"Exception when disposing language converter {converter.Name}", e);
            }
        }
        _isDisposed = true;
    }

    private Dictionary<(string srcLang, string targetLang), ICollection<ILanguageConverter>> Converters { get; }

    private async Task LoadConvertersAsync(string filePath)
    {
        try
        {
            // Each DLL gets its own load context named after the file, and LoadFromAssemblyPath
            // requires an absolute path, hence GetFullPath.
            var loadContext = new AssemblyLoadContext(Path.GetFileNameWithoutExtension(filePath));
            var assembly = loadContext.LoadFromAssemblyPath(Path.GetFullPath(filePath));
            // If GetTypes throws, the outer catch skips the whole DLL, while a failure for one
            // type below skips only that type.
            var converterTypes = assembly.GetTypes()
                .Where(t => typeof(ILanguageConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);

            foreach (var type in converterTypes)
            {
                try
                {
                    // CreateInstance needs a public parameterless constructor; without one it
                    // throws and the inner catch logs the type.
                    var instance = Activator.CreateInstance(type) as ILanguageConverter;
                    if (instance == null)
                    {
                        Log.Error($"Failed to instantiate language converter '{type.FullName}' from {filePath}");
                        continue;
                    }

                    Log.Info($"Initializing language converter {type.FullName}");
                    // A converter whose InitializeAsync returns false is never registered under
                    // any pair.
                    if (!await instance.InitializeAsync())
                    {
                        Log.Error($"Failed to initialize language converter {type.FullName}, it will not be loaded");
                        continue;
                    }

                    foreach (var targetLanguage in instance.TargetLanguages)
                    {
                        // Pairs whose source and target match case-insensitively are skipped, so a
                        // converter is never indexed as converting a language to itself.
                        if (!string.Equals(instance.SrcLanguage, targetLanguage, StringComparison.OrdinalIgnoreCase))
                        {
                            Converters.GetOrAdd((instance.SrcLanguage, targetLanguage), new List<ILanguageConverter>()).Add(instance);
                            Log.Info($"Loaded language converter '{type.FullName}' '{instance.Name}' [{instance.SrcLanguage} --> {targetLanguage}] from {filePath}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Exception when loading language converter {type.FullName} from dll {filePath}", e);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error($"Exception when loading language converter from dll {filePath}", e);
        }
    }

    private class CaseInsensitiveTupleKeyComparer : IEqualityComparer<(string, string)>
    {
        public bool Equals((string, string) x, (string, string) y) => string.Equals(x.Item1, y.Item1, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Item2, y.Item2, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Lowercasing both items gives keys that Equals treats as equal the same hash, keeping the
        /// dictionary lookups consistent with the case-insensitive comparison.
        /// </summary>
        public int GetHashCode((string, string) obj) => HashCode.Combine(obj.Item1.ToLower(), obj.Item2.ToLower());
    }
}
