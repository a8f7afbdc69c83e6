/*
 * Builds a SnapshotModel from the raw JSON strings a device reports, keyed by section name.
 * TransformSnapshot asks the schema provider for one template schema per call and passes it, with
 * the section strings, through three populate steps in turn: device details, configuration and
 * applications. Device details arrive as one JSON object. Its top-level keys go to handlers that
 * flatten nested values into single properties, and AddProperty places each one in whichever
 * template sub-section defines its key. Configuration and application inputs arrive as JSON arrays
 * whose items become rows that keep only the fields the template section lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Dratavo.HelpDesk.Service.Contracts.Snapshot;
using Dratavo.HelpDesk.Service.Snapshot.RestApi.Properties;
using log4net;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    ///     Provides functionality to transform snapshot sections into a snapshot model.
    /// </summary>
    public class SnapshotTransformationProvider : ISnapshotTransformationProvider
    {
        /// <summary>
        /// <see cref="ILog"/> object used for logging.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (SnapshotTransformationProvider));

        /// <summary>
        /// Initialize a new instance of <see cref="SnapshotTransformationProvider"/> class.
        /// </summary>
        /// <param name="schemaProvider">Snapshot schema provider.</param>
        public SnapshotTransformationProvider(ISnapshotSchemaProvider schemaProvider)
        {
            SchemaProvider = schemaProvider;
        }

        /// <summary>
        ///     Gets or sets the snapshot schema provider.
        /// </summary>
        private ISnapshotSchemaProvider SchemaProvider { get; set; }

        /// <summary>
        ///     Transforms the snapshot sections received from the device into a snapshot.
        /// </summary>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <param name="sections">Sections received from the device.</param>
        /// <returns>Populated snapshot.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="snapshot" /> or <paramref name="sections" /> is <c>null</c>.</exception>
        public SnapshotModel TransformSnapshot(SnapshotModel snapshot, Dictionary<string, string> sections)
        {
            // Only the snapshot is checked here. A null sections dictionary is rejected by
            // PopulateSnapshotDeviceDetails, the first step, before anything has been added to the
            // snapshot.
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            // One template schema serves all three steps of this call. The configuration and
            // application steps attach the template's own sub-section objects to the result rather
            // than copies, so those objects belong to the snapshot built by this call.
            var templateSchema = SchemaProvider.CreateSnapshotSchema();

            // This order decides the order in which Details, Configuration and Applications are
            // added to snapshot.Sections. Each step returns the same snapshot it was given.
            snapshot = PopulateSnapshotDeviceDetails(sections, snapshot, templateSchema);
            snapshot = PopulateSnapshotConfiguration(sections, snapshot, templateSchema);
            snapshot = PopulateSnapshotApplications(sections, snapshot, templateSchema);

            return snapshot;
        }

        #region "Private Section Generation Methods"

        /// <summary>
        ///     Parses the device details json section.
        /// </summary>
        /// <param name="sections">Snapshot sections.</param>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <param name="templateSchema">Template schema.</param>
        /// <returns>Populated snapshot.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sections" /> is <c>null</c>.
        /// -or-
        /// <paramref name="snapshot" /> is <c>null</c>.
        /// -or-
        /// <paramref name="templateSchema" /> is <c>null</c>.
        /// </exception>
        private SnapshotModel PopulateSnapshotDeviceDetails(Dictionary<string, string> sections, SnapshotModel snapshot, Dictionary<string, SnapshotSection> templateSchema)
        {
            // These checks repeat the caller's own checks. Within a transform, this is the step
            // that actually rejects a null sections dictionary.
            if (sections == null)
            {
                throw new ArgumentNullException("sections");
            }

            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            if (templateSchema == null)
            {
                throw new ArgumentNullException("templateSchema");
            }

            // A missing key or an empty string yields null, and the Details section is then left
            // out entirely. JSON that is malformed, or that is not an object, makes JObject.Parse
            // throw.
            var rawDeviceDetails = GetRawSectionObject(GetValueOrDefault(sections, "DeviceDetails"));

            if (rawDeviceDetails != null)
            {
                // The indexer throws KeyNotFoundException if the schema has no Details entry, but
                // only when device details were supplied.
                var templateDeviceDetailsSection = templateSchema["Details"];

                var deviceDetailsSection = SchemaProvider.CreateSnapshotSection("Details");
                // The section is added before it is filled. The handlers below put properties into
                // sub-sections that are created inside it on demand.
                snapshot.Sections.Add("Details", deviceDetailsSection);

                // Each top-level pair is handled in the JSON's own order. The whole object is
                // passed along so that a handler can read sibling keys.
                foreach (var objectPair in rawDeviceDetails)
                {
                    ProcessDeviceDetail(objectPair, deviceDetailsSection, templateDeviceDetailsSection, rawDeviceDetails);
                }
            }

            return snapshot;
        }

        /// <summary>
        /// Routes one top-level device detail to the handler for its key. Keys are matched
        /// case-insensitively by upper-casing them with the invariant culture, so "knox" and "Knox"
        /// both reach ProcessKnox. Memory and Antivirus share one handler that lifts their child
        /// properties up without a prefix. Keys that have no handler go straight to AddProperty
        /// with their value as sent.
        /// </summary>
        private void ProcessDeviceDetail(KeyValuePair<string, JToken> pair, SnapshotSection deviceDetailsSection, SnapshotSection templateDeviceDetailsSection, JObject deviceDetails)
        {
            switch (pair.Key.ToUpper(CultureInfo.InvariantCulture))
            {
                case "ANDROIDFORWORK":
                    ProcessAndroidForWork(pair, deviceDetailsSection, templateDeviceDetailsSection, deviceDetails);
                    break;
                case "MEMORY":
                case "ANTIVIRUS":
                    ProcessAntivirus(pair, deviceDetailsSection, templateDeviceDetailsSection);
                    break;
                case "DEVICEUSERINFO":
                    ProcessDeviceUserInfo(pair, deviceDetailsSection, templateDeviceDetailsSection);
                    break;
                case "KNOX":
                    ProcessKnox(pair, deviceDetailsSection, templateDeviceDetailsSection);
                    break;
                case "USERIDENTITIES":
                    ProcessEmail(pair, deviceDetailsSection, templateDeviceDetailsSection);
                    break;
                // CustomData skips the template lookup, so its entries are kept whatever their
                // names.
                case "CUSTOMDATA":
                    PopulateCustomData(pair.Value, deviceDetailsSection);
                    break;
                default:
                    AddProperty(deviceDetailsSection, pair.Key, pair.Value, templateDeviceDetailsSection);
                    break;
            }
        }

        /// <summary>
        /// Collects every Email value found at any depth under this token, using the
        /// recursive-descent path, and joins them into one string stored under the original key.
        /// For example, two identities with Email values A and B become "A", the ArrayItemSeparator
        /// resource, then "B". With no emails the joined text is empty, and AddProperty skips it.
        /// </summary>
        private void ProcessEmail(KeyValuePair<string, JToken> kvp, SnapshotSection deviceDetailsSection, SnapshotSection templateSection)
        {
            var emails = kvp.Value.SelectTokens("$..Email").Select(token => token.ToString());
            var emailValue = new JValue(string.Join(Resources.ArrayItemSeparator, emails));
            AddProperty(deviceDetailsSection, kvp.Key, emailValue, templateSection);
        }

        /// <summary>
        /// Flattens the Knox object one level. Each child is named after the parent key as sent,
        /// plus an underscore, so {"Knox": {"Version": "3"}} gives Knox_Version. The
        /// KnoxLicenseInfo child, matched case-insensitively, is opened one level further. Its
        /// children take the fixed prefix KnoxLicense_ instead, for example KnoxLicense_Expiry.
        /// </summary>
        private void ProcessKnox(KeyValuePair<string, JToken> kvp, SnapshotSection deviceDetailsSection, SnapshotSection templateSection)
        {
            foreach (var knoxProperty in kvp.Value.OfType<JProperty>())
            {
                if (!string.Equals("KNOXLICENSEINFO", knoxProperty.Name, StringComparison.OrdinalIgnoreCase))
                {
                    AddProperty(deviceDetailsSection, kvp.Key + "_" + knoxProperty.Name, knoxProperty.Value, templateSection);
                }
                else
                {
                    foreach (var innerKnoxProperty in knoxProperty.Value.OfType<JProperty>())
                    {
                        AddProperty(deviceDetailsSection, "KnoxLicense_" + innerKnoxProperty.Name, innerKnoxProperty.Value, templateSection);
                    }
                }
            }
        }

        /// <summary>
        /// Lifts each child property of the Memory or Antivirus object into the details under its
        /// own name, with no prefix. The child names must therefore match template property keys
        /// directly, or AddProperty drops them.
        /// </summary>
        private void ProcessAntivirus(KeyValuePair<string, JToken> kvp, SnapshotSection deviceDetailsSection, SnapshotSection templateSection)
        {
            foreach (var deviceDetailProperty in kvp.Value.OfType<JProperty>())
            {
                AddProperty(deviceDetailsSection, deviceDetailProperty.Name, deviceDetailProperty.Value, templateSection);
            }
        }

        /// <summary>
        /// Works like ProcessKnox but without the nested license case. Each child becomes
        /// key_childName, for example DeviceUserInfo_UserName when the key arrives in that casing.
        /// </summary>
        private void ProcessDeviceUserInfo(KeyValuePair<string, JToken> kvp, SnapshotSection deviceDetailsSection, SnapshotSection templateSection)
        {
            foreach (var deviceDetailProperty in kvp.Value.OfType<JProperty>())
            {
                AddProperty(deviceDetailsSection, kvp.Key + "_" + deviceDetailProperty.Name, deviceDetailProperty.Value, templateSection);
            }
        }

        /// <summary>
        /// Derives three summary properties, AfwStatus, AfwIdentity and AfwManagementType, from the
        /// AndroidForWork object instead of copying its fields. Nothing at all is added when that
        /// object has no properties.
        /// </summary>
        private void ProcessAndroidForWork(KeyValuePair<string, JToken> kvp, SnapshotSection deviceDetailsSection, SnapshotSection templateSection, JObject deviceDetails)
        {
            var propertyDictionary = kvp.Value.OfType<JProperty>().ToDictionary(p => p.Name, p => p.Value.ToString());

            if (propertyDictionary.Any())
            {
                string provisionStage;
                // A field that is missing leaves its output null, and the case-insensitive
                // comparisons below treat null as no match.
                propertyDictionary.TryGetValue("AfwProvisionStage", out provisionStage);

                string afwIsDisabled;
                propertyDictionary.TryGetValue("AfwProfileDisabled", out afwIsDisabled);

                string managementType;
                propertyDictionary.TryGetValue("AfwManagementType", out managementType);

                // Stays null unless provisioning is complete. The value then converts to an empty
                // JSON value, which AddProperty skips, so AfwStatus is left out.
                string afwStatus = null;

                // Example: stage CompletedProvision with AfwProfileDisabled "true" and
                // AfwManagementType "AfwManagedProfile" gives the Disabled status. The same stage
                // with the profile enabled and a top-level AndroidAccountType of Work looks up
                // SnapshotEnum_AndroidStatus_Work instead.
                if (string.Equals(provisionStage, "COMPLETEDPROVISION", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(afwIsDisabled, "TRUE", StringComparison.OrdinalIgnoreCase) && 
                        string.Equals(managementType, "AFWMANAGEDPROFILE", StringComparison.OrdinalIgnoreCase))
                    {
                        afwStatus = Resources.ResourceManager.GetString("SnapshotEnum_AndroidStatus_Disabled");
                    }
                    else
                    {
                        // The account type is read from the top level of the device details, not
                        // from the AndroidForWork object, which is why the whole object is passed
                        // in. Without it, the status stays null.
                        var accountTypeToken = deviceDetails.SelectToken("$.AndroidAccountType");
                        var accountType = accountTypeToken?.ToString();

                        if (accountType != null)
                        {
                            afwStatus = Resources.ResourceManager.GetString("SnapshotEnum_AndroidStatus_" + accountType);

                            // GetString returns null for a resource name that does not exist, so
                            // an account type with no matching resource falls back to the Unknown
                            // account type text.
                            if (string.IsNullOrEmpty(afwStatus))
                            {
                                afwStatus = Resources.ResourceManager.GetString("SnapshotEnum_AccountType_Unknown");
                            }
                        }
                    }
                }

                AddProperty(deviceDetailsSection, "AfwStatus", afwStatus, templateSection);

                // The identity is taken from the UserIdentities emails in the whole device
                // details. It therefore does not depend on whether that key is processed before or
                // after AndroidForWork. With no email, the account-activation-pending text is
                // stored instead.
                var emails = deviceDetails.SelectTokens("$.UserIdentities..Email").Select(token => token.ToString());
                var emailValue = string.Join(Resources.ArrayItemSeparator, emails);
                var afwIdentity = string.IsNullOrEmpty(emailValue) ? Resources.Snapshot_AccountActivationPending : emailValue;
                AddProperty(deviceDetailsSection, "AfwIdentity", afwIdentity, templateSection);

                // A missing management type gives an empty string, which AddProperty skips.
                // Otherwise the display text comes from the SnapshotEnum_ManagementType_ resource
                // named after the raw value.
                var afwManagementType = managementType == null ? string.Empty : Resources.ResourceManager.GetString("SnapshotEnum_ManagementType_" + managementType);
                AddProperty(deviceDetailsSection, "AfwManagementType", afwManagementType, templateSection);
            }
        }

        /// <summary>
        /// Turns a CustomData array of objects carrying Name and Value into properties of a
        /// CustomData sub-section, created on first use. Unlike AddProperty, no template is
        /// consulted. A value that is not an array, or an empty array, adds nothing, and array
        /// items that are not objects are passed over.
        /// </summary>
        private void PopulateCustomData(JToken rawValue, SnapshotSection deviceDetailsSection)
        {
            var rawCustomData = rawValue as JArray;
            if (rawCustomData != null && rawCustomData.Count > 0)
            {
                const string customDataSectionKey = "CustomData";

                if (!deviceDetailsSection.Sections.ContainsKey(customDataSectionKey))
                {
                    deviceDetailsSection.Sections.Add(customDataSectionKey, SchemaProvider.CreateSnapshotSection(customDataSectionKey));
                }

                var customDataSection = deviceDetailsSection.Sections[customDataSectionKey];
                foreach (var rawCustomDatum in rawCustomData.OfType<JObject>())
                {
                    // Each whitespace character in the name becomes an underscore in the key,
                    // while the caption keeps the name as sent. So "Asset Tag" is stored under
                    // Asset_Tag with the caption "Asset Tag".
                    var property = new SnapshotProperty { Key = Regex.Replace(rawCustomDatum["Name"].ToString(), @"\s", "_"),
                                                          Value = rawCustomDatum["Value"].ToString(),
                                                          ResourceCaption = rawCustomDatum["Name"].ToString()};
                    customDataSection.Properties.Add(property.Key, property);
                }
            }
        }

        /// <summary>
        ///     Parses the device configuration json section.
        /// </summary>
        /// <param name="sections">Snapshot sections.</param>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <param name="templateSchema">Template schema.</param>
        /// <returns>Populated snapshot.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sections" /> is <c>null</c>.
        /// -or-
        /// <paramref name="snapshot" /> is <c>null</c>.
        /// -or-
        /// <paramref name="templateSchema" /> is <c>null</c>.
        /// </exception>
        private SnapshotModel PopulateSnapshotConfiguration(Dictionary<string, string> sections, SnapshotModel snapshot, Dictionary<string, SnapshotSection> templateSchema)
        {
            // Same guards as the device-details step; within a transform they have already passed
            // there.
            if (sections == null)
            {
                throw new ArgumentNullException("sections");
            }

            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            if (templateSchema == null)
            {
                throw new ArgumentNullException("templateSchema");
            }

            // A fresh empty section collects only the sub-sections that received input. It is
            // added to the snapshot only if at least one did.
            var configurationSection = SchemaProvider.CreateSnapshotSection("Configurations");
            // Looked up even when no configuration input exists, so the schema needs a
            // Configurations entry in every case, or the indexer throws.
            var templateConfigurationSection = templateSchema["Configurations"];

            // Each input key fills the template sub-section of the same name, except
            // Configuration, which fills AdvancedConfiguration. A missing or empty string skips
            // that sub-section. JSON that is not an array makes JArray.Parse throw.
            var profiles = GetRawSectionArray(GetValueOrDefault(sections, "Profiles"));
            if (profiles != null)
            {
                // The template's own sub-section object is filled and attached, not a copy, so its
                // property definitions travel with the rows.
                var profileSection = templateConfigurationSection.Sections["Profiles"];
                PopulateSectionRows(profiles, profileSection);
                configurationSection.Sections.Add("Profiles", profileSection);
            }
            
            var rules = GetRawSectionArray(GetValueOrDefault(sections, "Rules"));
            if (rules != null)
            {
                var rulesSection = templateConfigurationSection.Sections["Rules"];
                PopulateSectionRows(rules, rulesSection);
                configurationSection.Sections.Add("Rules", rulesSection);
            }

            var config = GetRawSectionArray(GetValueOrDefault(sections, "Configuration"));
            if (config != null)
            {
                var rpcDataSection = templateConfigurationSection.Sections["AdvancedConfiguration"];
                PopulateSectionRows(config, rpcDataSection);
                configurationSection.Sections.Add("AdvancedConfiguration", rpcDataSection);
            }

            var packages = GetRawSectionArray(GetValueOrDefault(sections, "Packages"));
            if (packages != null)
            {
                var packagesSection = templateConfigurationSection.Sections["Packages"];
                PopulateSectionRows(packages, packagesSection);
                configurationSection.Sections.Add("Packages", packagesSection);
            }

            if (configurationSection.Sections.Any())
            {
                // Stored under Configuration, although the template schema key read above is
                // Configurations.
                snapshot.Sections.Add("Configuration", configurationSection);
            }

            return snapshot;
        }

        /// <summary>
        ///     Parses the device applications json section.
        /// </summary>
        /// <param name="sections">Snapshot sections.</param>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <param name="templateSchema">Template schema.</param>
        /// <returns>Populated snapshot.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sections" /> is <c>null</c>.
        /// -or-
        /// <paramref name="snapshot" /> is <c>null</c>.
        /// -or-
        /// <paramref name="templateSchema" /> is <c>null</c>.
        /// </exception>
        private SnapshotModel PopulateSnapshotApplications(Dictionary<string, string> sections, SnapshotModel snapshot,  Dictionary<string, SnapshotSection> templateSchema)
        {
            if (sections == null)
            {
                throw new ArgumentNullException("sections");
            }

            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            if (templateSchema == null)
            {
                throw new ArgumentNullException("templateSchema");
            }

            // Mirrors the configuration step. A fresh section gathers whichever of the two
            // sub-sections received input.
            var applicationsSection = SchemaProvider.CreateSnapshotSection("Applications");
            // Needed in the schema even when no application input arrives, since the lookup
            // happens first.
            var templateApplicationsSection = templateSchema["Applications"];

            var applications = GetRawSectionArray(GetValueOrDefault(sections, "Applications"));

            if (applications != null)
            {
                // As with configuration, the template's sub-section itself receives the rows and
                // is attached to the result.
                var applicationSection = templateApplicationsSection.Sections["Applications"];
                PopulateSectionRows(applications, applicationSection);
                applicationsSection.Sections.Add("Applications", applicationSection);
            }

            var provisioningProfiles = GetRawSectionArray(GetValueOrDefault(sections, "ProvisioningProfiles"));

            if (provisioningProfiles != null)
            {
                var provisioningProfilesSection = templateApplicationsSection.Sections["ProvisioningProfiles"];
                PopulateSectionRows(provisioningProfiles, provisioningProfilesSection);
                applicationsSection.Sections.Add("ProvisioningProfiles", provisioningProfilesSection);
            }

            // When neither Applications nor ProvisioningProfiles had input, the snapshot gets no
            // Applications section.
            if (applicationsSection.Sections.Any())
            {
                snapshot.Sections.Add("Applications", applicationsSection);
            }

            return snapshot;
        }

        /// <summary>
        ///     Adds a new property to a snapshot section.
        /// </summary>
        /// <param name="section">Target section.</param>
        /// <param name="key">Property name.</param>
        /// <param name="value">Json token.</param>
        /// <param name="templateSection">Schema section used to look up the destination for the property.</param>
        /// <exception cref="ArgumentNullException"><paramref name="section" /> is <c>null</c>.
        /// -or-
        /// <paramref name="key" /> is <c>null</c>.
        /// -or-
        /// <paramref name="templateSection" /> is <c>null</c>.
        /// </exception>
        private void AddProperty(SnapshotSection section, string key, JToken value, SnapshotSection templateSection)
        {
            if (section == null)
            {
                throw new ArgumentNullException("section");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (templateSection == null)
            {
                throw new ArgumentNullException("templateSection");
            }

            // Scalars are used as their text. Arrays are checked for emptiness first. Because &&
            // binds tighter than ||, the test reads "empty array, or empty text", so an empty
            // array, a JSON null or an empty string is never stored.
            var jArray = value as JArray;
            var stringValue = value.ToString();

            if (jArray != null && jArray.Count == 0 || string.IsNullOrEmpty(stringValue))
            {
                Log.DebugFormat("Property {0} was not added because value was null or empty", key);
                return;
            }

            if (jArray != null)
            {
                // Array items are joined into one string, so ["a","b"] becomes a, then the
                // separator, then b. Items that are objects contribute their full JSON text.
                stringValue = string.Join(Resources.ArrayItemSeparator, jArray.Select(item => item.ToString()));
            }

            SnapshotProperty templateSectionProperty = null;
            string sectionKey = null;

            // The template section's sub-sections define where each key belongs. The first
            // sub-section in enumeration order that defines the key decides where the property
            // goes, so a key defined in two sub-sections lands in the first one.
            foreach (var arraySection in templateSection.Sections)
            {
                if (arraySection.Value.Properties.TryGetValue(key, out templateSectionProperty))
                {
                    sectionKey = arraySection.Key;
                    break;
                }
            }

            if (templateSectionProperty != null)
            {
                // Sub-sections of the target are created on first use. As a result, a section only
                // contains groups that received at least one property.
                if (!section.Sections.ContainsKey(sectionKey))
                {
                    section.Sections.Add(sectionKey, SchemaProvider.CreateSnapshotSection(sectionKey));
                }
                
                // The value is set on a clone, not on the template property itself, which keeps
                // the template free of device values.
                var sectionProperty = templateSectionProperty.Clone();
                sectionProperty.Value = stringValue;
                section.Sections[sectionKey].Properties.Add(key, sectionProperty);
            }
            else
            {
                // Keys the template does not define are dropped. This is how the template limits
                // which device details appear.
                Log.DebugFormat("Property {0} was not added because it was not found in template section", key);
            }
        }

        /// <summary>
        ///     Populates sections using the device input that matches the schema.
        /// </summary>
        /// <param name="sourceArray">Source Json array.</param>
        /// <param name="section">Section.</param>
        private static void PopulateSectionRows(JArray sourceArray, SnapshotSection section)
        {
            // Each array item becomes one row dictionary holding only the fields whose names the
            // section lists as properties, each stored as its value's text. For example, with
            // properties Name and Version, {"Name":"A","Version":"1","Size":5} becomes the row
            // Name=A, Version=1.
            var sectionDictionaryList = sourceArray.Select(
                profile =>
                profile.OfType<JProperty>()
                       .Where(p => section.Properties.ContainsKey(p.Name))
                       .ToDictionary(p => p.Name, p => p.Value == null ? null : p.Value.ToString()));

            // The new rows replace whatever rows the section held before.
            section.Rows = sectionDictionaryList;
        }

        #endregion

        #region "Helpers"

        /// <summary>
        ///     Updates snapshot sections with files.
        /// </summary>
        /// <param name="filesDictionaryList">Files list.</param>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <returns>Snapshot model.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="snapshot" /> is <c>null</c>.</exception>
        private static SnapshotModel PopulateSnapshotFiles(IEnumerable<Dictionary<string, string>> filesDictionaryList, SnapshotModel snapshot)
        {
            // Unlike the template-driven steps, this builds its section entirely in code.
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            // The Files section and its Name, Version and Status columns are fixed here. The given
            // rows are attached as they are, without filtering against those columns.
            var filesSection = new SnapshotSection
                {
                    Key = "Files"
                };

            var name = new SnapshotProperty("Name");
            filesSection.Properties.Add("Name", name);

            var version = new SnapshotProperty("Version");
            filesSection.Properties.Add("Version", version);

            var status = new SnapshotProperty("Status");
            filesSection.Properties.Add("Status", status);

            filesSection.Rows = filesDictionaryList;

            // Adds the section under Files.
            snapshot.Sections.Add("Files", filesSection);

            return snapshot;
        }

        /// <summary>
        ///     Updates snapshot sections with security related info.
        /// </summary>
        /// <param name="certificatesDictionaryList">Certificates list.</param>
        /// <param name="quarantineDictionaryList">Quarantine list.</param>
        /// <param name="snapshot">Snapshot into which the populated sections should be placed.</param>
        /// <returns>Snapshot model.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="snapshot" /> is <c>null</c>.</exception>
        private static SnapshotModel PopulateSnapshotSecurity(IEnumerable<Dictionary<string, string>> certificatesDictionaryList, IEnumerable<Dictionary<string, string>> quarantineDictionaryList, SnapshotModel snapshot)
        {
            // Only the snapshot is checked. Either row list may be passed as it is.
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }

            // Builds a Security section that holds two fixed-column sub-sections: Certificates
            // with six columns and a quarantine list with four. In both, the rows are attached as
            // given, without checking them against the columns.
            var securitySection = new SnapshotSection
            {
                Key = "Security"
            };

            var certificatesSection = new SnapshotSection
            {
                Key = "Certificates"
            };

            var status = new SnapshotProperty("Status");
            certificatesSection.Properties.Add("Status", status);

            var subjectName = new SnapshotProperty("SubjectName");
            certificatesSection.Properties.Add("SubjectName", subjectName);

            var serialNumber = new SnapshotProperty("SerialNumber");
            certificatesSection.Properties.Add("SerialNumber", serialNumber);

            var issuerName = new SnapshotProperty("IssuerName");
            certificatesSection.Properties.Add("IssuerName", issuerName);
            
            var validFrom = new SnapshotProperty("ValidFrom");
            certificatesSection.Properties.Add("ValidFrom", validFrom);

            var validTo = new SnapshotProperty("ValidTo");
            certificatesSection.Properties.Add("ValidTo", validTo);

            // The certificate rows are expected to use the column names just added as their keys.
            certificatesSection.Rows = certificatesDictionaryList;
            securitySection.Sections.Add("Certificates", certificatesSection);

            var quarantineSection = new SnapshotSection
            {
                Key = "Quarantines"
            };

            var quarantineType = new SnapshotProperty("Type");
            quarantineSection.Properties.Add("Type", quarantineType);

            var quarantineName = new SnapshotProperty("Name");
            quarantineSection.Properties.Add("Name", quarantineName);

            var fileSize = new SnapshotProperty("FileSize");
            quarantineSection.Properties.Add("FileSize", fileSize);

            var quarantineCheckSum = new SnapshotProperty("Checksum");
            quarantineSection.Properties.Add("Checksum", quarantineCheckSum);

            // Quarantine rows likewise use Type, Name, FileSize and Checksum as keys.
            quarantineSection.Rows = quarantineDictionaryList;
            securitySection.Sections.Add("Quarantine", quarantineSection);

            // Adds the Security section to the snapshot under the key Security.
            snapshot.Sections.Add("Security", securitySection);

            return snapshot;
        }

        /// <summary>
        ///     Returns a value from a dictionary, or the default value if the dictionary does not contain the specified key.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value to return when the key is not found.</param>
        /// <returns>Requested value.</returns>
        private static string GetValueOrDefault(Dictionary<string, string> dictionary, string key, string defaultValue = null)
        {
            // An absent key gives defaultValue, which is null unless the caller passes one. A null
            // dictionary throws, which is why the populate steps check sections before calling
            // this.
            string value;
            return !dictionary.TryGetValue(key, out value) ? defaultValue : value;
        }

        /// <summary>
        ///     Parses a Json section as a <see cref="JObject" />.
        /// </summary>
        /// <param name="section">String with serialized data.</param>
        /// <returns>Deserialized object.</returns>
        private static JObject GetRawSectionObject(string section)
        {
            // Null or empty input gives null, so callers treat an absent section and an empty one
            // alike. Any other input must be a JSON object, or Parse throws.
            return !string.IsNullOrEmpty(section) ? JObject.Parse(section) : null;
        }

        /// <summary>
        ///     Parses a Json section as a <see cref="JArray" />.
        /// </summary>
        /// <param name="section">String with serialized data.</param>
        /// <returns>Deserialized array.</returns>
        private static JArray GetRawSectionArray(string section)
        {
            // Behaves the same as GetRawSectionObject, except that the text must be a JSON array.
            return !string.IsNullOrEmpty(section) ? JArray.Parse(section) : null;
        }
        #endregion
    }
}
