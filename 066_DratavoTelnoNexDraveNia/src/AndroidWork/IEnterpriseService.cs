using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    using System.Collections.Generic;

    using Dratavo.TelnoNex.DraveNia.AndroidWork.DevicePolicy;
    using Dratavo.TelnoNex.DraveNia.AndroidWork.NotificationSet;

    /// <summary>
    /// The enterprise service.
    /// </summary>
    [ServiceContract]
    public interface IEnterpriseService
    {
        #region Enterprise

        /// <summary>
        /// The add enterprise binding.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="addEnterpriseBindingRequest">The add enterprise binding request.</param>
        /// <param name="authorization">The authorization.</param>
        /// <returns>
        /// Enterprise response object decorated with service account info and Google Play enterprise binding token.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        EnterpriseBinding AddEnterpriseBinding(
            McInstallationData installationData,
            AddEnterpriseBindingRequest addEnterpriseBindingRequest,
            DraveNia.AndroidWork.Authorization authorization);

        /// <summary>
        /// The generate sign up url.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="generateSignupUrlRequest">The generate signup url request.</param>
        /// <returns>
        /// Signup url to generate Google Play enterprise binding token.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        SignupInfo GenerateSignupUrl(
            McInstallationData installationData, 
            GenerateSignupUrlRequest generateSignupUrlRequest);

        /// <summary>
        /// The complete signup.
        /// </summary>
        /// <param name="installationData">
        /// The installation data.
        /// </param>
        /// <param name="completeSignupRequest">
        /// The complete signup request.
        /// </param>
        /// <returns>
        /// Enterprise response object decorated with service account info and Google Play enterprise binding token.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        EnterpriseBinding CompleteSignup(
            McInstallationData installationData, 
            CompleteSignupRequest completeSignupRequest);

        /// <summary>
        /// The request user token.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="accountToken">The account token.</param>
        /// <returns>
        /// User token for web-based console or restricted managed Google Play account.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        UserToken RequestUserToken(McInstallationData installationData, RequestAccountToken accountToken);

        /// <summary>
        /// The create user.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="androidUser">The android user.</param>
        /// <returns>The created user.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        UserResponse CreateUser(
            McInstallationData installationData, 
            RequestAndroidUser androidUser);

        /// <summary>
        /// The delete enterprise binding.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void DeleteEnterpriseBinding(McInstallationData installationData, EnterpriseRequest request);

        /// <summary>
        /// The get enterprise binding by domain.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The enterprise binding by domain.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        EnterpriseBinding GetEnterpriseBindingByDomain(
            McInstallationData installationData, GetEnterpriseByDomainRequest request);

        /// <summary>
        /// The get product collections.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The array of product collections by domain.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductCollection[] GetProductCollections(
            McInstallationData installationData, 
            GetProductCollectionsRequest request);

        /// <summary>
        /// The get collection viewers.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>
        /// List of collection viewers.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        User[] GetCollectionViewers(McInstallationData installationData, GetCollectionViewersRequest request);

        /// <summary>
        /// The get installed applications.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>List of installed applications.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductInstallation[] GetInstalledApplications(McInstallationData installationData, GetInstalledApplicationsRequest request);

        /// <summary>
        /// The get products capabilities.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>
        /// List of application capabilities.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductCapability[] GetProductsCapabilities(
            McInstallationData installationData,
            GetProductsCapabilitiesRequest request);

        /// <summary>
        /// The accept products capabilities.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void AcceptProductsCapabilities(
            McInstallationData installationData,
            AcceptProductsCapabilitiesRequest request);

        /// <summary>
        /// The add product collection.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>
        /// Created collection object.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductCollection AddProductCollection(
            McInstallationData installationData, AddProductCollectionRequest request);

        /// <summary>
        /// The update product collection.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void UpdateProductCollection(
            McInstallationData installationData, UpdateProductCollectionRequest request);

        /// <summary>
        /// The delete product collection.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void DeleteProductCollection(
            McInstallationData installationData, DeleteProductCollectionRequest request);

        /// <summary>
        /// The get user by email.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>
        /// The Android enterprise user by email.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        User GetUserByEmail(McInstallationData installationData, GetUserByEmailRequest request);

        /// <summary>
        /// Deletes user by id.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void DeleteUserById(McInstallationData installationData, UserRequest request);

        /// <summary>
        /// The add user as collection viewer.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void AddUserAsCollectionViewer(McInstallationData installationData, AddUserAsCollectionViewerRequest request);

        /// <summary>
        /// The remove user as collection viewer.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void RemoveUserAsCollectionViewer(McInstallationData installationData, RemoveUserAsCollectionViewerRequest request);

        /// <summary>
        /// The set product set whitelist for user.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void SetProductSetWhitelistForUser(McInstallationData installationData, SetAvailableProductSetRequest request);

        /// <summary>
        /// The remove product set whitelist for user.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void RemoveProductSetWhitelistForUser(McInstallationData installationData, SetAvailableProductSetRequest request);

        /// <summary>
        /// The get available product set for user.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="user">The user.</param>
        /// <returns>The available product set for user.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductSetResponse GetAvailableProductSetForUser(McInstallationData installationData, UserRequest user);

        /// <summary>
        /// The install application.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void InstallApplication(McInstallationData installationData, ApplicationInstallationRequest request);

        /// <summary>
        /// The uninstall application.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void UninstallApplication(McInstallationData installationData, ApplicationUninstallationRequest request);

        /// <summary>
        /// The get products.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The array of products.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ProductBatchItem[] GetProducts(McInstallationData installationData, GetProductsRequest request);

        /// <summary>
        /// The get group licenses.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The array of group licenses.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        GroupLicense[] GetGroupLicenses(McInstallationData installationData, EnterpriseRequest request);

        /// <summary>
        /// The set device account state.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void SetDeviceAccountState(McInstallationData installationData, SetDeviceAccountStateRequest request);

        /// <summary>
        /// The get device account state.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The device account state.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        DeviceAccountState GetDeviceAccountState(McInstallationData installationData, GetDeviceAccountStateRequest request);

        /// <summary>
        /// The update enterprise binding.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void UpdateEnterpriseBinding(McInstallationData installationData, UpdateEnterpriseBindingRequest request);

        /// <summary>
        /// The update app configuration.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ManagedConfigurations.UpdateProductConfigurationResponse UpdateProductConfiguration(McInstallationData installationData, ManagedConfigurations.UpdateProductConfigurationRequest request);

        /// <summary>
        /// The remove app configuration.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="appConfigRequest">The app configuration request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void RemoveProductConfiguration(McInstallationData installationData, ManagedConfigurations.ProductConfigurationRequest appConfigRequest);

        /// <summary>
        /// Creates the web token.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>Editable identifier to be used by web apps.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        string CreateWebToken(McInstallationData installationData, WebTokenRequest request);

		/// <summary>
		/// Creates the zero-touch web token.
		/// </summary>
		/// <param name="installationData">The installation data.</param>
		/// <param name="request">The request.</param>
		/// <returns>Editable identifier to be used by web apps.</returns>
		[OperationContract]
		[FaultContract(typeof(ServerError))]
		string CreateZeroTouchWebToken(McInstallationData installationData, WebTokenRequest request);

        /// <summary>
        /// The update device policy.
        /// </summary>
        /// <param name="installationData">
        /// The installation data.
        /// </param>
        /// <param name="request">
        /// The set policy request.
        /// </param>
        /// <returns>
        /// The policy response.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        UpdateDevicePolicyResponse UpdateDevicePolicy(McInstallationData installationData, UpdateDevicePolicyRequest request);

        /// <summary>
        /// The update device resource.
        /// </summary>
        /// <param name="installationData">
        /// The installation data.
        /// </param>
        /// <param name="request">
        /// The set resource request.
        /// </param>
        /// <returns>
        /// The policy response.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        UpdateDevicePolicyResponse UpdateDeviceResource(McInstallationData installationData, UpdateDeviceResourceRequest request);

        /// <summary>
        /// The agent uses this to pull next notification.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>
        /// Next available notification set.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        NotificationSet.NotificationSet PullNotificationSet(McInstallationData installationData, PullNotificationSetRequest request);

        /// <summary>
        /// The sent ack once it has been processed.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void AcknowledgeNotificationSet(McInstallationData installationData, AcknowledgeNotificationSetRequest request);

        /// <summary>
        /// The get device details.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>Device details.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        AndroidWork.Device GetDeviceDetails(McInstallationData installationData, GetDeviceDetailsRequest request);

        /// <summary>
        /// Requests the agent device to upload its reports.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void ForceReportUpload(McInstallationData installationData, ForceReportUploadRequest request);

        /// <summary>
        /// Used for store layout.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The set store layout request.</param>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void SetStoreLayout(McInstallationData installationData, SetStoreLayoutRequest request);

        /// <summary>
        /// The get version.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <returns>The service version.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        string GetVersion(McInstallationData installationData);

        /// <summary>
        /// Used for service account AndroidManagementService.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>Service account token.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        AndroidManagementServiceAccount RequestEnterpriseServiceAccountToken(McInstallationData installationData, EnterpriseRequest request);

        /// <summary>
        /// The batch install and uninstall applications.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The array of results for install and uninstall operations.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ApplicationStatus[] BatchInstallUninstallApplications(McInstallationData installationData, ApplicationInstallUninstallRequest request);

        /// <summary>
        /// The batch update app configuration.
        /// </summary>
        /// <param name="installationData">The installation data.</param>
        /// <param name="request">The request.</param>
        /// <returns>The array of results for update app configuration.</returns>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        ManagedConfigurations.ProductStatus[] BatchUpdateProductConfiguration(McInstallationData installationData, ManagedConfigurations.BatchProductConfigurationRequest request);
        #endregion
    }
}
