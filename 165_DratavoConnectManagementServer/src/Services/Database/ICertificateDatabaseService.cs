using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Service for querying certificate data in the management server database.
/// </summary>
public interface ICertificateDatabaseService
{
    /// <summary>
    /// Fetch certificate data from the system certificates table, in the management server database,
    /// based on the specified certificate type, component, and protocol.
    /// <br/>
    /// `componentType` and `protocol` only apply to `certificateType == Https`.
    /// </summary>
    /// <param name="dbContext">Entity framework database context</param>
    /// <param name="certificateType">Type of certificate to retrieve</param>
    /// <param name="componentType">Component applying to the certificate</param>
    /// <param name="protocol">Protocol type applying to the certificate</param>
    /// <returns>The retrieved certificate data</returns>
    Task<ConnectCertificate> GetCertificateRawData(ApplicationDbContext dbContext, CertificateType certificateType, ComponentType componentType, Protocol protocol);

    /// <summary>
    /// Adds a new certificate entity to the database and returns the saved entity.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="connectCertificate">The certificate to insert.</param>
    /// <returns>The saved certificate entity.</returns>
    Task<ConnectCertificate> AddCertificateDataAsync(ApplicationDbContext dbContext, ConnectCertificate connectCertificate);

    /// <summary>
    /// Get paginated list of connect certificates according to the parameters provided.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="certificateType">`self-signed` or `ca-signed`.</param>
    /// <param name="excludeLinked">Exclude component certificates whose parent (system certificate) is not in `PendingActivation` status.</param>
    /// <param name="sortProperty">The property to sort the certificates by.</param>
    /// <param name="sortAsc">Specifies whether the certificates should be sorted in ascending or descending order.</param>
    /// <param name="skip">The number of records to skip.</param>
    /// <param name="take">The number of records to take.</param>
    /// <returns>A PaginatedItems object containing the paginated list of certificates.</returns>
    PaginatedItems<ConnectCertificate> GetCertificatesInfo(
        ApplicationDbContext dbContext,
        string certificateType,
        bool excludeLinked,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);

    /// <summary>
    /// Get the earliest system certificate based on the provided `rootCertificateThumbprint`.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="rootCertificateThumbprint">The thumbprint of the root certificate.</param>
    /// <returns>The earliest system certificate.</returns>
    ConnectCertificate GetEarliestSystemCertificate(ApplicationDbContext dbContext, string rootCertificateThumbprint);

    /// <summary>
    /// Get the certificates, including the private portion of the active HTTPS CA signed certificate based on the certificate thumbprint.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="thumbprint">Certificate thumbprint.</param>
    /// <returns>The Http Certificate.</returns>
    Task<ConnectCertificate> GetSystemRootCertificateByThumbprintAsync(ApplicationDbContext dbContext, string thumbprint);

    /// <summary>
    /// Get the certificates, including the private portion of the certificate based on the certificate identifier.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="certificateIds">The identifier of the Certificates.</param>
    /// <param name="certificateType">The type of the component certificate, e.g. `https`.</param>
    /// <returns>List of Component Certificates with private portion.</returns>
    Task<List<ConnectCertificate>> GetCertificatesInfoAsync(ApplicationDbContext dbContext, IEnumerable<int> certificateIds, string certificateType);

    /// <summary>
    /// Get all the component certificates from the 'thumbprint' of the SystemComponentType: 'Root' without sensitive data.
    /// There is a possibility that it might not return any certificates if the root certificate is not validated.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="thumbprint">The thumbprint of the certificate to fetch active available components.</param>
    /// <param name="deploymentStatus">
    /// The deployment status of the certificate.
    /// </param>
    /// <remarks>
    /// Boolean value indicating whether to include only non-deployed certificates.
    /// When set to true, the method will return only certificates that are not deployed.
    /// </remarks>
    /// <returns>List of component certificates.</returns>
    Task<List<ConnectCertificate>> GetAllComponentCertificatesFromRootCertificateAsync(ApplicationDbContext dbContext, string thumbprint, bool deploymentStatus);

