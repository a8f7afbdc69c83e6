/*
 * Holds a size-capped list of File entries that can be used from several threads. Adding, removing
 * and reading all take the same lock, so the list is never seen mid-change.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato
{
    public class DirectoryDetails
    {
        private readonly object _gate = new object();

        /// <summary>
        /// Private field that is still serialized as "files", so the list round-trips through JSON
        /// without a public setter.
        /// </summary>
        [JsonInclude, JsonPropertyName("files")]
        private List<File> _files = new List<File>();

        /// <summary>
        /// Static, so one cap applies to every directory. Lowering it does not trim existing
        /// entries: with 5 files and the cap set to 3, AddFile returns false until removals bring
        /// the count below 3.
        /// </summary>
        public static int DirectorySizeCap { get; set; } = 5;

        public bool AddFile(File file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            lock (_gate)
            {
                if (_files.Count >= DirectorySizeCap) return false;
                _files.Add(file);
                return true;
            }
        }

        public bool RemoveFile(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // Removes every entry whose Path matches, so duplicates go together; returns false
            // when nothing matched.
            lock (_gate) { return _files.RemoveAll(f => f.Path == path) > 0; }
        }

        public IReadOnlyList<File> GetFiles()
        {
            // Returns a copied array, so callers can enumerate it while other threads add or
            // remove files.
            lock (_gate) { return _files.ToArray(); }
        }
    }
}
