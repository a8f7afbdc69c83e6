using Dratavo.Connect.ManagementServer.Cache;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

internal static class RuleEvalHelper
{
	/// <summary>
	/// devices themselves can always be affected whether they exist or not, to enable pre-configuration
	/// for new device registration. In this respect, they function the same as groups
	/// </summary>
	public static void PopulateAffectedDeviceIds(ICacheManager cacheManager, ICollection<int> collectionToPopulate, RelevantEntities re)
	{
		foreach(int affectedDeviceId in re.deviceIds)
		{
			collectionToPopulate.Add(affectedDeviceId);
		}

		// Without type-to-group entries, only the direct device ids are affected.
		if (re.deviceTypeIdToGroupIds == null || re.deviceTypeIdToGroupIds.Count == 0)
			return;

		foreach ((int typeId, List<int> affectedGroupIds) in re.deviceTypeIdToGroupIds)
		{
			var devicesOfThisType = cacheManager.LookupDeviceIdsByType(typeId); //basic, broad
			// Devices listed directly are already added above, so they are skipped here to avoid
			// adding them twice.
			var unaffectedDevices = devicesOfThisType.Except(re.deviceIds).ToList(); //remove the ones already directly affected by deviceIds

            // A type with no groups affects every device of that type.
            if (affectedGroupIds == null || affectedGroupIds.Count == 0)
            {
                foreach (int deviceId in unaffectedDevices)
                {
                    collectionToPopulate.Add(deviceId);
                }
				continue;
			}

            //if we get to here, affectedGroupIds is not empty and we need to also filter it by those devices in the tree
            //this will get all subgroups from the selected scopes, and filter out any device in this device type
            //GetTypeGroupTreeLookup gets type agnostic, but very semantic direct relationship tree from the device type

            var expandedAffectGroupIds = cacheManager.GetTypeGroupTreeLookup().GetAllSubGroupsIncludeSelf(affectedGroupIds);
            // A device qualifies if any of its groups is one of the selected groups or a subgroup
            // of them.
            foreach (int deviceId in unaffectedDevices)
            {
                var deviceBelongToGroupIds = cacheManager.GetCacheManagerDeviceGroup().GetAllGroupIdsForDevice(deviceId);
                if(deviceBelongToGroupIds.Any(x => expandedAffectGroupIds.Contains(x)))
                {
                    collectionToPopulate.Add(deviceId);
                }

            }
		}
	}
}
