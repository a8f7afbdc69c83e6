/*
 * Database entity for a canvas with its JSON content, metadata and model names, offering a
 * comma-joined string form of the model list and a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class Canvas : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? DeviceTypeId { get; set; }
        public string JsonBlob { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public int? CreatedByUserId { get; set; }
        public string UniqueId { get; set; }
        public List<string> ModelNames { get; set; }

        /// <summary>
        /// The getter turns null ModelNames into an empty string; the setter splits on commas and
        /// drops empty parts, so "a,,b" becomes [a, b], while null stays null.
        /// </summary>
        public string ModelNamesString
        {
            get => string.Join(",", ModelNames ?? new List<string>());
            set => ModelNames = value != null ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() : null;
        }

        public string Thumbnail { get; set; }
        public CanvasType CanvasType { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// MemberwiseClone copies field values, so the clone shares the same ModelNames list
        /// instance with the original.
        /// </summary>
        public Canvas Clone()
        {
            return (Canvas)MemberwiseClone();
        }
    }
}
