namespace Dratavo.Connect.Common.HostAccess
{
    /// <summary>
    /// Small edits of text configuration files (sudoers.d, limits.conf, sysctl.conf).
    /// </summary>
    public static class FileEditing
    {
        /// <summary>
        /// Appends each line the file does not hold yet (compared trimmed), creating the file if
        /// needed. True when the file then holds every line, whether or not something was added;
        /// false when it could not be read or written.
        /// </summary>
        public static bool TryAppendLinesIfNotExist(string filePath, IEnumerable<string> lines)
        {
            try
            {
                var existing = File.Exists(filePath) ? File.ReadAllLines(filePath) : [];
                var present = new HashSet<string>(existing.Select(l => l.Trim()));
                var missing = lines.Where(l => present.Add(l.Trim())).ToList();
                if (missing.Count == 0)
                    return true;

                // Start on a new line when the file does not end with one.
                var prefix = existing.Length > 0 && !File.ReadAllText(filePath).EndsWith('\n') ? Environment.NewLine : string.Empty;
                File.AppendAllText(filePath, prefix + string.Join(Environment.NewLine, missing) + Environment.NewLine);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Serilog.Log.Error(ex, "Could not append lines to {FilePath}", filePath);
                return false;
            }
        }
    }
}
