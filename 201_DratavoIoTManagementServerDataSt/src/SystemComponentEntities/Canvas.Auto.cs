/*
 * Stores a canvas record with its text fields, optional device type, JSON blob, timestamps and
 * model names; ModelNamesString maps the model list to and from a comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{

    public class Canvas : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public int? DeviceTypeId
        {
            get; set;
        }

        public string JsonBlob
        {
            get; set;
        }

        public DateTimeOffset CreatedDate
        {
            get; set;
        }

        public DateTimeOffset ModifiedDate
        {
            get; set;
        }

        public int? CreatedByUserId
        {
            get; set;
        }

        public string UniqueId
        {
            get; set;
        }

        public List<string> ModelNames
        {
            get; set;
        }

        public string Thumbnail
        {
            get; set;
        }

        public CanvasType CanvasType
        {
            get; set;
        }

        /// <summary>
        /// The getter joins with commas and returns an empty string when ModelNames is null; the
        /// setter splits on commas and drops empty parts, so "a,,b" becomes ["a","b"] and reads
        /// back as "a,b". A null value sets ModelNames to null.
        /// </summary>
        public string ModelNamesString
        {
            get
            {
                return string.Join(",", ModelNames ?? new List<string>());
            }
            set
            {
                ModelNames = value?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public bool Hidden
        {
            get; set;
        }

        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the clone and the original share the
        /// same ModelNames list.
        /// </summary>
        public Canvas Clone()
        {
            return this.MemberwiseClone() as Canvas;
        }

    }

}
