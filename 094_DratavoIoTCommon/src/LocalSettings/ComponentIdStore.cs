/*
 * Keeps a component's identifier as an unencrypted JSON string in a settings folder, creating a
 * random GUID the first time one is requested; a static reader checks an existing store without
 * creating anything.
 */
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;

using System;
using System.IO;
using System.Text.Json;

namespace Dratavo.IoT.Common.LocalSettings
{
	public class ComponentIdStore : ObjectPersister
	{
		/// <summary>
		/// Public and mutable; GetPath reads it at each call, so a change affects stores built
		/// afterwards.
		/// </summary>
		public static string FileName = "ComponentIdStore.dat";

		public ComponentIdStore(ILogWrapper log)
			: base(GetPath(), dataProtector: null, log) { }
		public ComponentIdStore(string componentSettingSubFolder, ILogWrapper log, FileContainer container = default)
			: base(GetPath(componentSettingSubFolder), dataProtector: null, log, container) { }

		public string GetComponentId()
		{
			// Read returns null for a missing or unreadable file, so a fresh GUID is created and
			// written; if that write fails, the new ID is still returned but not kept.
			string componentId = Read<string>();
			if (componentId == null)
			{
				componentId = Guid.NewGuid().ToString();
				Write(componentId);
			}

			return componentId;
		}

		public static string GetComponentIdIfStoreExists(string componentSettingSubFolder, ILogWrapper log)
		{
			try
			{
				var path = GetPath(componentSettingSubFolder);
				if (!File.Exists(path))
				{
					log.Debug($"No component ID store found at {path}");
					return null;
				}

				// No decryption step is needed here because the store is always written without a
				// protector.
				byte[] componentIdBytes = File.ReadAllBytes(path);
				string componentId = JsonSerializer.Deserialize<string>(componentIdBytes, JsonSerializerUtilities.DefaultOptions);
				// File should always contain a well-defined guid
				if (!Guid.TryParse(componentId, out var _))
				{
					log.Warn($"Component ID {componentId} read from component ID store at {path} is not a GUID");
					return null;
				}

				return componentId;
			}
			catch (Exception ex)
			{
				log.Error("Exception when getting component ID from store", ex);
				return null;
			}
		}

		private static string GetPath(string componentSettingSubFolder = null)
			=> Path.Combine(Paths.GetPathSettingsForConnectService(componentSettingSubFolder), FileName);
	}
}
