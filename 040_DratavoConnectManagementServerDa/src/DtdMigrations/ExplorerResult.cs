/*
 * Holds the five match flags set by DtdMigrationExplorer and turns them into one sentence naming
 * the areas that need repair.
 */
using System.Text;

namespace Dratavo.Connect.Common.DtdMigrations
{
    internal class ExplorerResult
    {
        public bool rules;

        public bool reports;

        public bool configs;

        public bool deviceProperties;

        public bool canvases;

        /// <summary>
        /// Joins the set flags in a fixed order and capitalizes only the first. For example, rules
        /// and reports give "Rules, reports need to be repaired", and no flags give an empty
        /// string.
        /// </summary>
        public string GetResult()
        {
            StringBuilder sb = new StringBuilder();

            if (rules)
            {
                sb.Append("Rules");
            }

            if (canvases)
            {
                sb.Append(sb.Length == 0 ? "Canvases" : ", canvases");
            }

            if (reports)
            {
                sb.Append(sb.Length == 0 ? "Reports" : ", reports");
            }

            if (configs)
            {
                sb.Append(sb.Length == 0 ? "Action configurations" : ", action configurations");
            }

            if (deviceProperties)
            {
                sb.Append(sb.Length == 0 ? "Device properties" : ", device properties");
            }

            sb.Append(sb.Length == 0 ? string.Empty : " need to be repaired");

            return sb.Length != 0 ? sb.ToString() : string.Empty;
        }
    }
}
