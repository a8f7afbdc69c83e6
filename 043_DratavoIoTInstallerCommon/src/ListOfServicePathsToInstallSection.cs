/*
 * Turns a custom configuration section into a dictionary of ServiceConfig objects keyed by
 * ServiceNamesEnum, one entry per child element. Each element's attributes supply the service
 * name, relative path, log endpoint and Install flag. Its nested ConfigOverride and
 * CertificateImportAndBindInfo elements are then validated and attached to that service.
 * Validation errors are logged and then thrown, which stops parsing at the first bad element. The
 * name is matched case-insensitively against the enum at the end, so a later element with the same
 * name replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Xml;
using log4net;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Installer.Common
{
    internal class
        ListOfServicePathsToInstallSection : IConfigurationSectionHandler
    {
        /// <summary>
        /// Validation errors are logged here before the matching exception is thrown.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(nameof(ListOfServicePathsToInstallSection));

        /// <summary>
        /// Override keys in this list skip the blank-value check. The lookup uses the list's
        /// default case-sensitive string comparison, so "Instance_Id" would still be checked.
        /// </summary>
        private static readonly List<string> configOverridesAllowedToHaveBlankValues =
            new List<string>() { "instance_id" };

        #region Implementation of IConfigurationSectionHandler

        /// <summary>
        /// Builds the result only from section. Callers receive an object and must cast it to
        /// Dictionary&lt;ServiceNamesEnum, ServiceConfig&gt;.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            Dictionary<ServiceNamesEnum, ServiceConfig> listOfServices =
                new Dictionary<ServiceNamesEnum, ServiceConfig>();

            foreach (XmlNode xmlNode in section.ChildNodes)
            {
                ServiceConfig serviceConfig = new ServiceConfig();

                // Non-element nodes such as comments have null Attributes, so none of the checks
                // in this block run for them.
                if (xmlNode.Attributes != null)
                {
                    serviceConfig.ServiceName = xmlNode.Attributes["ServiceName"]?.Value;
                    serviceConfig.RelativePath = xmlNode.Attributes["Path"]?.Value;
                    serviceConfig.LogServiceIp = xmlNode.Attributes["LogServiceIp"]?.Value;
                    serviceConfig.LogServicePort = xmlNode.Attributes["LogServicePort"]?.Value;

                    // A missing attribute (null) and an empty one both fail here.
                    if (string.IsNullOrEmpty(serviceConfig.ServiceName) ||
                        string.IsNullOrEmpty(serviceConfig.RelativePath))
                    {
                        Log.Error("ServiceName, RelativePath in the Service section cannot be blank");
                        throw new Exception("ServiceName, RelativePath in the Service section cannot be blank");
                    }

                    // Convert.ToBoolean accepts "true" or "false" in any case. A value like "yes"
                    // raises FormatException and gets the invalid-boolean message. A missing
                    // Install attribute makes the indexer return null, so reading Value throws and
                    // the general catch reports it as blank.
                    try
                    {
                        serviceConfig.Install = Convert.ToBoolean(xmlNode.Attributes["Install"].Value);
                    }
                    catch (FormatException)
                    {
                        Log.Error("Please provide a valid boolean value for Install");
                        throw new Exception("Please provide a valid boolean value for Install");
                    }
                    catch (Exception)
                    {
                        Log.Error("Install in Service section cannot be blank");
                        throw new Exception("Install in Service section cannot be blank");
                    }
                }

                // Only the two element names below are acted on, and any other child element is
                // passed over.
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    if (childNode.Name == "ConfigOverride")
                    {
                        string overrideKey = childNode.Attributes["key"].Value;
                        string overrideValue = childNode.Attributes["value"].Value;

                        // The whitelist is checked first. For example, key instance_id with value
                        // "" is stored, while key port with value "" throws
                        // NoNullAllowedException.
                        if (!configOverridesAllowedToHaveBlankValues.Contains(overrideKey))
                        {
                            if (string.IsNullOrEmpty(overrideKey) || string.IsNullOrEmpty(overrideValue))
                            {
                                Log.Error("Key and Value under ConfigOverride section cannot be blank");
                                throw new
                                    NoNullAllowedException("Key and Value under ConfigOverride section cannot be blank");
                            }
                        }

                        // The indexer assignment lets a repeated key overwrite the earlier value,
                        // so the last override for a key wins.
                        serviceConfig.ConfigOverrides[overrideKey] = overrideValue;
                    }
                    else if (childNode.Name == "CertificateImportAndBindInfo")
                    {
                        CertificateImportAndBindInfo certificateImportAndBindInfo = new CertificateImportAndBindInfo();
                        certificateImportAndBindInfo.Port =
                            childNode.Attributes["Port"]?.Value;
                        certificateImportAndBindInfo.AppId =
                            childNode.Attributes["AppId"]?.Value;

                        // The mode is kept as a string so it can be checked for blank and then
                        // parsed below.
                        string portMode =
                            childNode.Attributes["ServerCertificateMode"]?.Value;

                        if (string.IsNullOrEmpty(certificateImportAndBindInfo.Port) ||
                            string.IsNullOrEmpty(portMode) || string.IsNullOrEmpty(certificateImportAndBindInfo.AppId))
                        {
                            Log.Error("Port , AppId and ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                            throw new
                                NoNullAllowedException("Port , AppId and ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                        }

                        try
                        {
                            // ignoreCase is true, so "useRootCert" matches UseRootCert. A name
                            // that matches no member raises ArgumentException.
                            certificateImportAndBindInfo.Mode =
                                (ServerCertificateMode) Enum.Parse(typeof(ServerCertificateMode), portMode, true);
                        }
                        catch (ArgumentException)
                        {
                            Log.Error("Invalid ServerCertificateMode :" + portMode +
                                                   " specified for CertificateImportAndBindInfo" +
                                                   ". List of valid modes are Skip, UseRootCert, LoadFromFile, UsePreInstalled");
                            throw new Exception("Invalid ServerCertificateMode :" + portMode +
                                                                   " specified for CertificateImportAndBindInfo" +
                                                                   ". List of valid modes are Skip, UseRootCert, LoadFromFile, UsePreInstalled");
                        }

                        certificateImportAndBindInfo.FilePath = childNode.Attributes["FilePath"]?.Value;

                        string passwordCert =
                            childNode.Attributes["Password"]?.Value;

                        certificateImportAndBindInfo.CertHash = childNode.Attributes["CertHash"]?.Value;

                        // Only null is rejected here, not empty. An absent attribute fails, but
                        // FilePath="" passes, so unused certificate fields must still appear as
                        // empty attributes.
                        if (certificateImportAndBindInfo.FilePath == null ||
                            passwordCert == null || certificateImportAndBindInfo.CertHash == null)
                        {
                            Log.Error("FilePath , Password and CertHash under CertificateImportAndBindInfo" +
                                      " section cannot be null. Please specify these parameters as empty in config file");
                            throw new
                                NoNullAllowedException("FilePath , Password and CertHash under CertificateImportAndBindInfo" +
                                                        " section cannot be null. Please specify these parameters as empty in config file");
                        }

                        // This runs only after the null check, so the helper always receives a
                        // non-null string, possibly empty. Only its result is stored.
                        passwordCert=Encryption.EnsureIsEncrypted(passwordCert);

                        certificateImportAndBindInfo.PasswordSecured =
                            passwordCert;

                        serviceConfig.CertificatesToImport.Add(certificateImportAndBindInfo);
                    }
                }

                if (serviceConfig.RelativePath != null && serviceConfig.ServiceName != null)
                {
                    try
                    {
                        // The case-insensitive parse maps, for example, a configured "myservice"
                        // onto the MyService member if one exists. An unknown name is caught below
                        // and reported with the full list of enum names.
                        ServiceNamesEnum serviceName =
                            (ServiceNamesEnum) Enum.Parse(typeof(ServiceNamesEnum), serviceConfig.ServiceName, true);
                        // The indexer assignment, rather than Add, means a duplicate service name
                        // silently replaces the earlier configuration instead of throwing.
                        listOfServices[serviceName] = serviceConfig;
                    }
                    catch (Exception)
                    {
                        Log.Error("Invalid service name " + serviceConfig.ServiceName + ". Valid service names " +
                                    string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                        throw new Exception("Invalid service name " + serviceConfig.ServiceName + ". Valid service names are " +
                                        string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                    }
                }
            }

            // The dictionary is empty when the section has no child nodes.
            return listOfServices;
        }

        #endregion
    }
}
