/*
 * Loads a protocol definition XML file, with its includes resolved, into a Protocol object through
 * the semantic engine, and then writes it to the database. Callers must first run LoadProtocol or
 * TryLoadProtocolDefinitionFromFile successfully. Id, Name, Domain, the profiles and
 * CreateDatabaseEntriesAndDeviceViews all read the loaded protocol and fail with a null reference
 * before any load. CreateDatabaseEntriesAndDeviceViews adds or updates the protocol row. It then
 * updates each device type named by the device profiles, linking it to that row, and loads its
 * device view.
 */
using System;
using System.IO;
using System.Xml;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Inclusions;
using ProtocolCredentialType = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolCredentialType;

namespace Dratavo.Connect.ManagementServer.Protocols
{
	/// <summary>
    /// Protocol Definition class to load protocol xml files
    /// </summary>
    public class ProtocolDefinition : IProtocolDefinition
    {
       private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

       private readonly IDeviceTypesDatabaseService deviceTypesDatabaseService;
       private readonly IProtocolsDatabaseService protocolsDatabaseService;
       private readonly ISemanticEngine semanticEngine;
       private readonly string filePath;
       /// <summary>
       /// Full markup after include resolution, kept from the last LoadProtocol call.
       /// </summary>
       private string domainXml;
       /// <summary>
       /// Passed as the adapter definition when the protocol row is added or updated; neither load
       /// method sets it.
       /// </summary>
       public string protocolAdapterXml;
       private Protocol protocol;
       /// <summary>
       /// Set only when LoadProtocol succeeds, to the file name without its extension.
       /// </summary>
       public string FileName;

       public string Id
       {
          get { return protocol.Id; }
       }

       public string Name
       {
          get { return protocol.Name; }
       }

       /// <summary>
       /// Gets Domain
       /// </summary>
       public IDomain Domain
       {
          get { return protocol.ProtocolDomain; }
       }

       /// <summary>
       /// Gets Protocol Profile
       /// </summary>
       public IProfileRepresentation ProtocolProfile
       {
          get { return protocol.ProtocolProfile; }
       }

       /// <summary>
       /// Gets device profiles
       /// </summary>
       public System.Collections.Generic.IEnumerable<IProfileRepresentation> DeviceProfiles
       {
          get { return protocol.DeviceProfiles; }
       }

       /// <summary>
       /// Gets loaded protocol object
       /// </summary>
       public Protocol Protocol
       {
          get { return protocol; }
       }

       /// <summary>
       /// Gets semantic engine being used
       /// </summary>
       public ISemanticEngine SemanticEngine
       {
          get { return semanticEngine; }
       }

       /// <summary>
       /// Constructor for Protocol Definition
       /// </summary>
       /// <param name="filePath"></param>
       /// <param name="deviceTypesDatabaseService"></param>
       /// <param name="protocolsDatabaseService"></param>
       /// <param name="semanticEngine"></param>
       public ProtocolDefinition(string filePath, IDeviceTypesDatabaseService deviceTypesDatabaseService, IProtocolsDatabaseService protocolsDatabaseService, ISemanticEngine semanticEngine)
       {
          this.filePath = filePath;
          this.deviceTypesDatabaseService = deviceTypesDatabaseService;
          this.protocolsDatabaseService = protocolsDatabaseService;
          this.semanticEngine = semanticEngine;
       }

       /// <summary>
       /// Loads protocol definition file - can be protocol or device type
       /// </summary>
       /// <returns></returns>
       public bool LoadProtocol()
       {
          try
          {
             // This name, e.g. "proto" for a file "proto.xml", is also the name handed to
             // Protocol.Load.
             var protocolFileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
             var directoryPath = new FileInfo(filePath).Directory?.FullName;
             if (directoryPath == null)
             {
                Log.Error("Failed to find directory for file:{S}", protocolFileNameWithoutExtension);
                return false;
             }

             Directory.GetFiles(directoryPath);
             var resolver = new XmlIncludeResolver();
             // Includes are expanded first, so Protocol.Load receives one merged document.
             if (!resolver.TryResolveXmlFile(filePath, out var resolvedDoc))
             {
                Log.Error("Failed to resolve xmlIncludes");
                return false;
             }

             domainXml = resolvedDoc.OuterXml;

             // The field is replaced before Load runs, so after a failed load the properties read
             // this new, unloaded object rather than the previous protocol.
             protocol = new Protocol();
             if (!protocol.Load(semanticEngine, protocolFileNameWithoutExtension, domainXml))
             {
                Log.Error("Failed to load protocol: {S}", protocolFileNameWithoutExtension);
                return false;
             }

             FileName = protocolFileNameWithoutExtension;
             return true;
          }
          catch (Exception e)
          {
             Log.Error(e, "Failed to load protocol from file:{FilePath}", filePath);
             // Expected failures return false, while unexpected exceptions are logged with the
             // path and rethrown to the caller.
             throw;
          }
       }

