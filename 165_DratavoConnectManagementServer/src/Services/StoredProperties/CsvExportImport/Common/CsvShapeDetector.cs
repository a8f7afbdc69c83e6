namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common
{
    /// <summary>
    /// Detects whether leading row/s are the export title or column header.
    /// </summary>
    /// <param name="expectedTitle">Expected title of first row</param>
    /// <param name="expectedHeaders">Expected column header names</param>
    public class CsvShapeDetector(string expectedTitle, IReadOnlyList<string> expectedHeaders)
    {
        private LeadState state = LeadState.FirstRow;

        /// <summary>
        /// The state only moves forward: FirstRow, then AfterTitle, then Data. At most two leading
        /// rows can be skipped, and only at the start. Blank rows are skipped anywhere and never
        /// advance the state.
        /// </summary>
        public bool ShouldSkipLeadingRow(string[] row)
        {
            if (row == null || row.Length == 0 || (row.Length == 1 && string.IsNullOrWhiteSpace(row[0])))
            {
                return true;
            }

            switch (state)
            {
                case LeadState.FirstRow:
                    if (LooksLikeTitle(row))
                    {
                        state = LeadState.AfterTitle;
                        return true;
                    }
                    state = LeadState.Data;
                    // The first non-blank row, when it is not a title, can still be the header.
                    // After that, every row is treated as data.
                    return LooksLikeHeader(row);

                case LeadState.AfterTitle:
                    state = LeadState.Data;
                    return LooksLikeHeader(row);

                default:
                    return false;
            }
        }

        private bool LooksLikeTitle(string[] row)
        {
            if (row == null || row.Length == 0)
            {
                return false;
            }
            // The first cell only has to start with the title, so any text after it in that cell
            // is allowed. Comparison ignores case, spaces, underscores, hyphens and surrounding
            // quotes.
            if (!Normalize(row[0]).StartsWith(Normalize(expectedTitle)))
            {
                return false;
            }

            // Only check for first cell having the correct title. Only reason if there are multiple cells, that is unlikely to happen as the title is expected on one cell only.
            return row.Length == 1 || Enumerable.Skip(row, 1).All(string.IsNullOrEmpty);
        }

        private bool LooksLikeHeader(string[] row)
        {
            // Headers must match in number and order. Extra or reordered columns make the row
            // count as data.
            if (row.Length != expectedHeaders.Count)
            {
                return false;
            }
            for (int i = 0; i < row.Length; i++)
            {
                if (Normalize(row[i]) != Normalize(expectedHeaders[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For example, " Max_Value-1 " becomes "MAXVALUE1". Throws if value is null.
        /// </summary>
        private static string Normalize(string value)
            => value.Trim().Trim('"').Replace(" ", "").Replace("_", "").Replace("-", "").ToUpperInvariant();

        private enum LeadState
        {
            FirstRow,       // haven't classified the first row yet.
            AfterTitle,     // first row was the title, so the next row should be checks against headers
            Data            //first row was headers or data
        }
    }
}