    /// <summary>
    /// Update the action status of the Certificate record resource after the certificate is being set to deployed to the Root Component.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="thumbprint">Thumbprint of the Root certificate.</param>
    /// <param name="componentType">The component type applying to the certificate.</param>
    /// <param name="deploymentStatus">The deployment status to set the certificate to.</param>
    /// <param name="readyToSwitchStatus">The ready-to-switch status to set the certificate to.</param>
    /// <param name="linkedRootCertificateThumbprint">For `https` component certificate, the linked root certificate thumbprint.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task UpdateCertificateDeploymentActionResponse(
        ApplicationDbContext dbContext,
        string thumbprint,
        ComponentType? componentType,
        bool deploymentStatus,
        bool readyToSwitchStatus,
        string? linkedRootCertificateThumbprint = null);

    /// <summary>
    /// Save the certificates of the components.
    /// </summary>
    /// <param name="dbContext">Instance of EF context.</param>
    /// <param name="componentConnectCertificates">List of new certificates.</param>
    /// <param name="rootCertificateThumbprint">Thumbprint of the certificate.</param>
    Task SaveComponentCertificatesAsync(ApplicationDbContext dbContext, List<ConnectCertificate> componentConnectCertificates, string rootCertificateThumbprint);

    /// <summary>
    /// Fetch certificates from the Root certificate thumbprint.
    /// </summary>
    /// <param name="context">An instance of the Database Context</param>
    /// <param name="rootCertificateThumbprint">Root certificate thumbprint</param>
    /// <param name="isActive">Used for fetching only active or only inactive non-root certificates.</param>
    /// <returns>List of Non-Root certificates</returns>
    IEnumerable<ConnectCertificate> FetchComponentCertificatesStatusFromRoot(ApplicationDbContext context, string rootCertificateThumbprint, bool? isActive); 

    /// <summary>
    /// Get Certificates for activation from the Root certificate thumbprint.
    /// </summary>
    /// <param name="dbContext">Instance of EF context.</param>
    /// <param name="thumbprint">Root certificate thumbprint.</param>
    /// <returns>The Root and component certificates.</returns>
    Task<List<ConnectCertificate>> GetCertificatesForActivationFromRootAsync(ApplicationDbContext dbContext, string thumbprint);

    /// <summary>
    /// Retrieves all certificates which are ready to switch and belong to the provided protocol and root certificate.
    /// protN is for CloudLink and protW is for device websocket what switches in next multicast HTTPS cron job.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="protocolName">The certificate protokol e.g. "protN" or "protW".</param>
    /// <param name="rootCertificateThumbprint">The thumbprint of the root certificate.</param>
    /// <returns>A collection of connect certificates that are in ready to switch and belong to the provided stack and root certificate.</returns>
    IEnumerable<ConnectCertificate> GetReadyToSwitchCertificateByProtocol(ApplicationDbContext dbContext, string protocolName, string rootCertificateThumbprint);

    /// <summary>
    /// Retrieves all Connect certificates of Https type that are ready to switch and belong to the provided protocol and root certificate
    /// for Agent or TS Core. This is for the CloudLink and TS Core AWS cluster, since _all_ instances need to be updated before
    /// switching.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="protocolName">The certificate protokol e.g. "protN" or "protW".</param>
    /// <param name="rootCertificateThumbprint">The thumbprint of the root certificate.</param>
    /// <param name="components">The component types to search certificates for</param>
    /// <returns>A collection of connect certificates that are in ready to switch and belong to the provided stack and root certificate.</returns>
    Task<IEnumerable<ConnectCertificate>> GetAllReadyToSwitchCertificateByProtocolAndComponentAsync(
        ApplicationDbContext dbContext,
        string protocolName,
        string rootCertificateThumbprint,
        string[] components);

    /// <summary>
    /// Update the action status of the Certificate record resource after the certificate is deployed to the Root Component.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="thumbprint">Thumbprint of the Root certificate.</param>
    /// <param name="componentType">The component type applying to the certificate.</param>
    /// <param name="readyToSwitchStatus">The certificate status to set as ready to switch.</param>
    /// <param name="actionFailedStatus">The certificate status to set as action failed.</param>
    /// <param name="linkedRootCertificateThumbprint">For `https` component certificate, the linked root certificate thumbprint.</param>
    Task UpdateCertificateActivationActionResponse(
        ApplicationDbContext dbContext,
        string thumbprint,
        ComponentType? componentType,
        bool readyToSwitchStatus,
        bool actionFailedStatus,
        string? linkedRootCertificateThumbprint = null);

    /// <summary>
    /// Update the Component certificates once the Component activation is success.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="component">The component type applying to the certificate.</param>
    /// <param name="certificateType">The certificate type applying to the certificate.</param>
    /// <param name="certificateThumbprint">Thumbprint of the certificate.</param>
    /// <param name="linkedRootCertificateThumbprint">For `https` component certificate, the linked root certificate thumbprint.</param>
    Task UpdateComponentCertificateOnActivationSuccessAsync(
        ApplicationDbContext dbContext,
        ComponentType component,
        string certificateType,
        string certificateThumbprint,
        string? linkedRootCertificateThumbprint = null);

    /// <summary>
    /// Activate all the certificate records of the Management server within the same root.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="rootCertificateThumbprint">The thumbprint of the certificate.</param>
    /// <param name="wsCertificateThumbprint">The thumbprint of the websocket certificate.</param>
    /// <param name="jwtTokenThumbprint">The thumbprint of the JWT token.</param>
    Task ActivateMsNonClusterCertificates(
        ApplicationDbContext dbContext, 
        string rootCertificateThumbprint,
        string wsCertificateThumbprint,
        string jwtTokenThumbprint);

    /// <summary>
    /// Update the `IsActive` field to `true` for all the certificate records from the thumbprint list.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="thumbprintList">All the thumbprints connected with the root.</param>
    /// <param name="activationStatus">The activation status.</param>
    /// <returns>The list of connect certificates with Https type.</returns>
    Task<List<ConnectCertificate>> UpdateIsActiveForAllConnectedCertificates(ApplicationDbContext context, List<(string thumbprint, ComponentType? componentType)> thumbprintList, bool activationStatus);

    /// <summary>
    /// Validate the linked certificates of the agent.
    /// If no certificates are deployed and not ready to switch then returns true else false.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="rootCertificateThumbprint">The thumbprint of the root certificate.</param>
    /// <returns>True, if no certificates are deployed or ready to switch else False.</returns>
    Task<bool> ValidateComponentCertificatesNotDeployed(ApplicationDbContext context, string rootCertificateThumbprint);

    /// <summary>
    /// Find whether any websocket certificates are not ready to switch.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="rootCertificateThumbprint">The root certificate thumbprint.</param>
    /// <returns>True if found.</returns>
    bool IfExistsWebSocketCertificatesNotReadyToSwitch(ApplicationDbContext dbContext, string rootCertificateThumbprint);

    /// <summary>
    /// Checks whether both active and inactive certificate sets exists for all the components.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="rootCertificateThumbprint">The root certificate thumbprint.</param>
    /// <returns>True if exists.</returns>
    bool CheckActiveInactiveSetExists(ApplicationDbContext dbContext, string rootCertificateThumbprint);

    /// <summary>
    /// Delete the certificate from the database with the provided thumbprints
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="thumbprints">List of thumbprints connected with the certificates that are required to be soft deleted from the database.</param>
    Task DeleteCertificateWithThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> thumbprints);

    /// <summary>
    /// Delete all the certificates from the database with the root certificate thumbprints
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="rootCertificateThumbprints">List of root certificate thumbprints to be soft deleted from the database.</param>
    Task DeleteAllComponentCertificatesFromRootThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> rootCertificateThumbprints);

    /// <summary>
    /// Get the certificates, including the private portion of the active HTTPS CA signed certificate.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <returns>The Http Certificate.</returns>
    Task<ConnectCertificate> GetActiveSystemRootAsync(ApplicationDbContext dbContext);

    /// <summary>
    /// Get the certificates, including the private portion of the active HTTPS CA signed certificate.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <returns>The Http Certificate.</returns>
    Task<ConnectCertificate> FetchActiveHttpsCertificateAsync(ApplicationDbContext dbContext);

    /// <summary>
    /// Fetch the active certificates for respective component and certificate type
    /// if the certificate Type is Https, and the component is multicast, we need to fetch the active Devsoti certificate
    /// For other component, we need to fetch the active certificate based on the type and component
    /// For Multicast, there is no need to fetch with the websocket certificate since its always Devsoti
    /// For the Ios Multicast, fetch certificate based on the componentId as well.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="rootCertificateThumbprint">Thumbprint of the root Certificate.</param>
    /// <param name="component">The component type.</param>
    /// <param name="type">ConnectCertificate type.</param>
    /// <param name="protocol">Device Protocol type.</param>
    /// <param name="componentId">The component identifier for looking up the associated certificate.</param>
    /// <returns>The active certificate.</returns>
    Task<ConnectCertificate> FetchActiveCertificateAsync(
        ApplicationDbContext dbContext,
        string rootCertificateThumbprint,
        ComponentType component,
        CertificateType type,
        Protocol protocol,
        string? componentId = null);

    /// <summary>
    /// Fetch the active certificates for respective component and certificate type
    /// if the certificate Type is Https, the protocol is multicast, and the component (ios, fota, adhoc, mobile) is multicast-or-mobile, we need to fetch the active Devsoti certificate
    /// For other component, we need to fetch the active certificate based on the type and component
    /// For Multicast, there is no need to fetch with the websocket certificate since its always Devsoti
    /// For the Ios Multicast, fetch certificate based on the componentId as well.
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="type">ConnectCertificate type.</param>
    /// <param name="protocol">Device Protocol type.</param>
    /// <param name="componentId">The component identifier for looking up the associated certificate.</param>
    /// <returns>The active certificate.</returns>
    Task<ConnectCertificate> FetchActiveCertificateAsync(
        ApplicationDbContext dbContext,
        CertificateType type,
        Protocol protocol,
        string? componentId = null);

    /// <summary>
    /// Checks if the file name is already present in the Db
    /// </summary>
    /// <param name="dbContext">Instance of the database context.</param>
    /// <param name="fileName">File Name whose duplicacy needs to be checked.</param>
    /// <returns>True if duplicate file name is found, else False.</returns>
    Task<bool> IsDuplicateFileNameAsync(ApplicationDbContext dbContext, string fileName);

    /// <summary>
    /// Link the independent HTTP certificates with the new root certificate.
    /// </summary>
    /// <param name="newRootCertThumbprint">The new root cert thumbprint to link independent HTTP certificates to.</param>
    Task LinkIndependentHttpCertificateWithNewRootAsync(ApplicationDbContext context, string newRootCertThumbprint);

    /// <summary>
    /// Converts the Data To Extract Certificate Object and Password from it.
    /// </summary>
    /// <param name="connectCertificate">The Db Data Entity</param>
    /// <returns>Target Dto Object for Certificate and Password</returns>
    (byte[] certificateFile, string certificatePassword) ExtractCertificateAndPasswordFromDbObject(ConnectCertificate connectCertificate);

    /// <summary>
    /// Get public portion of Connect root certificate
    /// </summary>
    string GetPublicPortionOfConnectRootCertificate(ApplicationDbContext context);

    /// <summary>
    /// Remove linked certificates
    /// </summary>
    Task RemoveLinkedTrustStoreCertificatesAsync(ApplicationDbContext context, string rootCertificateThumbprint, string[] componentTypes);

    /// <summary>
    /// Populate certificate key length and key algorithm for a certificate
    /// </summary>
    void PopulateCertificateKeyLength(
        ApplicationDbContext context, 
        int itemId, 
        int keyLengthBits, 
        CertificateKeyAlgorithm keyAlgorithm);
}
