/*
 * Lazily built singleton that loads LWM2M device definitions from an XML file and answers type
 * lookups by object and resource ID. The constructor reads the file named by FileName, or else the
 * first of three relative paths that exists. It fills one list of rows (group ID used as object
 * ID, resource ID, data type, multi-value flag) plus, for each device profile, a set of group IDs
 * and a set of group-list IDs. The lookups search these rows, and GetDeviceType finds a profile
 * whose sets cover every reported pair. FileName must be set before Instance is first read,
 * because the file is loaded only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Dratavo.IoT.Protocols.Stacks.Lwm2m.XmlData;


namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class ResourceDefTable
    {
	    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	    public static string FileName { get; set; }

        private static ResourceDefTable instance;

        public static ResourceDefTable Instance
        {
            get { return instance ?? (instance = new ResourceDefTable()); }
        }

        /// <summary>
        /// Rows are searched in order and the first match wins, so if a resource appears twice for
        /// one object, only the first row's type and flag count.
        /// </summary>
        private FourTupleList<int, int, DataType, bool> data = new FourTupleList<int, int, DataType, bool>();
        /// <summary>
        /// Keyed by device profile ID; each set holds the IDs of that profile's Group entries.
        /// </summary>
        private Dictionary<String, HashSet<String>> deviceGroups = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Keyed by device profile ID; each set holds the IDs of that profile's GroupList entries.
        /// </summary>
        private Dictionary<string, HashSet<string>> deviceGroupsLists = new Dictionary<string, HashSet<string>>();

        private ResourceDefTable()
        {

            // if no manual file is set then it's possible for the engine to be #
            // running within the same directory
            // the current directory is the user's working environment
            string lwm2m_dp = (FileName != null) ? FileName : TryUseFile("lwm2m_dp.xml");
            //However when running within visual studio the "current directory" will be \Debug or \Release
            if (lwm2m_dp == null)
            {
                // Relative paths resolve against the process's current directory, not the
                // assembly's folder.
                lwm2m_dp = TryUseFile("..\\..\\..\\..\\..\\..\\Dratavo.IoT.ManagementServer\\Dratavo.IoT.ManagementServer.Database\\ProtocolDefinitions\\lwm2m\\lwm2m_dp.xml");
            }
            //or if just building using CMake on the commandline
            if (lwm2m_dp == null)
            {
                lwm2m_dp = TryUseFile("..\\..\\..\\Dratavo.IoT.ManagementServer.Database\\ProtocolDefinitions\\lwm2m\\lwm2m_dp.xml");
            }
            
            string file = lwm2m_dp; 
            if (file == null)
            {
				Log.Error(("ERROR no device defintions file found! directory " + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
                // Returning here leaves every table empty, so type lookups give DataType.Unknown
                // and GetDeviceType returns null.
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XMLDeviceDescriptor));
            StreamReader reader = new StreamReader(file);
            var deviceDescriptor =
                (XMLDeviceDescriptor)serializer.Deserialize(reader);
            reader.Close();
            if (deviceDescriptor == null)
            {
				Log.Error(("ERROR no device defintions file found! current directory is " + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
                // A null deserialization result ends the whole process with exit code 1.
                Environment.Exit(1);
            }

            foreach (var deviceProfile in deviceDescriptor.DeviceProfiles.DeviceProfile)
            {
                HashSet<String> groups = new HashSet<string>();
                foreach (var group in deviceProfile.Group)
                {
                    groups.Add(group.Id);
                }

                // Assignment by index means a repeated profile ID keeps only the last profile's
                // sets.
                deviceGroups[deviceProfile.Id] = groups;

                var groupLists = new HashSet<String>();
                foreach (var item in deviceProfile.GroupList)
                {
                    groupLists.Add(item.Id);
                }

                deviceGroupsLists[deviceProfile.Id] = groupLists;
            }


            foreach (var xmlGroup in deviceDescriptor.Groups.Group)
            {
                int gid;
                // Groups whose ID is not an integer are skipped, since the rows are keyed by
                // integer IDs.
                if (int.TryParse(xmlGroup.Id, out gid))
                {
                    foreach (XMLResource res in xmlGroup.Resource)
                    {
                        // An ID such as 5_1 gives resource 5 and marks it multi-value, because the
                        // flag only records whether an underscore was present.
                        string[] got = res.Id.Split('_');
                        int resid = -1;
                        if (int.TryParse(got[0], out resid))
                        {
                            // The type comes from the top-level resource whose Id equals this
                            // entry's Idref; entries without such a definition add no row.
                            XMLResource resource = deviceDescriptor.Resources.XmlResource.FirstOrDefault(rItem => rItem.Id.Equals(res.Idref));
                            if (resource != null && resid != -1)
                            {
                                data.Add(gid, resid, GetDataType(resource.Type), got.Length > 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The objId is cast to UInt16 first, so 65536 is keyed like 0, and bits of operation above
        /// its low 16 are shifted out.
        /// </summary>
        public static long CalculateKey(int did, int objId, int operation)
        {
            // The operation fills the top 16 bits, the 16-bit objId the next 16 bits, and the
            // 32-bit did the low 32 bits. With did 5, objId 3 and operation 4 the key is
            // 0x0004000300000005.
            return ((Int64)operation << 48) | ((Int64)(UInt16)objId << 32) | (UInt32)did;
        }

        public DataType GetDataType(int objId, int resId)
        {
            // Returns DataType.Unknown when no row matches.
            return data.FirstOrDefault(t => t.Item1 == objId && t.Item2 == resId)?.Item3 ?? DataType.Unknown;
        }

        public string GetDeviceType(TupleList<int, int> list)
        {
            // Each profile is added to both dictionaries, so the indexing below finds both sets;
            // if several profiles match, the one returned depends on HashSet enumeration order.
            var keys = new HashSet<string>(deviceGroups.Keys);
            keys.UnionWith(deviceGroupsLists.Keys);

            foreach (var type in keys)
            {
                if (Contains(deviceGroups[type], deviceGroupsLists[type], list))
                {
                    return type;
                }
            }
            return null;
        }

        public IEnumerable<string> GetTypedResourceIds(DataType type)
        {

            // Gives IDs such as 3_5 (object 3, resource 5) for every row of the type, or null
            // instead of an empty list when none match.
            var result = data.Where(item => item.Item3 == type)
                .Select(item => 
                    $"{item.Item1}_{item.Item2}")
                .ToList();

            return result.Count > 0 ? result : null;

        }

        public bool IsExist(int objId, int resId)
        {
            return (data.FirstOrDefault(t => t.Item1 == objId && t.Item2 == resId)) != null;
        }

        public bool IsMultiValue(int objId, int resId)
        {
            Tuple<int, int, DataType, bool> result = data.FirstOrDefault(t => t.Item1 == objId && t.Item2 == resId);
            // False both for an unknown resource and for a single-value one.
            return (result != null) && result.Item4;
        }



        /// <summary>
        /// Every pair must match: first as "first_second" against the group IDs, otherwise the
        /// first value alone against the group-list IDs. For example, pairs (3,0) and (5,0) pass
        /// with groups {3_0} and group lists {5}. With an empty group-list set, (5,0) fails at
        /// once. An empty pair list returns true, so any profile matches a device that reported no
        /// pairs.
        /// </summary>
        private static bool Contains(ICollection<string> groups, ICollection<string> groupLists, TupleList<int, int> items)
        {
            var count = 0;
            foreach (Tuple<int, int> item in items)
            {
                string id = $"{item.Item1}_{item.Item2}";
                if(groups.Contains(id))
                {
                    count++;
                    continue;
                }

                if (!groupLists.Any()) return false;
                id = $"{item.Item1}";

                if (groupLists.Contains(id))
                {
                    count++;
                    continue;
                }
                return false;
            }

            return count == items.Count;
        }

        private static DataType GetDataType(string type)
        {

            // Null or unlisted type names give DataType.Unknown; byte maps to IntData like integer
            // and long, while bytes maps to ByteArrayData.
            DataType result = DataType.Unknown;
            if (type != null)
                switch (type)
                {
                    case "integer":
                    case "long":
                        result = DataType.IntData;
                        break;

                    case "float":
                    case "double":
                        result = DataType.FloatData;
                        break;

                    case "time":
                        result = DataType.TimeData;
                        break;

                    case "boolean":
                        result = DataType.BoolData;
                        break;

                    case "byte":
                        result = DataType.IntData;
                        break;

                    case "bytes":
                        result = DataType.ByteArrayData;
                        break;

                    case "string":
	                    result = DataType.StringData;
                        break;
                }

            return result;
        }

        /// <summary>
        /// Returns the path unchanged when it exists relative to the current directory, otherwise
        /// null, logging either outcome at debug level.
        /// </summary>
        private string TryUseFile(string filepath)
        {
            if (File.Exists(filepath))
            {
	            Log.Debug("file found here: " + filepath);
	            return filepath;
            }
			Log.Debug("file not found: " + filepath);
			return null;
        }

    }
}
