using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Defines the contract for a certificate service that manages the creation of PFX, updating and deletion in the database.
    /// </summary>
    public interface ICertificateDatabaseService
    {
        /// <summary>
        /// Gets the certificate raw data.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="certificateType">The certificate type to look for. </param>
        /// <param name="componentType">The system component type to look for. </param>
        /// <param name="protocol">The protocol type to look for. </param>
        /// <returns>The certificate with raw data.</returns>
        Task<ConnectCertificate> GetCertificateRawData(ApplicationDbContext dbContext, CertificateType certificateType, ComponentType componentType, Protocol protocol);

        /// <summary>
        /// Add certificate data.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="connectCertificate">The <see cref="ConnectCertificate"/> certificate</param>
        Task<ConnectCertificate> AddCertificateDataAsync(ApplicationDbContext dbContext, ConnectCertificate connectCertificate);

        /// <summary>
        /// Gets certificate information.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="certificateType">Certificate type, Set null to fetch all certificates.</param>
        /// <param name="excludeLinked">Exclude linked certificates.</param>
        /// <param name="sortProperty">The property by which to sort.</param>
        /// <param name="sortAsc">True, if sort should be ascending.</param>
        /// <param name="skip">Number of items to skip.</param>
        /// <param name="take">Number of items to take.</param>
        PaginatedItems<ConnectCertificate> GetCertificatesInfo(ApplicationDbContext dbContext, string certificateType, bool excludeLinked, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Get an installed system certificate's data.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">The thumbprint of the root certificate linked with the system certificate.</param>
        ConnectCertificate GetEarliestSystemCertificate(ApplicationDbContext dbContext, string rootCertificateThumbprint);

        /// <summary>
        /// Gets list of certificates by ids.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="certificateIds">Ids of the certificates to fetch.</param>
        /// <param name="certificateType">Type of the certificates to fetch.</param>
        public Task<List<ConnectCertificate>> GetCertificatesInfoAsync(ApplicationDbContext dbContext, IEnumerable<int> certificateIds, string certificateType);

        /// <summary>
        /// Gets all the component certificates from given root certificate thumbprint.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprint">The thumbprint of the root certificate.</param>
        /// <param name="deploymentStatus">The value to check if only deployed component certificates to be retrieved.</param>
        public Task<List<ConnectCertificate>> GetAllComponentCertificatesFromRootCertificateAsync(ApplicationDbContext dbContext, string thumbprint, bool deploymentStatus);

        /// <summary>
        /// Update the stored deployment and ready to switch status for all matching certificates from agent after running deployment action.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprint">Certificate thumbprint.</param>
        /// <param name="componentType">System Component Type. Will be null for root.</param>
        /// <param name="deploymentStatus">Certificate deployment status.</param>
        /// <param name="readyToSwitchStatus">Ready to switch status for the certificates.</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        public Task UpdateCertificateDeploymentActionResponse(ApplicationDbContext dbContext, string thumbprint, ComponentType? componentType, bool deploymentStatus, bool readyToSwitchStatus, string linkedRootCertificateThumbprint = null);

        /// <summary>
        /// Saves the new component certificates to the database based on provided data.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="componentConnectCertificates">Certificates to save.</param>
        /// <param name="rootCertificateThumbprint">Root certificate thumbprint.</param>
        public Task SaveComponentCertificatesAsync(ApplicationDbContext dbContext, List<ConnectCertificate> componentConnectCertificates, string rootCertificateThumbprint);

        /// <summary>
        /// Get certificate deployment status for component certificates.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate to search for.</param>
        /// <param name="isActive">Active flag.</param>
        IEnumerable<ConnectCertificate> FetchComponentCertificatesStatusFromRoot(ApplicationDbContext context, string rootCertificateThumbprint, bool? isActive);

        /// <summary>
        /// Gets all the certificates from given root certificate thumbprint that are ready for activation.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprint">The thumbprint of the root certificate.</param>
        public Task<List<ConnectCertificate>> GetCertificatesForActivationFromRootAsync(ApplicationDbContext dbContext, string thumbprint);

        /// <summary>
        /// Fetch the certificate with matching root certificate thumbprint and protocol using a query. The returned certificate must be ready for activation for the selected protocol.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate to search for.</param>
        public IEnumerable<ConnectCertificate> GetReadyToSwitchCertificateByProtocol(ApplicationDbContext dbContext, string protocolName, string rootCertificateThumbprint);

        /// <summary>
        /// Fetch the certificate with matching root certificate thumbprint and protocol using a query. The returned certificate must be ready for activation for the selected protocol 
        /// and its ComponentType should be contained in ComponentType list.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate to search for.</param>
        /// <param name="components">Array of Components.</param>
        public Task<IEnumerable<ConnectCertificate>> GetAllReadyToSwitchCertificateByProtocolAndComponentAsync(ApplicationDbContext dbContext, string protocolName, string rootCertificateThumbprint,string[] components);

        /// <summary>
        /// Updates the stored Ready to switch status for all matching certificates from agent after running activation action.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprint">Certificate thumbprint.</param>
        /// <param name="componentType">System Component Type. Will be null for root.</param>
        /// <param name="readyToSwitchStatus">Ready to switch status for the certificates.</param>
        /// <param name="actionFailedStatus">Indicates if an action was carried out with a failed status.</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        public Task UpdateCertificateActivationActionResponse(ApplicationDbContext dbContext, string thumbprint, ComponentType? componentType, bool readyToSwitchStatus, bool actionFailedStatus, string linkedRootCertificateThumbprint = null);

        /// <summary>
        /// Updates the Active state of a certificate once Certificate Rotation action has been completed.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="component">System Component Type.</param>
        /// <param name="certificateType">Certificate Type.</param>
        /// <param name="certificateThumbprint">Certificate thumbprint.</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        Task UpdateComponentCertificateOnActivationSuccessAsync(ApplicationDbContext dbContext, ComponentType component, string certificateType, string certificateThumbprint, string linkedRootCertificateThumbprint = null);

        /// <summary>
        /// Activation function to calculate the thumbprint value and activate server and root certificates.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Root certificate thumbprint.</param>
        /// <param name="wsCertificateThumbprint">WebSocket certificate thumbprint.</param>
        /// <param name="jwtTokenThumbprint">JWT certificate thumbprint.</param>
        Task ActivateMsNonClusterCertificates(ApplicationDbContext dbContext,
            string rootCertificateThumbprint, string wsCertificateThumbprint, string jwtTokenThumbprint);

        /// <summary>
        /// Updates the IsActive for the certificates matching the thumbprints.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprintList">List of certificate thumbprints.</param>
         /// <param name="activationStatus">Status of the certificate.</param>
        Task<List<ConnectCertificate>> UpdateIsActiveForAllConnectedCertificates(ApplicationDbContext context, List<(string Thumbprint, ComponentType? ComponentType)> thumbprintList, bool activationStatus);

         /// <summary>
        /// Validates whether the component certificates about to attempt deletion have been deployed.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        Task<bool> ValidateComponentCertificatesNotDeployed(ApplicationDbContext context, string rootCertificateThumbprint);

        /// <summary>
        /// Used to check rotation scenario when websocket certificates is not ready to switch.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        bool IfExistsWebSocketCertificatesNotReadyToSwitch(ApplicationDbContext dbContext, string rootCertificateThumbprint);

        /// <summary>
        /// Used to check rotation scenario whether inactive certificate exists.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate that the component certificates are linked to.</param>
        bool CheckActiveInactiveSetExists(ApplicationDbContext dbContext, string rootCertificateThumbprint);

        /// <summary>
        /// Delete certificate with given thumbprints from the db.
        /// Delete active certificates if they have no links, otherwise set it to unlinked.
        /// Always delete inactive certificates.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="thumbprints">Thumbprints of certificates to decide and delete.</param>
        public Task DeleteCertificateWithThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> thumbprints);

        /// <summary>
        /// Deletes all component (non-root) certificates linked to the given root certificates.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprints">Thumbprints of root certificates whose linked certificates are to be removed.</param>
        public Task DeleteAllComponentCertificatesFromRootThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> rootCertificateThumbprints);

        /// <summary>
        /// Get Active System Root certificate.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        public Task<ConnectCertificate> GetActiveSystemRootAsync(ApplicationDbContext dbContext);

        /// <summary>
        /// Get Active HTTPS certificate.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        public Task<ConnectCertificate> FetchActiveHttpsCertificateAsync(ApplicationDbContext dbContext);

        /// <summary>
        /// Fetches Certificate with the specified features.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint"><see cref="ConnectCertificate.LinkedRootCertificateThumbprint"/>.</param>
        /// <param name="component"><see cref="ConnectCertificate.ComponentType"/>.</param>
        /// <param name="type"><see cref="ConnectCertificate.CertificateType"/>.</param>
        /// <param name="protocol"><see cref="ConnectCertificate.Protocol"/>.</param>
        /// <param name="componentId"><see cref="ConnectCertificate.ComponentId"/>.</param>
        Task<ConnectCertificate> FetchActiveCertificateAsync(ApplicationDbContext dbContext,
           string rootCertificateThumbprint, ComponentType component, CertificateType type, Protocol protocol, string componentId = null);

        /// <summary>
        /// Fetches Certificate with the specified features.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="type"><see cref="ConnectCertificate.CertificateType"/>.</param>
        /// <param name="protocol"><see cref="ConnectCertificate.Protocol"/>.</param>
        /// <param name="componentId"><see cref="ConnectCertificate.ComponentId"/>.</param>
        Task<ConnectCertificate> FetchActiveCertificateAsync(ApplicationDbContext dbContext,
           CertificateType type, Protocol protocol, string componentId = null);

        /// <summary>
        /// Checks if a certificate with the given filename already exists in the database.
        /// </summary>
        /// <param name="dbContext">Instance of the ApplicationDbContext.</param>
        /// <param name="fileName">FileName to search for.</param>
        Task<bool> IsDuplicateFileNameAsync(ApplicationDbContext dbContext, string fileName);

        /// <summary>
        /// Links all independent HTTPS server certificates with the provided new root certificate. Should be used to relink all independent certs with an updated/new root.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="newRootCertThumbprint">Thumbprint of updated/new root certificate.</param>
        Task LinkIndependentHttpCertificateWithNewRootAsync(ApplicationDbContext context, string newRootCertThumbprint);

        /// <summary>
        /// Extracts the certificate data (in byte[]) and the certificate password from a certificate stored in the DB.
        /// </summary>
        /// <param name="connectCertificate">Instance of <see cref="ConnectCertificate"/>.</param>
        (byte[] certBytes, string certPw) ExtractCertificateAndPasswordFromDbObject(ConnectCertificate connectCertificate);

        /// <summary>
        /// Get the public certificate from current connect root certificate.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        string GetPublicPortionOfConnectRootCertificate(ApplicationDbContext context);

        /// <summary>
        ///  Remove all trust certificates linked to libs and services agents.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate.</param>
        /// <param name="componentTypes">Agent Types.</param>
        Task RemoveLinkedTrustStoreCertificatesAsync(ApplicationDbContext context, string rootCertificateThumbprint, string[] componentTypes);
    }
}
