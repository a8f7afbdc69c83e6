/*
 * Carries a job header of six strings and a list of device items with four strings each. It writes
 * and reads the header strings first and then the item list. In the header, Model comes before
 * SerialNumber and then StackLayer, while items use Model, StackLayer, SerialNumber; each of these
 * orders must match between Serialize and Deserialize.
 */
using Dratavo.Comm.Protocol;
using System.Collections.Generic;

namespace Dratavo.TelnoNex.DataTypes
{
    public sealed class RmlJobData
    {
        #region Constructors

        public RmlJobData()
        {
            // Starting with an empty list keeps Items non-null, so Clear and Serialize work on a
            // new instance.
            Items = new List<JobItem>();
        }

        #endregion

        #region Properties

        public string? DeviceManagerModel { get; set; }

        public string? DeviceManagerSerialNumber { get; set; }

        public string? DeviceManagerStackLayer { get; set; }

        public string? PackageName { get; set; }

        public string? NameSpace { get; set; }

        public string? Time { get; set; }

        /// <summary>
        /// JobItem is a struct, so the list hands out copies; to change an item, copy it, edit the
        /// copy and assign it back at its index.
        /// </summary>
        public List<JobItem> Items { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Only the item list is emptied; the header strings keep their values.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }

        public void Serialize(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceManagerModel);
            writer.WriteDratavoString(DeviceManagerSerialNumber);
            writer.WriteDratavoString(DeviceManagerStackLayer);
            writer.WriteDratavoString(PackageName);
            writer.WriteDratavoString(NameSpace);
            writer.WriteDratavoString(Time);

            writer.Write(Items, (w, i) =>
                {
                    w.WriteDratavoString(i.Model);
                    w.WriteDratavoString(i.StackLayer);
                    w.WriteDratavoString(i.SerialNumber);
                    w.WriteDratavoString(i.DeviceId);
                });
        }

        public void Deserialize(DratavoStreamReader reader)
        {
            DeviceManagerModel = reader.ReadDratavoString();
            DeviceManagerSerialNumber = reader.ReadDratavoString();
            DeviceManagerStackLayer = reader.ReadDratavoString();
            PackageName = reader.ReadDratavoString();
            NameSpace = reader.ReadDratavoString();
            Time = reader.ReadDratavoString();

            // Deserialize replaces the list with a new one, so code still holding the previous
            // Items list does not see the items just read.
            Items = reader.ReadList(r => new JobItem
            {
                Model = r.ReadDratavoString(),
                StackLayer = r.ReadDratavoString(),
                SerialNumber = r.ReadDratavoString(),
                DeviceId = r.ReadDratavoString()
            });
        }

        #endregion

        /// <summary>
        /// Job item struct.
        /// </summary>
        public struct JobItem
        {
            #region Properties

            public string? Model;

            public string? StackLayer;

            public string? SerialNumber;

            public string? DeviceId;

            #endregion
        }
    }
}