        /// <summary>
        /// Try to load protocol definition from file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="semanticEngine"></param>
        /// <returns></returns>
        public bool TryLoadProtocolDefinitionFromFile(string filePath, ISemanticEngine semanticEngine)
        {
            try
            {
                var resolver = new XmlIncludeResolver();
                if (!resolver.TryResolveXmlFile(filePath, out var resolvedDoc))
                {
                    Log.Error("Failed to resolve xmlIncludes");
                    return false;
                }

                protocol = new Protocol();
                // Unlike LoadProtocol, this passes the full path as the name and uses the engine
                // given here, not the one the SemanticEngine property returns; FileName and
                // domainXml stay unchanged.
                if (!protocol.Load(semanticEngine, filePath, resolvedDoc.OuterXml))
                {
                    Log.Error("Failed to load protocol: {FilePath}", filePath);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load protocol from file:{FilePath}", this.filePath);
                throw;
            }
        }

        /// <summary>
        /// Create database entries for the loaded protocol definition
        /// </summary>
        /// <param name="context"></param>
        /// <param name="deviceViewService"></param>
        public void CreateDatabaseEntriesAndDeviceViews(ApplicationDbContext context, IDeviceViewService deviceViewService)
        {
            //proto definition
            DataStructures.SystemComponentEntities.ProtocolDefinition protoDefinition;
            // The protocol row is added or updated first, because every device type below is
            // linked to the returned entity.
            AddDefinitionEntry(context, Id, Name, protocolAdapterXml, protocol.ProtocolProfile, out protoDefinition);

            foreach (IProfileRepresentation t in protocol.DeviceProfiles)
            {
                var deviceType = deviceTypesDatabaseService.FindByInternalId(context, t.Id);
                // Profiles without a matching device type row are logged and skipped, and the loop
                // goes on with the rest.
                if (deviceType == null)
                {
                    Log.Error("Device type {ProfileId} is not supported by semantic model, will not add it to database", t.Id);
                    continue;
                }

                // Derived from the protocol domain, so it is the same for every device type of
                // this protocol.
                ProtocolCredentialType protocolCredentialType = ProtocolCredentialTypeHelper.CreateFrom(Domain.ProtocolDefinition.credentialType);
                // Passes the stored abstract flag and remote control settings back unchanged,
                // alongside the profile, credential type and protocol entity.
                deviceTypesDatabaseService.UpdateDeviceType(context, deviceType.Id, t, deviceType.IsAbstract, deviceType.RemoteControlCapability, deviceType.RemoteControlTemplate, protocolCredentialType, protoDefinition);
                // Runs only for device types that were found and updated above.
                deviceViewService.LoadDeviceView(deviceType);
            }
        }

        private static string XmlFileToString(string path)
        {
            // Parses the file and returns its whole markup as one string.
            var doc = new XmlDocument();
            doc.Load(path);
            return doc.OuterXml;
        }

        private void AddDefinitionEntry(ApplicationDbContext context, string id, string name, string adapterDef, IProfileRepresentation profile, out DataStructures.SystemComponentEntities.ProtocolDefinition definition)
        {
            // Looked up by the protocol's own Id string, so loading the same definition again
            // updates the existing row instead of adding a second one.
            var proto = protocolsDatabaseService.FindByInternalId(context, id);
            if (proto != null)
            {
                // If Protocol already exist in DB, update it, don't add new one
                protocolsDatabaseService.UpdateProtocol(context, proto.Id, id, profile, name, adapterDef);
                // The entity found before the update is handed back as the definition.
                definition = proto;
            }
            else
            {
                definition = protocolsDatabaseService.AddProtocol(context, id, profile, name, adapterDef);
            }
        }
    }
}
