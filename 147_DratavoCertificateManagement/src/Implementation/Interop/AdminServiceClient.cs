#pragma warning disable 1591

namespace Dratavo.CertificateManagement.Implementation.Interop {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class AdminServiceClient : System.ServiceModel.ClientBase<AdminService>, AdminService {
        
        public AdminServiceClient() {
        }
        
        public AdminServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        loginResponse AdminService.login(loginRequest request) {
            return base.Channel.login(request);
        }
        
        public LoginResult login(LoginCallParms loginCallParms) {
            loginRequest inValue = new loginRequest();
            inValue.loginCallParms = loginCallParms;
            loginResponse retVal = ((AdminService)(this)).login(inValue);
            return retVal.loginReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        logoutResponse AdminService.logout(logoutRequest request) {
            return base.Channel.logout(request);
        }
        
        public void logout() {
            logoutRequest inValue = new logoutRequest();
            AdminService inValue2 = ((AdminService)(this));
            inValue2.logout(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        changePasswordResponse AdminService.changePassword(changePasswordRequest request) {
            return base.Channel.changePassword(request);
        }
        
        public LoginResult changePassword(ChangePasswordCallParms changePasswordCallParms) {
            changePasswordRequest inValue = new changePasswordRequest();
            inValue.changePasswordCallParms = changePasswordCallParms;
            return ((AdminService)(this)).changePassword(inValue).changePasswordReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        keepAliveResponse AdminService.keepAlive(keepAliveRequest request) {
            return base.Channel.keepAlive(request);
        }
        
        public void keepAlive(NameValue[] keepAliveCallParms) {
            keepAliveRequest inValue = new keepAliveRequest();
            inValue.keepAliveCallParms = keepAliveCallParms;
            ((AdminService)(this)).keepAlive(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pingResponse AdminService.ping(pingRequest request) {
            return base.Channel.ping(request);
        }
        
        public void ping(NameValue[] pingCallParms) {
            pingRequest inValue = new pingRequest();
            inValue.pingCallParms = pingCallParms;
            ((AdminService)(this)).ping(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        licenseGetResponse AdminService.licenseGet(licenseGetRequest request) {
            return base.Channel.licenseGet(request);
        }
        
        public LicenseInfo licenseGet(NameValue[] licenseGetCallParms) {
            licenseGetRequest inValue = new licenseGetRequest();
            inValue.licenseGetCallParms = licenseGetCallParms;
            return ((AdminService)(this)).licenseGet(inValue).licenseGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        licenseSetResponse AdminService.licenseSet(licenseSetRequest request) {
            return base.Channel.licenseSet(request);
        }
        
        public LicenseInfo licenseSet(LicenseSetCallParms licenseSetCallParms) {
            licenseSetRequest inValue = new licenseSetRequest();
            inValue.licenseSetCallParms = licenseSetCallParms;
            return ((AdminService)(this)).licenseSet(inValue).licenseSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        licenseCheckResponse AdminService.licenseCheck(licenseCheckRequest request) {
            return base.Channel.licenseCheck(request);
        }
        
        public LicenseInfo licenseCheck(LicenseCheckCallParms licenseCheckCallParms) {
            licenseCheckRequest inValue = new licenseCheckRequest();
            inValue.licenseCheckCallParms = licenseCheckCallParms;
            return ((AdminService)(this)).licenseCheck(inValue).licenseCheckReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenLicenseGetResponse AdminService.tokenLicenseGet(tokenLicenseGetRequest request) {
            return base.Channel.tokenLicenseGet(request);
        }
        
        public TokenLicenseInfo tokenLicenseGet(NameValue[] tokenLicenseGetCallParms) {
            tokenLicenseGetRequest inValue = new tokenLicenseGetRequest();
            inValue.tokenLicenseGetCallParms = tokenLicenseGetCallParms;
            return ((AdminService)(this)).tokenLicenseGet(inValue).tokenLicenseGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenLicenseSetResponse AdminService.tokenLicenseSet(tokenLicenseSetRequest request) {
            return base.Channel.tokenLicenseSet(request);
        }
        
        public TokenLicenseInfo tokenLicenseSet(TokenLicenseSetCallParms tokenLicenseSetCallParms) {
            tokenLicenseSetRequest inValue = new tokenLicenseSetRequest();
            inValue.tokenLicenseSetCallParms = tokenLicenseSetCallParms;
            return ((AdminService)(this)).tokenLicenseSet(inValue).tokenLicenseSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenLicenseCheckResponse AdminService.tokenLicenseCheck(tokenLicenseCheckRequest request) {
            return base.Channel.tokenLicenseCheck(request);
        }
        
        public TokenLicenseInfo tokenLicenseCheck(TokenLicenseCheckCallParms tokenLicenseCheckCallParms) {
            tokenLicenseCheckRequest inValue = new tokenLicenseCheckRequest();
            inValue.tokenLicenseCheckCallParms = tokenLicenseCheckCallParms;
            return ((AdminService)(this)).tokenLicenseCheck(inValue).tokenLicenseCheckReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLicenseGetResponse AdminService.smartCredentialLicenseGet(smartCredentialLicenseGetRequest request) {
            return base.Channel.smartCredentialLicenseGet(request);
        }
        
        public SmartCredentialLicenseInfo smartCredentialLicenseGet(NameValue[] smartCredentialLicenseGetCallParms) {
            smartCredentialLicenseGetRequest inValue = new smartCredentialLicenseGetRequest();
            inValue.smartCredentialLicenseGetCallParms = smartCredentialLicenseGetCallParms;
            return ((AdminService)(this)).smartCredentialLicenseGet(inValue).smartCredentialLicenseGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLicenseSetResponse AdminService.smartCredentialLicenseSet(smartCredentialLicenseSetRequest request) {
            return base.Channel.smartCredentialLicenseSet(request);
        }
        
        public SmartCredentialLicenseInfo smartCredentialLicenseSet(SmartCredentialLicenseSetCallParms smartCredentialLicenseSetCallParms) {
            smartCredentialLicenseSetRequest inValue = new smartCredentialLicenseSetRequest();
            inValue.smartCredentialLicenseSetCallParms = smartCredentialLicenseSetCallParms;
            return ((AdminService)(this)).smartCredentialLicenseSet(inValue).smartCredentialLicenseSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLicenseCheckResponse AdminService.smartCredentialLicenseCheck(smartCredentialLicenseCheckRequest request) {
            return base.Channel.smartCredentialLicenseCheck(request);
        }
        
        public SmartCredentialLicenseInfo smartCredentialLicenseCheck(SmartCredentialLicenseCheckCallParms smartCredentialLicenseCheckCallParms) {
            smartCredentialLicenseCheckRequest inValue = new smartCredentialLicenseCheckRequest();
            inValue.smartCredentialLicenseCheckCallParms = smartCredentialLicenseCheckCallParms;
            return ((AdminService)(this)).smartCredentialLicenseCheck(inValue).smartCredentialLicenseCheckReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        systemInfoGetResponse AdminService.systemInfoGet(systemInfoGetRequest request) {
            return base.Channel.systemInfoGet(request);
        }
        
        public SystemInfo systemInfoGet(NameValue[] systemInfoGetCallParms) {
            systemInfoGetRequest inValue = new systemInfoGetRequest();
            inValue.systemInfoGetCallParms = systemInfoGetCallParms;
            return ((AdminService)(this)).systemInfoGet(inValue).systemInfoGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        partitionCreateResponse AdminService.partitionCreate(partitionCreateRequest request) {
            return base.Channel.partitionCreate(request);
        }
        
        public void partitionCreate(PartitionCreateCallParms partitionCreateCallParms) {
            partitionCreateRequest inValue = new partitionCreateRequest();
            inValue.partitionCreateCallParms = partitionCreateCallParms;
            ((AdminService)(this)).partitionCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        partitionDeleteResponse AdminService.partitionDelete(partitionDeleteRequest request) {
            return base.Channel.partitionDelete(request);
        }
        
        public void partitionDelete(PartitionDeleteCallParms partitionDeleteCallParms) {
            partitionDeleteRequest inValue = new partitionDeleteRequest();
            inValue.partitionDeleteCallParms = partitionDeleteCallParms;
            ((AdminService)(this)).partitionDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        partitionGetResponse AdminService.partitionGet(partitionGetRequest request) {
            return base.Channel.partitionGet(request);
        }
        
        public PartitionInfo partitionGet(PartitionGetCallParms partitionGetCallParms) {
            partitionGetRequest inValue = new partitionGetRequest();
            inValue.partitionGetCallParms = partitionGetCallParms;
            return ((AdminService)(this)).partitionGet(inValue).partitionGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        partitionSetResponse AdminService.partitionSet(partitionSetRequest request) {
            return base.Channel.partitionSet(request);
        }
        
        public void partitionSet(PartitionSetCallParms partitionSetCallParms) {
            partitionSetRequest inValue = new partitionSetRequest();
            inValue.partitionSetCallParms = partitionSetCallParms;
            ((AdminService)(this)).partitionSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        partitionListResponse AdminService.partitionList(partitionListRequest request) {
            return base.Channel.partitionList(request);
        }
        
        public PartitionInfoList partitionList(NameValue[] partitionListCallParms) {
            partitionListRequest inValue = new partitionListRequest();
            inValue.partitionListCallParms = partitionListCallParms;
            return ((AdminService)(this)).partitionList(inValue).partitionListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ipLocationGetResponse AdminService.ipLocationGet(ipLocationGetRequest request) {
            return base.Channel.ipLocationGet(request);
        }
        
        public IPLocation ipLocationGet(IPLocationGetCallParms ipLocationGetCallParms) {
            ipLocationGetRequest inValue = new ipLocationGetRequest();
            inValue.ipLocationGetCallParms = ipLocationGetCallParms;
            return ((AdminService)(this)).ipLocationGet(inValue).ipLocationGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        countryGetResponse AdminService.countryGet(countryGetRequest request) {
            return base.Channel.countryGet(request);
        }
        
        public CountryInfo countryGet(CountryGetCallParms countryGetCallParms) {
            countryGetRequest inValue = new countryGetRequest();
            inValue.countryGetCallParms = countryGetCallParms;
            return ((AdminService)(this)).countryGet(inValue).countryGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        countryListResponse AdminService.countryList(countryListRequest request) {
            return base.Channel.countryList(request);
        }
        
        public CountryInfo[] countryList(NameValue[] countryListCallParms) {
            countryListRequest inValue = new countryListRequest();
            inValue.countryListCallParms = countryListCallParms;
            return ((AdminService)(this)).countryList(inValue).countryListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        regionGetResponse AdminService.regionGet(regionGetRequest request) {
            return base.Channel.regionGet(request);
        }
        
        public RegionInfo regionGet(RegionGetCallParms regionGetCallParms) {
            regionGetRequest inValue = new regionGetRequest();
            inValue.regionGetCallParms = regionGetCallParms;
            return ((AdminService)(this)).regionGet(inValue).regionGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        regionListResponse AdminService.regionList(regionListRequest request) {
            return base.Channel.regionList(request);
        }
        
        public RegionInfo[] regionList(RegionListCallParms regionListCallParms) {
            regionListRequest inValue = new regionListRequest();
            inValue.regionListCallParms = regionListCallParms;
            return ((AdminService)(this)).regionList(inValue).regionListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenVendorGetResponse AdminService.tokenVendorGet(tokenVendorGetRequest request) {
            return base.Channel.tokenVendorGet(request);
        }
        
        public TokenVendorInfo tokenVendorGet(TokenVendorGetCallParms tokenVendorGetCallParms) {
            tokenVendorGetRequest inValue = new tokenVendorGetRequest();
            inValue.tokenVendorGetCallParms = tokenVendorGetCallParms;
            return ((AdminService)(this)).tokenVendorGet(inValue).tokenVendorGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenVendorListResponse AdminService.tokenVendorList(tokenVendorListRequest request) {
            return base.Channel.tokenVendorList(request);
        }
        
        public TokenVendorInfo[] tokenVendorList(NameValue[] tokenVendorListCallParms) {
            tokenVendorListRequest inValue = new tokenVendorListRequest();
            inValue.tokenVendorListCallParms = tokenVendorListCallParms;
            return ((AdminService)(this)).tokenVendorList(inValue).tokenVendorListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        policyCreateResponse AdminService.policyCreate(policyCreateRequest request) {
            return base.Channel.policyCreate(request);
        }
        
        public void policyCreate(PolicyCreateCallParms policyCreateCallParms) {
            policyCreateRequest inValue = new policyCreateRequest();
            inValue.policyCreateCallParms = policyCreateCallParms;
            ((AdminService)(this)).policyCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        policyDeleteResponse AdminService.policyDelete(policyDeleteRequest request) {
            return base.Channel.policyDelete(request);
        }
        
        public void policyDelete(PolicyDeleteCallParms policyDeleteCallParms) {
            policyDeleteRequest inValue = new policyDeleteRequest();
            inValue.policyDeleteCallParms = policyDeleteCallParms;
            ((AdminService)(this)).policyDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        policyGetResponse AdminService.policyGet(policyGetRequest request) {
            return base.Channel.policyGet(request);
        }
        
        public PolicyInfo policyGet(PolicyGetCallParms policyGetCallParms) {
            policyGetRequest inValue = new policyGetRequest();
            inValue.policyGetCallParms = policyGetCallParms;
            return ((AdminService)(this)).policyGet(inValue).policyGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        policySetResponse AdminService.policySet(policySetRequest request) {
            return base.Channel.policySet(request);
        }
        
        public void policySet(PolicySetCallParms policySetCallParms) {
            policySetRequest inValue = new policySetRequest();
            inValue.policySetCallParms = policySetCallParms;
            ((AdminService)(this)).policySet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        policyListResponse AdminService.policyList(policyListRequest request) {
            return base.Channel.policyList(request);
        }
        
        public PolicyInfoList policyList(NameValue[] policyListCallParms) {
            policyListRequest inValue = new policyListRequest();
            inValue.policyListCallParms = policyListCallParms;
            return ((AdminService)(this)).policyList(inValue).policyListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSpecGetResponse AdminService.userSpecGet(userSpecGetRequest request) {
            return base.Channel.userSpecGet(request);
        }
        
        public UserSpecInfo userSpecGet(UserSpecGetCallParms userSpecGetCallParms) {
            userSpecGetRequest inValue = new userSpecGetRequest();
            inValue.userSpecGetCallParms = userSpecGetCallParms;
            return ((AdminService)(this)).userSpecGet(inValue).userSpecGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        cardSpecGetResponse AdminService.cardSpecGet(cardSpecGetRequest request) {
            return base.Channel.cardSpecGet(request);
        }
        
        public CardSpecInfo cardSpecGet(CardSpecGetCallParms cardSpecGetCallParms) {
            cardSpecGetRequest inValue = new cardSpecGetRequest();
            inValue.cardSpecGetCallParms = cardSpecGetCallParms;
            return ((AdminService)(this)).cardSpecGet(inValue).cardSpecGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pinSpecGetResponse AdminService.pinSpecGet(pinSpecGetRequest request) {
            return base.Channel.pinSpecGet(request);
        }
        
        public PINSpecInfo pinSpecGet(PinSpecGetCallParms pinSpecGetCallParms) {
            pinSpecGetRequest inValue = new pinSpecGetRequest();
            inValue.pinSpecGetCallParms = pinSpecGetCallParms;
            return ((AdminService)(this)).pinSpecGet(inValue).pinSpecGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        passwordRulesGetResponse AdminService.passwordRulesGet(passwordRulesGetRequest request) {
            return base.Channel.passwordRulesGet(request);
        }
        
        public PasswordRulesInfo passwordRulesGet(PasswordRulesGetCallParms passwordRulesGetCallParms) {
            passwordRulesGetRequest inValue = new passwordRulesGetRequest();
            inValue.passwordRulesGetCallParms = passwordRulesGetCallParms;
            return ((AdminService)(this)).passwordRulesGet(inValue).passwordRulesGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        permissionListResponse AdminService.permissionList(permissionListRequest request) {
            return base.Channel.permissionList(request);
        }
        
        public PermissionsList permissionList(NameValue[] permissionListCallParms) {
            permissionListRequest inValue = new permissionListRequest();
            inValue.permissionListCallParms = permissionListCallParms;
            return ((AdminService)(this)).permissionList(inValue).permissionListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ownRoleGetResponse AdminService.ownRoleGet(ownRoleGetRequest request) {
            return base.Channel.ownRoleGet(request);
        }
        
        public RoleInfoList ownRoleGet(NameValue[] ownRoleGetCallParms) {
            ownRoleGetRequest inValue = new ownRoleGetRequest();
            inValue.ownRoleGetCallParms = ownRoleGetCallParms;
            return ((AdminService)(this)).ownRoleGet(inValue).ownRoleGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        roleCreateResponse AdminService.roleCreate(roleCreateRequest request) {
            return base.Channel.roleCreate(request);
        }
        
        public void roleCreate(RoleCreateCallParms roleCreateCallParms) {
            roleCreateRequest inValue = new roleCreateRequest();
            inValue.roleCreateCallParms = roleCreateCallParms;
            ((AdminService)(this)).roleCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        roleDeleteResponse AdminService.roleDelete(roleDeleteRequest request) {
            return base.Channel.roleDelete(request);
        }
        
        public void roleDelete(RoleDeleteCallParms roleDeleteCallParms) {
            roleDeleteRequest inValue = new roleDeleteRequest();
            inValue.roleDeleteCallParms = roleDeleteCallParms;
            ((AdminService)(this)).roleDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        roleGetResponse AdminService.roleGet(roleGetRequest request) {
            return base.Channel.roleGet(request);
        }
        
        public RoleInfo roleGet(RoleGetCallParms roleGetCallParms) {
            roleGetRequest inValue = new roleGetRequest();
            inValue.roleGetCallParms = roleGetCallParms;
            return ((AdminService)(this)).roleGet(inValue).roleGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        roleSetResponse AdminService.roleSet(roleSetRequest request) {
            return base.Channel.roleSet(request);
        }
        
        public void roleSet(RoleSetCallParms roleSetCallParms) {
            roleSetRequest inValue = new roleSetRequest();
            inValue.roleSetCallParms = roleSetCallParms;
            ((AdminService)(this)).roleSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        roleListResponse AdminService.roleList(roleListRequest request) {
            return base.Channel.roleList(request);
        }
        
        public RoleInfoList roleList(RoleListCallParms roleListCallParms) {
            roleListRequest inValue = new roleListRequest();
            inValue.roleListCallParms = roleListCallParms;
            return ((AdminService)(this)).roleList(inValue).roleListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        groupCreateResponse AdminService.groupCreate(groupCreateRequest request) {
            return base.Channel.groupCreate(request);
        }
        
        public void groupCreate(GroupCreateCallParms groupCreateCallParms) {
            groupCreateRequest inValue = new groupCreateRequest();
            inValue.groupCreateCallParms = groupCreateCallParms;
            ((AdminService)(this)).groupCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        groupDeleteResponse AdminService.groupDelete(groupDeleteRequest request) {
            return base.Channel.groupDelete(request);
        }
        
        public void groupDelete(GroupDeleteCallParms groupDeleteCallParms) {
            groupDeleteRequest inValue = new groupDeleteRequest();
            inValue.groupDeleteCallParms = groupDeleteCallParms;
            ((AdminService)(this)).groupDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        groupGetResponse AdminService.groupGet(groupGetRequest request) {
            return base.Channel.groupGet(request);
        }
        
        public GroupInfo groupGet(GroupGetCallParms groupGetCallParms) {
            groupGetRequest inValue = new groupGetRequest();
            inValue.groupGetCallParms = groupGetCallParms;
            return ((AdminService)(this)).groupGet(inValue).groupGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        groupSetResponse AdminService.groupSet(groupSetRequest request) {
            return base.Channel.groupSet(request);
        }
        
        public void groupSet(GroupSetCallParms groupSetCallParms) {
            groupSetRequest inValue = new groupSetRequest();
            inValue.groupSetCallParms = groupSetCallParms;
            ((AdminService)(this)).groupSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        groupListResponse AdminService.groupList(groupListRequest request) {
            return base.Channel.groupList(request);
        }
        
        public GroupInfoList groupList(GroupListCallParms groupListCallParms) {
            groupListRequest inValue = new groupListRequest();
            inValue.groupListCallParms = groupListCallParms;
            return ((AdminService)(this)).groupList(inValue).groupListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaUserListResponse AdminService.managedCaUserList(managedCaUserListRequest request) {
            return base.Channel.managedCaUserList(request);
        }
        
        public ManagedCaUserInfo[] managedCaUserList(ManagedCaUserListCallParms managedCaUserListCallParms) {
            managedCaUserListRequest inValue = new managedCaUserListRequest();
            inValue.managedCaUserListCallParms = managedCaUserListCallParms;
            return ((AdminService)(this)).managedCaUserList(inValue).managedCaUserListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ManagedCaCertificateListResponse AdminService.ManagedCaCertificateList(ManagedCaCertificateListRequest request) {
            return base.Channel.ManagedCaCertificateList(request);
        }
        
        public CertificateResponse[] ManagedCaCertificateList(ManagedCaCertificateListCallParms ManagedCaCertificateListCallParms) {
            ManagedCaCertificateListRequest inValue = new ManagedCaCertificateListRequest();
            inValue.ManagedCaCertificateListCallParms = ManagedCaCertificateListCallParms;
            return ((AdminService)(this)).ManagedCaCertificateList(inValue).ManagedCaCertificateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaScepRaEncryptionCertificateGetResponse AdminService.managedCaScepRaEncryptionCertificateGet(managedCaScepRaEncryptionCertificateGetRequest request) {
            return base.Channel.managedCaScepRaEncryptionCertificateGet(request);
        }
        
        public CertificateResponse managedCaScepRaEncryptionCertificateGet(ManagedCaScepRaEncryptionCertificateGetCallParms managedCaScepRaEncryptionCertificateGetCallParms) {
            managedCaScepRaEncryptionCertificateGetRequest inValue = new managedCaScepRaEncryptionCertificateGetRequest();
            inValue.managedCaScepRaEncryptionCertificateGetCallParms = managedCaScepRaEncryptionCertificateGetCallParms;
            return ((AdminService)(this)).managedCaScepRaEncryptionCertificateGet(inValue).managedCaScepRaEncryptionCertificateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaScepRaCertificateListResponse AdminService.managedCaScepRaCertificateList(managedCaScepRaCertificateListRequest request) {
            return base.Channel.managedCaScepRaCertificateList(request);
        }
        
        public CertificateResponse[] managedCaScepRaCertificateList(managedCaScepRaCertificateListCallParms managedCaScepRaCertificateListCallParms) {
            managedCaScepRaCertificateListRequest inValue = new managedCaScepRaCertificateListRequest();
            inValue.managedCaScepRaCertificateListCallParms = managedCaScepRaCertificateListCallParms;
            return ((AdminService)(this)).managedCaScepRaCertificateList(inValue).managedCaScepRaCertificateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaScepRaDecryptDataResponse AdminService.managedCaScepRaDecryptData(managedCaScepRaDecryptDataRequest request) {
            return base.Channel.managedCaScepRaDecryptData(request);
        }
        
        public DecryptedDataInfo managedCaScepRaDecryptData(ManagedCaScepRaDecryptDataCallParms managedCaScepRaDecryptDataCallParms) {
            managedCaScepRaDecryptDataRequest inValue = new managedCaScepRaDecryptDataRequest();
            inValue.managedCaScepRaDecryptDataCallParms = managedCaScepRaDecryptDataCallParms;
            return ((AdminService)(this)).managedCaScepRaDecryptData(inValue).managedCaScepRaDecryptDataReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaScepRaSignContentResponse AdminService.managedCaScepRaSignContent(managedCaScepRaSignContentRequest request) {
            return base.Channel.managedCaScepRaSignContent(request);
        }
        
        public ScepRaSignContentResult managedCaScepRaSignContent(ManagedCaScepRaSignContentCallParms managedCaScepRaSignContentCallParms) {
            managedCaScepRaSignContentRequest inValue = new managedCaScepRaSignContentRequest();
            inValue.managedCaScepRaSignContentCallParms = managedCaScepRaSignContentCallParms;
            return ((AdminService)(this)).managedCaScepRaSignContent(inValue).managedCaScepRaSignContentReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userRegistrationPasswordGetResponse AdminService.userRegistrationPasswordGet(userRegistrationPasswordGetRequest request) {
            return base.Channel.userRegistrationPasswordGet(request);
        }
        
        public UserRegistrationPasswordInfo userRegistrationPasswordGet(UserRegistrationPasswordGetCallParms userRegistrationPasswordGetCallParms) {
            userRegistrationPasswordGetRequest inValue = new userRegistrationPasswordGetRequest();
            inValue.userRegistrationPasswordGetCallParms = userRegistrationPasswordGetCallParms;
            return ((AdminService)(this)).userRegistrationPasswordGet(inValue).userRegistrationPasswordGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userRegistrationPasswordAuthenticateResponse AdminService.userRegistrationPasswordAuthenticate(userRegistrationPasswordAuthenticateRequest request) {
            return base.Channel.userRegistrationPasswordAuthenticate(request);
        }
        
        public UserRegistrationPasswordResponse userRegistrationPasswordAuthenticate(UserRegistrationPasswordAuthenticateCallParms userRegistrationPasswordAuthenticateCallParms) {
            userRegistrationPasswordAuthenticateRequest inValue = new userRegistrationPasswordAuthenticateRequest();
            inValue.userRegistrationPasswordAuthenticateCallParms = userRegistrationPasswordAuthenticateCallParms;
            return ((AdminService)(this)).userRegistrationPasswordAuthenticate(inValue).userRegistrationPasswordAuthenticateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionCreateResponse AdminService.smartCredentialDefinitionCreate(smartCredentialDefinitionCreateRequest request) {
            return base.Channel.smartCredentialDefinitionCreate(request);
        }
        
        public void smartCredentialDefinitionCreate(SmartCredentialDefinitionCreateCallParms smartCredentialDefinitionCreateCallParms) {
            smartCredentialDefinitionCreateRequest inValue = new smartCredentialDefinitionCreateRequest();
            inValue.smartCredentialDefinitionCreateCallParms = smartCredentialDefinitionCreateCallParms;
            ((AdminService)(this)).smartCredentialDefinitionCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionDeleteResponse AdminService.smartCredentialDefinitionDelete(smartCredentialDefinitionDeleteRequest request) {
            return base.Channel.smartCredentialDefinitionDelete(request);
        }
        
        public void smartCredentialDefinitionDelete(SmartCredentialDefinitionDeleteCallParms smartCredentialDefinitionDeleteCallParms) {
            smartCredentialDefinitionDeleteRequest inValue = new smartCredentialDefinitionDeleteRequest();
            inValue.smartCredentialDefinitionDeleteCallParms = smartCredentialDefinitionDeleteCallParms;
            ((AdminService)(this)).smartCredentialDefinitionDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionGetResponse AdminService.smartCredentialDefinitionGet(smartCredentialDefinitionGetRequest request) {
            return base.Channel.smartCredentialDefinitionGet(request);
        }
        
        public SmartCredentialDefinitionInfo smartCredentialDefinitionGet(SmartCredentialDefinitionGetCallParms smartCredentialDefinitionGetCallParms) {
            smartCredentialDefinitionGetRequest inValue = new smartCredentialDefinitionGetRequest();
            inValue.smartCredentialDefinitionGetCallParms = smartCredentialDefinitionGetCallParms;
            return ((AdminService)(this)).smartCredentialDefinitionGet(inValue).smartCredentialDefinitionGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionTemplateGetResponse AdminService.smartCredentialDefinitionTemplateGet(smartCredentialDefinitionTemplateGetRequest request) {
            return base.Channel.smartCredentialDefinitionTemplateGet(request);
        }
        
        public SmartCredentialDefinitionInfo smartCredentialDefinitionTemplateGet(SmartCredentialDefinitionTemplateGetCallParms smartCredentialDefinitionTemplateGetCallParms) {
            smartCredentialDefinitionTemplateGetRequest inValue = new smartCredentialDefinitionTemplateGetRequest();
            inValue.smartCredentialDefinitionTemplateGetCallParms = smartCredentialDefinitionTemplateGetCallParms;
            return ((AdminService)(this)).smartCredentialDefinitionTemplateGet(inValue).smartCredentialDefinitionTemplateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionSetResponse AdminService.smartCredentialDefinitionSet(smartCredentialDefinitionSetRequest request) {
            return base.Channel.smartCredentialDefinitionSet(request);
        }
        
        public void smartCredentialDefinitionSet(SmartCredentialDefinitionSetCallParms smartCredentialDefinitionSetCallParms) {
            smartCredentialDefinitionSetRequest inValue = new smartCredentialDefinitionSetRequest();
            inValue.smartCredentialDefinitionSetCallParms = smartCredentialDefinitionSetCallParms;
            ((AdminService)(this)).smartCredentialDefinitionSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionListResponse AdminService.smartCredentialDefinitionList(smartCredentialDefinitionListRequest request) {
            return base.Channel.smartCredentialDefinitionList(request);
        }
        
        public SmartCredentialDefinitionInfoList smartCredentialDefinitionList(SmartCredentialDefinitionListCallParms smartCredentialDefinitionListCallParms) {
            smartCredentialDefinitionListRequest inValue = new smartCredentialDefinitionListRequest();
            inValue.smartCredentialDefinitionListCallParms = smartCredentialDefinitionListCallParms;
            return ((AdminService)(this)).smartCredentialDefinitionList(inValue).smartCredentialDefinitionListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDefinitionTemplateListResponse AdminService.smartCredentialDefinitionTemplateList(smartCredentialDefinitionTemplateListRequest request) {
            return base.Channel.smartCredentialDefinitionTemplateList(request);
        }
        
        public SmartCredentialDefinitionInfoList smartCredentialDefinitionTemplateList(SmartCredentialDefinitionTemplateListCallParms smartCredentialDefinitionTemplateListCallParms) {
            smartCredentialDefinitionTemplateListRequest inValue = new smartCredentialDefinitionTemplateListRequest();
            inValue.smartCredentialDefinitionTemplateListCallParms = smartCredentialDefinitionTemplateListCallParms;
            return ((AdminService)(this)).smartCredentialDefinitionTemplateList(inValue).smartCredentialDefinitionTemplateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialVariableCreateResponse AdminService.smartCredentialVariableCreate(smartCredentialVariableCreateRequest request) {
            return base.Channel.smartCredentialVariableCreate(request);
        }
        
        public void smartCredentialVariableCreate(SmartCredentialVariableCreateCallParms smartCredentialVariableCreateCallParms) {
            smartCredentialVariableCreateRequest inValue = new smartCredentialVariableCreateRequest();
            inValue.smartCredentialVariableCreateCallParms = smartCredentialVariableCreateCallParms;
            ((AdminService)(this)).smartCredentialVariableCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialVariableDeleteResponse AdminService.smartCredentialVariableDelete(smartCredentialVariableDeleteRequest request) {
            return base.Channel.smartCredentialVariableDelete(request);
        }
        
        public void smartCredentialVariableDelete(SmartCredentialVariableDeleteCallParms smartCredentialVariableDeleteCallParms) {
            smartCredentialVariableDeleteRequest inValue = new smartCredentialVariableDeleteRequest();
            inValue.smartCredentialVariableDeleteCallParms = smartCredentialVariableDeleteCallParms;
            ((AdminService)(this)).smartCredentialVariableDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialVariableSetResponse AdminService.smartCredentialVariableSet(smartCredentialVariableSetRequest request) {
            return base.Channel.smartCredentialVariableSet(request);
        }
        
        public void smartCredentialVariableSet(SmartCredentialVariableSetCallParms smartCredentialVariableSetCallParms) {
            smartCredentialVariableSetRequest inValue = new smartCredentialVariableSetRequest();
            inValue.smartCredentialVariableSetCallParms = smartCredentialVariableSetCallParms;
            ((AdminService)(this)).smartCredentialVariableSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDeliveryGetResponse AdminService.smartCredentialDeliveryGet(smartCredentialDeliveryGetRequest request) {
            return base.Channel.smartCredentialDeliveryGet(request);
        }
        
        public SmartCredentialDeliveryInfo smartCredentialDeliveryGet(SmartCredentialDeliveryGetCallParms smartCredentialDeliveryGetCallParms) {
            smartCredentialDeliveryGetRequest inValue = new smartCredentialDeliveryGetRequest();
            inValue.smartCredentialDeliveryGetCallParms = smartCredentialDeliveryGetCallParms;
            return ((AdminService)(this)).smartCredentialDeliveryGet(inValue).smartCredentialDeliveryGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDeliveryListResponse AdminService.smartCredentialDeliveryList(smartCredentialDeliveryListRequest request) {
            return base.Channel.smartCredentialDeliveryList(request);
        }
        
        public SmartCredentialDeliveryInfoList smartCredentialDeliveryList(NameValue[] smartCredentialDeliveryListCallParms) {
            smartCredentialDeliveryListRequest inValue = new smartCredentialDeliveryListRequest();
            inValue.smartCredentialDeliveryListCallParms = smartCredentialDeliveryListCallParms;
            return ((AdminService)(this)).smartCredentialDeliveryList(inValue).smartCredentialDeliveryListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletCreateResponse AdminService.smartCredentialAppletCreate(smartCredentialAppletCreateRequest request) {
            return base.Channel.smartCredentialAppletCreate(request);
        }
        
        public void smartCredentialAppletCreate(SmartCredentialAppletCreateCallParms smartCredentialAppletCreateCallParms) {
            smartCredentialAppletCreateRequest inValue = new smartCredentialAppletCreateRequest();
            inValue.smartCredentialAppletCreateCallParms = smartCredentialAppletCreateCallParms;
            ((AdminService)(this)).smartCredentialAppletCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletDeleteResponse AdminService.smartCredentialAppletDelete(smartCredentialAppletDeleteRequest request) {
            return base.Channel.smartCredentialAppletDelete(request);
        }
        
        public void smartCredentialAppletDelete(SmartCredentialAppletDeleteCallParms smartCredentialAppletDeleteCallParms) {
            smartCredentialAppletDeleteRequest inValue = new smartCredentialAppletDeleteRequest();
            inValue.smartCredentialAppletDeleteCallParms = smartCredentialAppletDeleteCallParms;
            ((AdminService)(this)).smartCredentialAppletDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletGetResponse AdminService.smartCredentialAppletGet(smartCredentialAppletGetRequest request) {
            return base.Channel.smartCredentialAppletGet(request);
        }
        
        public SmartCredentialAppletInfo smartCredentialAppletGet(SmartCredentialAppletGetCallParms smartCredentialAppletGetCallParms) {
            smartCredentialAppletGetRequest inValue = new smartCredentialAppletGetRequest();
            inValue.smartCredentialAppletGetCallParms = smartCredentialAppletGetCallParms;
            return ((AdminService)(this)).smartCredentialAppletGet(inValue).smartCredentialAppletGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletSetResponse AdminService.smartCredentialAppletSet(smartCredentialAppletSetRequest request) {
            return base.Channel.smartCredentialAppletSet(request);
        }
        
        public void smartCredentialAppletSet(SmartCredentialAppletSetCallParms smartCredentialAppletSetCallParms) {
            smartCredentialAppletSetRequest inValue = new smartCredentialAppletSetRequest();
            inValue.smartCredentialAppletSetCallParms = smartCredentialAppletSetCallParms;
            ((AdminService)(this)).smartCredentialAppletSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletListResponse AdminService.smartCredentialAppletList(smartCredentialAppletListRequest request) {
            return base.Channel.smartCredentialAppletList(request);
        }
        
        public SmartCredentialAppletInfoList smartCredentialAppletList(SmartCredentialAppletListCallParms smartCredentialAppletListCallParms) {
            smartCredentialAppletListRequest inValue = new smartCredentialAppletListRequest();
            inValue.smartCredentialAppletListCallParms = smartCredentialAppletListCallParms;
            return ((AdminService)(this)).smartCredentialAppletList(inValue).smartCredentialAppletListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletTemplateGetResponse AdminService.smartCredentialAppletTemplateGet(smartCredentialAppletTemplateGetRequest request) {
            return base.Channel.smartCredentialAppletTemplateGet(request);
        }
        
        public SmartCredentialAppletInfo smartCredentialAppletTemplateGet(SmartCredentialAppletTemplateGetCallParms smartCredentialAppletTemplateGetCallParms) {
            smartCredentialAppletTemplateGetRequest inValue = new smartCredentialAppletTemplateGetRequest();
            inValue.smartCredentialAppletTemplateGetCallParms = smartCredentialAppletTemplateGetCallParms;
            return ((AdminService)(this)).smartCredentialAppletTemplateGet(inValue).smartCredentialAppletTemplateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialAppletTemplateListResponse AdminService.smartCredentialAppletTemplateList(smartCredentialAppletTemplateListRequest request) {
            return base.Channel.smartCredentialAppletTemplateList(request);
        }
        
        public SmartCredentialAppletInfoList smartCredentialAppletTemplateList(SmartCredentialAppletTemplateListCallParms smartCredentialAppletTemplateListCallParms) {
            smartCredentialAppletTemplateListRequest inValue = new smartCredentialAppletTemplateListRequest();
            inValue.smartCredentialAppletTemplateListCallParms = smartCredentialAppletTemplateListCallParms;
            return ((AdminService)(this)).smartCredentialAppletTemplateList(inValue).smartCredentialAppletTemplateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pacsCreateResponse AdminService.pacsCreate(pacsCreateRequest request) {
            return base.Channel.pacsCreate(request);
        }
        
        public void pacsCreate(PACSCreateCallParms pacsCreateCallParms) {
            pacsCreateRequest inValue = new pacsCreateRequest();
            inValue.pacsCreateCallParms = pacsCreateCallParms;
            ((AdminService)(this)).pacsCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pacsDeleteResponse AdminService.pacsDelete(pacsDeleteRequest request) {
            return base.Channel.pacsDelete(request);
        }
        
        public void pacsDelete(PACSDeleteCallParms pacsDeleteCallParms) {
            pacsDeleteRequest inValue = new pacsDeleteRequest();
            inValue.pacsDeleteCallParms = pacsDeleteCallParms;
            ((AdminService)(this)).pacsDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pacsGetResponse AdminService.pacsGet(pacsGetRequest request) {
            return base.Channel.pacsGet(request);
        }
        
        public PACSInfo pacsGet(PACSGetCallParms pacsGetCallParms) {
            pacsGetRequest inValue = new pacsGetRequest();
            inValue.pacsGetCallParms = pacsGetCallParms;
            return ((AdminService)(this)).pacsGet(inValue).pacsGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pacsSetResponse AdminService.pacsSet(pacsSetRequest request) {
            return base.Channel.pacsSet(request);
        }
        
        public void pacsSet(PACSSetCallParms pacsSetCallParms) {
            pacsSetRequest inValue = new pacsSetRequest();
            inValue.pacsSetCallParms = pacsSetCallParms;
            ((AdminService)(this)).pacsSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        pacsListResponse AdminService.pacsList(pacsListRequest request) {
            return base.Channel.pacsList(request);
        }
        
        public PACSInfoList pacsList(PACSListCallParms pacsListCallParms) {
            pacsListRequest inValue = new pacsListRequest();
            inValue.pacsListCallParms = pacsListCallParms;
            return ((AdminService)(this)).pacsList(inValue).pacsListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        proxyCreateResponse AdminService.proxyCreate(proxyCreateRequest request) {
            return base.Channel.proxyCreate(request);
        }
        
        public void proxyCreate(ProxyCreateCallParms proxyCreateCallParms) {
            proxyCreateRequest inValue = new proxyCreateRequest();
            inValue.proxyCreateCallParms = proxyCreateCallParms;
            ((AdminService)(this)).proxyCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        proxyDeleteResponse AdminService.proxyDelete(proxyDeleteRequest request) {
            return base.Channel.proxyDelete(request);
        }
        
        public void proxyDelete(ProxyDeleteCallParms proxyDeleteCallParms) {
            proxyDeleteRequest inValue = new proxyDeleteRequest();
            inValue.proxyDeleteCallParms = proxyDeleteCallParms;
            ((AdminService)(this)).proxyDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        proxyGetResponse AdminService.proxyGet(proxyGetRequest request) {
            return base.Channel.proxyGet(request);
        }
        
        public ProxyInfo proxyGet(ProxyGetCallParms proxyGetCallParms) {
            proxyGetRequest inValue = new proxyGetRequest();
            inValue.proxyGetCallParms = proxyGetCallParms;
            return ((AdminService)(this)).proxyGet(inValue).proxyGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        proxySetResponse AdminService.proxySet(proxySetRequest request) {
            return base.Channel.proxySet(request);
        }
        
        public void proxySet(ProxySetCallParms proxySetCallParms) {
            proxySetRequest inValue = new proxySetRequest();
            inValue.proxySetCallParms = proxySetCallParms;
            ((AdminService)(this)).proxySet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        proxyListResponse AdminService.proxyList(proxyListRequest request) {
            return base.Channel.proxyList(request);
        }
        
        public ProxyInfoList proxyList(ProxyListCallParms proxyListCallParms) {
            proxyListRequest inValue = new proxyListRequest();
            inValue.proxyListCallParms = proxyListCallParms;
            return ((AdminService)(this)).proxyList(inValue).proxyListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGraphicCreateResponse AdminService.smartCredentialGraphicCreate(smartCredentialGraphicCreateRequest request) {
            return base.Channel.smartCredentialGraphicCreate(request);
        }
        
        public void smartCredentialGraphicCreate(SmartCredentialGraphicCreateCallParms smartCredentialGraphicCreateCallParms) {
            smartCredentialGraphicCreateRequest inValue = new smartCredentialGraphicCreateRequest();
            inValue.smartCredentialGraphicCreateCallParms = smartCredentialGraphicCreateCallParms;
            ((AdminService)(this)).smartCredentialGraphicCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGraphicDeleteResponse AdminService.smartCredentialGraphicDelete(smartCredentialGraphicDeleteRequest request) {
            return base.Channel.smartCredentialGraphicDelete(request);
        }
        
        public void smartCredentialGraphicDelete(SmartCredentialGraphicDeleteCallParms smartCredentialGraphicDeleteCallParms) {
            smartCredentialGraphicDeleteRequest inValue = new smartCredentialGraphicDeleteRequest();
            inValue.smartCredentialGraphicDeleteCallParms = smartCredentialGraphicDeleteCallParms;
            ((AdminService)(this)).smartCredentialGraphicDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGraphicGetResponse AdminService.smartCredentialGraphicGet(smartCredentialGraphicGetRequest request) {
            return base.Channel.smartCredentialGraphicGet(request);
        }
        
        public SmartCredentialGraphicInfo smartCredentialGraphicGet(SmartCredentialGraphicGetCallParms smartCredentialGraphicGetCallParms) {
            smartCredentialGraphicGetRequest inValue = new smartCredentialGraphicGetRequest();
            inValue.smartCredentialGraphicGetCallParms = smartCredentialGraphicGetCallParms;
            return ((AdminService)(this)).smartCredentialGraphicGet(inValue).smartCredentialGraphicGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGraphicSetResponse AdminService.smartCredentialGraphicSet(smartCredentialGraphicSetRequest request) {
            return base.Channel.smartCredentialGraphicSet(request);
        }
        
        public void smartCredentialGraphicSet(SmartCredentialGraphicSetCallParms smartCredentialGraphicSetCallParms) {
            smartCredentialGraphicSetRequest inValue = new smartCredentialGraphicSetRequest();
            inValue.smartCredentialGraphicSetCallParms = smartCredentialGraphicSetCallParms;
            ((AdminService)(this)).smartCredentialGraphicSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGraphicListResponse AdminService.smartCredentialGraphicList(smartCredentialGraphicListRequest request) {
            return base.Channel.smartCredentialGraphicList(request);
        }
        
        public SmartCredentialGraphicInfoList smartCredentialGraphicList(SmartCredentialGraphicListCallParms smartCredentialGraphicListCallParms) {
            smartCredentialGraphicListRequest inValue = new smartCredentialGraphicListRequest();
            inValue.smartCredentialGraphicListCallParms = smartCredentialGraphicListCallParms;
            return ((AdminService)(this)).smartCredentialGraphicList(inValue).smartCredentialGraphicListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigCreateResponse AdminService.digitalIdConfigCreate(digitalIdConfigCreateRequest request) {
            return base.Channel.digitalIdConfigCreate(request);
        }
        
        public void digitalIdConfigCreate(DigitalIdConfigCreateCallParms digitalIdConfigCreateCallParms) {
            digitalIdConfigCreateRequest inValue = new digitalIdConfigCreateRequest();
            inValue.digitalIdConfigCreateCallParms = digitalIdConfigCreateCallParms;
            ((AdminService)(this)).digitalIdConfigCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigDeleteResponse AdminService.digitalIdConfigDelete(digitalIdConfigDeleteRequest request) {
            return base.Channel.digitalIdConfigDelete(request);
        }
        
        public void digitalIdConfigDelete(DigitalIdConfigDeleteCallParms digitalIdConfigDeleteCallParms) {
            digitalIdConfigDeleteRequest inValue = new digitalIdConfigDeleteRequest();
            inValue.digitalIdConfigDeleteCallParms = digitalIdConfigDeleteCallParms;
            ((AdminService)(this)).digitalIdConfigDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigGetResponse AdminService.digitalIdConfigGet(digitalIdConfigGetRequest request) {
            return base.Channel.digitalIdConfigGet(request);
        }
        
        public DigitalIdConfigInfo digitalIdConfigGet(DigitalIdConfigGetCallParms digitalIdConfigGetCallParms) {
            digitalIdConfigGetRequest inValue = new digitalIdConfigGetRequest();
            inValue.digitalIdConfigGetCallParms = digitalIdConfigGetCallParms;
            return ((AdminService)(this)).digitalIdConfigGet(inValue).digitalIdConfigGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigSetResponse AdminService.digitalIdConfigSet(digitalIdConfigSetRequest request) {
            return base.Channel.digitalIdConfigSet(request);
        }
        
        public void digitalIdConfigSet(DigitalIdConfigSetCallParms digitalIdConfigSetCallParms) {
            digitalIdConfigSetRequest inValue = new digitalIdConfigSetRequest();
            inValue.digitalIdConfigSetCallParms = digitalIdConfigSetCallParms;
            ((AdminService)(this)).digitalIdConfigSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigListResponse AdminService.digitalIdConfigList(digitalIdConfigListRequest request) {
            return base.Channel.digitalIdConfigList(request);
        }
        
        public DigitalIdConfigInfoList digitalIdConfigList(DigitalIdConfigListCallParms digitalIdConfigListCallParms) {
            digitalIdConfigListRequest inValue = new digitalIdConfigListRequest();
            inValue.digitalIdConfigListCallParms = digitalIdConfigListCallParms;
            return ((AdminService)(this)).digitalIdConfigList(inValue).digitalIdConfigListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        digitalIdConfigTemplateListResponse AdminService.digitalIdConfigTemplateList(digitalIdConfigTemplateListRequest request) {
            return base.Channel.digitalIdConfigTemplateList(request);
        }
        
        public DigitalIdConfigInfoList digitalIdConfigTemplateList(DigitalIdConfigTemplateListCallParms digitalIdConfigTemplateListCallParms) {
            digitalIdConfigTemplateListRequest inValue = new digitalIdConfigTemplateListRequest();
            inValue.digitalIdConfigTemplateListCallParms = digitalIdConfigTemplateListCallParms;
            return ((AdminService)(this)).digitalIdConfigTemplateList(inValue).digitalIdConfigTemplateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutCreateResponse AdminService.smartCredentialLayoutCreate(smartCredentialLayoutCreateRequest request) {
            return base.Channel.smartCredentialLayoutCreate(request);
        }
        
        public void smartCredentialLayoutCreate(SmartCredentialLayoutCreateCallParms smartCredentialLayoutCreateCallParms) {
            smartCredentialLayoutCreateRequest inValue = new smartCredentialLayoutCreateRequest();
            inValue.smartCredentialLayoutCreateCallParms = smartCredentialLayoutCreateCallParms;
            ((AdminService)(this)).smartCredentialLayoutCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutDeleteResponse AdminService.smartCredentialLayoutDelete(smartCredentialLayoutDeleteRequest request) {
            return base.Channel.smartCredentialLayoutDelete(request);
        }
        
        public void smartCredentialLayoutDelete(SmartCredentialLayoutDeleteCallParms smartCredentialLayoutDeleteCallParms) {
            smartCredentialLayoutDeleteRequest inValue = new smartCredentialLayoutDeleteRequest();
            inValue.smartCredentialLayoutDeleteCallParms = smartCredentialLayoutDeleteCallParms;
            ((AdminService)(this)).smartCredentialLayoutDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutGetResponse AdminService.smartCredentialLayoutGet(smartCredentialLayoutGetRequest request) {
            return base.Channel.smartCredentialLayoutGet(request);
        }
        
        public SmartCredentialLayoutInfo smartCredentialLayoutGet(SmartCredentialLayoutGetCallParms smartCredentialLayoutGetCallParms) {
            smartCredentialLayoutGetRequest inValue = new smartCredentialLayoutGetRequest();
            inValue.smartCredentialLayoutGetCallParms = smartCredentialLayoutGetCallParms;
            return ((AdminService)(this)).smartCredentialLayoutGet(inValue).smartCredentialLayoutGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutTemplateGetResponse AdminService.smartCredentialLayoutTemplateGet(smartCredentialLayoutTemplateGetRequest request) {
            return base.Channel.smartCredentialLayoutTemplateGet(request);
        }
        
        public SmartCredentialLayoutInfo smartCredentialLayoutTemplateGet(SmartCredentialLayoutTemplateGetCallParms smartCredentialLayoutTemplateGetCallParms) {
            smartCredentialLayoutTemplateGetRequest inValue = new smartCredentialLayoutTemplateGetRequest();
            inValue.smartCredentialLayoutTemplateGetCallParms = smartCredentialLayoutTemplateGetCallParms;
            return ((AdminService)(this)).smartCredentialLayoutTemplateGet(inValue).smartCredentialLayoutTemplateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutSetResponse AdminService.smartCredentialLayoutSet(smartCredentialLayoutSetRequest request) {
            return base.Channel.smartCredentialLayoutSet(request);
        }
        
        public void smartCredentialLayoutSet(SmartCredentialLayoutSetCallParms smartCredentialLayoutSetCallParms) {
            smartCredentialLayoutSetRequest inValue = new smartCredentialLayoutSetRequest();
            inValue.smartCredentialLayoutSetCallParms = smartCredentialLayoutSetCallParms;
            ((AdminService)(this)).smartCredentialLayoutSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutListResponse AdminService.smartCredentialLayoutList(smartCredentialLayoutListRequest request) {
            return base.Channel.smartCredentialLayoutList(request);
        }
        
        public SmartCredentialLayoutInfoList smartCredentialLayoutList(SmartCredentialLayoutListCallParms smartCredentialLayoutListCallParms) {
            smartCredentialLayoutListRequest inValue = new smartCredentialLayoutListRequest();
            inValue.smartCredentialLayoutListCallParms = smartCredentialLayoutListCallParms;
            return ((AdminService)(this)).smartCredentialLayoutList(inValue).smartCredentialLayoutListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLayoutTemplateListResponse AdminService.smartCredentialLayoutTemplateList(smartCredentialLayoutTemplateListRequest request) {
            return base.Channel.smartCredentialLayoutTemplateList(request);
        }
        
        public SmartCredentialLayoutInfoList smartCredentialLayoutTemplateList(SmartCredentialLayoutTemplateListCallParms smartCredentialLayoutTemplateListCallParms) {
            smartCredentialLayoutTemplateListRequest inValue = new smartCredentialLayoutTemplateListRequest();
            inValue.smartCredentialLayoutTemplateListCallParms = smartCredentialLayoutTemplateListCallParms;
            return ((AdminService)(this)).smartCredentialLayoutTemplateList(inValue).smartCredentialLayoutTemplateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleCreateResponse AdminService.smartCredentialPrintModuleCreate(smartCredentialPrintModuleCreateRequest request) {
            return base.Channel.smartCredentialPrintModuleCreate(request);
        }
        
        public void smartCredentialPrintModuleCreate(SmartCredentialPrintModuleCreateCallParms smartCredentialPrintModuleCreateCallParms) {
            smartCredentialPrintModuleCreateRequest inValue = new smartCredentialPrintModuleCreateRequest();
            inValue.smartCredentialPrintModuleCreateCallParms = smartCredentialPrintModuleCreateCallParms;
            ((AdminService)(this)).smartCredentialPrintModuleCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleDeleteResponse AdminService.smartCredentialPrintModuleDelete(smartCredentialPrintModuleDeleteRequest request) {
            return base.Channel.smartCredentialPrintModuleDelete(request);
        }
        
        public void smartCredentialPrintModuleDelete(SmartCredentialPrintModuleDeleteCallParms smartCredentialPrintModuleDeleteCallParms) {
            smartCredentialPrintModuleDeleteRequest inValue = new smartCredentialPrintModuleDeleteRequest();
            inValue.smartCredentialPrintModuleDeleteCallParms = smartCredentialPrintModuleDeleteCallParms;
            ((AdminService)(this)).smartCredentialPrintModuleDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleGetResponse AdminService.smartCredentialPrintModuleGet(smartCredentialPrintModuleGetRequest request) {
            return base.Channel.smartCredentialPrintModuleGet(request);
        }
        
        public SmartCredentialPrintModuleInfo smartCredentialPrintModuleGet(SmartCredentialPrintModuleGetCallParms smartCredentialPrintModuleGetCallParms) {
            smartCredentialPrintModuleGetRequest inValue = new smartCredentialPrintModuleGetRequest();
            inValue.smartCredentialPrintModuleGetCallParms = smartCredentialPrintModuleGetCallParms;
            return ((AdminService)(this)).smartCredentialPrintModuleGet(inValue).smartCredentialPrintModuleGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleSetResponse AdminService.smartCredentialPrintModuleSet(smartCredentialPrintModuleSetRequest request) {
            return base.Channel.smartCredentialPrintModuleSet(request);
        }
        
        public void smartCredentialPrintModuleSet(SmartCredentialPrintModuleSetCallParms smartCredentialPrintModuleSetCallParms) {
            smartCredentialPrintModuleSetRequest inValue = new smartCredentialPrintModuleSetRequest();
            inValue.smartCredentialPrintModuleSetCallParms = smartCredentialPrintModuleSetCallParms;
            ((AdminService)(this)).smartCredentialPrintModuleSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleListResponse AdminService.smartCredentialPrintModuleList(smartCredentialPrintModuleListRequest request) {
            return base.Channel.smartCredentialPrintModuleList(request);
        }
        
        public SmartCredentialPrintModuleInfoList smartCredentialPrintModuleList(NameValue[] smartCredentialPrintModuleListCallParms) {
            smartCredentialPrintModuleListRequest inValue = new smartCredentialPrintModuleListRequest();
            inValue.smartCredentialPrintModuleListCallParms = smartCredentialPrintModuleListCallParms;
            return ((AdminService)(this)).smartCredentialPrintModuleList(inValue).smartCredentialPrintModuleListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialPrintModuleWipeResponse AdminService.smartCredentialPrintModuleWipe(smartCredentialPrintModuleWipeRequest request) {
            return base.Channel.smartCredentialPrintModuleWipe(request);
        }
        
        public void smartCredentialPrintModuleWipe(SmartCredentialPrintModuleWipeCallParms smartCredentialPrintModuleWipeCallParms) {
            smartCredentialPrintModuleWipeRequest inValue = new smartCredentialPrintModuleWipeRequest();
            inValue.smartCredentialPrintModuleWipeCallParms = smartCredentialPrintModuleWipeCallParms;
            ((AdminService)(this)).smartCredentialPrintModuleWipe(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        repositoryGetResponse AdminService.repositoryGet(repositoryGetRequest request) {
            return base.Channel.repositoryGet(request);
        }
        
        public RepositoryInfo repositoryGet(RepositoryGetCallParms repositoryGetCallParms) {
            repositoryGetRequest inValue = new repositoryGetRequest();
            inValue.repositoryGetCallParms = repositoryGetCallParms;
            return ((AdminService)(this)).repositoryGet(inValue).repositoryGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        repositoryListResponse AdminService.repositoryList(repositoryListRequest request) {
            return base.Channel.repositoryList(request);
        }
        
        public RepositoryInfoList repositoryList(NameValue[] repositoryListCallParms) {
            repositoryListRequest inValue = new repositoryListRequest();
            inValue.repositoryListCallParms = repositoryListCallParms;
            return ((AdminService)(this)).repositoryList(inValue).repositoryListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCreateResponse AdminService.userCreate(userCreateRequest request) {
            return base.Channel.userCreate(request);
        }
        
        public void userCreate(UserCreateCallParms userCreateCallParms) {
            userCreateRequest inValue = new userCreateRequest();
            inValue.userCreateCallParms = userCreateCallParms;
            ((AdminService)(this)).userCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDeleteResponse AdminService.userDelete(userDeleteRequest request) {
            return base.Channel.userDelete(request);
        }
        
        public void userDelete(UserDeleteCallParms userDeleteCallParms) {
            userDeleteRequest inValue = new userDeleteRequest();
            inValue.userDeleteCallParms = userDeleteCallParms;
            ((AdminService)(this)).userDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userGetResponse AdminService.userGet(userGetRequest request) {
            return base.Channel.userGet(request);
        }
        
        public UserInfo userGet(UserGetCallParms userGetCallParms) {
            userGetRequest inValue = new userGetRequest();
            inValue.userGetCallParms = userGetCallParms;
            return ((AdminService)(this)).userGet(inValue).userGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSetResponse AdminService.userSet(userSetRequest request) {
            return base.Channel.userSet(request);
        }
        
        public void userSet(UserSetCallParms userSetCallParms) {
            userSetRequest inValue = new userSetRequest();
            inValue.userSetCallParms = userSetCallParms;
            ((AdminService)(this)).userSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userListResponse AdminService.userList(userListRequest request) {
            return base.Channel.userList(request);
        }
        
        public UserListResult userList(UserListCallParms userListCallParms) {
            userListRequest inValue = new userListRequest();
            inValue.userListCallParms = userListCallParms;
            return ((AdminService)(this)).userList(inValue).userListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userEnrollListResponse AdminService.userEnrollList(userEnrollListRequest request) {
            return base.Channel.userEnrollList(request);
        }
        
        public UserEnrollListResult userEnrollList(UserEnrollListCallParms userEnrollListCallParms) {
            userEnrollListRequest inValue = new userEnrollListRequest();
            inValue.userEnrollListCallParms = userEnrollListCallParms;
            return ((AdminService)(this)).userEnrollList(inValue).userEnrollListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        deliveryConfigListResponse AdminService.deliveryConfigList(deliveryConfigListRequest request) {
            return base.Channel.deliveryConfigList(request);
        }
        
        public DeliveryConfigInfoList deliveryConfigList(NameValue[] deliveryConfigListCallParms) {
            deliveryConfigListRequest inValue = new deliveryConfigListRequest();
            inValue.deliveryConfigListCallParms = deliveryConfigListCallParms;
            return ((AdminService)(this)).deliveryConfigList(inValue).deliveryConfigListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userContactInfoCreateResponse AdminService.userContactInfoCreate(userContactInfoCreateRequest request) {
            return base.Channel.userContactInfoCreate(request);
        }
        
        public void userContactInfoCreate(UserContactInfoCreateCallParms userContactInfoCreateCallParms) {
            userContactInfoCreateRequest inValue = new userContactInfoCreateRequest();
            inValue.userContactInfoCreateCallParms = userContactInfoCreateCallParms;
            ((AdminService)(this)).userContactInfoCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userContactInfoDeleteResponse AdminService.userContactInfoDelete(userContactInfoDeleteRequest request) {
            return base.Channel.userContactInfoDelete(request);
        }
        
        public int userContactInfoDelete(UserContactInfoDeleteCallParms userContactInfoDeleteCallParms) {
            userContactInfoDeleteRequest inValue = new userContactInfoDeleteRequest();
            inValue.userContactInfoDeleteCallParms = userContactInfoDeleteCallParms;
            return ((AdminService)(this)).userContactInfoDelete(inValue).userContactInfoDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userContactInfoGetResponse AdminService.userContactInfoGet(userContactInfoGetRequest request) {
            return base.Channel.userContactInfoGet(request);
        }
        
        public ContactInfo[] userContactInfoGet(UserContactInfoGetCallParms userContactInfoGetCallParms) {
            userContactInfoGetRequest inValue = new userContactInfoGetRequest();
            inValue.userContactInfoGetCallParms = userContactInfoGetCallParms;
            return ((AdminService)(this)).userContactInfoGet(inValue).userContactInfoGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userContactInfoSetResponse AdminService.userContactInfoSet(userContactInfoSetRequest request) {
            return base.Channel.userContactInfoSet(request);
        }
        
        public void userContactInfoSet(UserContactInfoSetCallParms userContactInfoSetCallParms) {
            userContactInfoSetRequest inValue = new userContactInfoSetRequest();
            inValue.userContactInfoSetCallParms = userContactInfoSetCallParms;
            ((AdminService)(this)).userContactInfoSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPINCreateResponse AdminService.userPINCreate(userPINCreateRequest request) {
            return base.Channel.userPINCreate(request);
        }
        
        public void userPINCreate(UserPINCreateCallParms userPINCreateCallParms) {
            userPINCreateRequest inValue = new userPINCreateRequest();
            inValue.userPINCreateCallParms = userPINCreateCallParms;
            ((AdminService)(this)).userPINCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPINDeleteResponse AdminService.userPINDelete(userPINDeleteRequest request) {
            return base.Channel.userPINDelete(request);
        }
        
        public void userPINDelete(UserPINDeleteCallParms userPINDeleteCallParms) {
            userPINDeleteRequest inValue = new userPINDeleteRequest();
            inValue.userPINDeleteCallParms = userPINDeleteCallParms;
            ((AdminService)(this)).userPINDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPINGetResponse AdminService.userPINGet(userPINGetRequest request) {
            return base.Channel.userPINGet(request);
        }
        
        public UserPINInfo userPINGet(UserPINGetCallParms userPINGetCallParms) {
            userPINGetRequest inValue = new userPINGetRequest();
            inValue.userPINGetCallParms = userPINGetCallParms;
            return ((AdminService)(this)).userPINGet(inValue).userPINGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPINSetResponse AdminService.userPINSet(userPINSetRequest request) {
            return base.Channel.userPINSet(request);
        }
        
        public void userPINSet(UserPINSetCallParms userPINSetCallParms) {
            userPINSetRequest inValue = new userPINSetRequest();
            inValue.userPINSetCallParms = userPINSetCallParms;
            ((AdminService)(this)).userPINSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userMachineSecretCreateResponse AdminService.userMachineSecretCreate(userMachineSecretCreateRequest request) {
            return base.Channel.userMachineSecretCreate(request);
        }
        
        public MachineSecretInfo userMachineSecretCreate(UserMachineSecretCreateCallParms userMachineSecretCreateCallParms) {
            userMachineSecretCreateRequest inValue = new userMachineSecretCreateRequest();
            inValue.userMachineSecretCreateCallParms = userMachineSecretCreateCallParms;
            return ((AdminService)(this)).userMachineSecretCreate(inValue).userMachineSecretCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userMachineSecretDeleteResponse AdminService.userMachineSecretDelete(userMachineSecretDeleteRequest request) {
            return base.Channel.userMachineSecretDelete(request);
        }
        
        public void userMachineSecretDelete(UserMachineSecretDeleteCallParms userMachineSecretDeleteCallParms) {
            userMachineSecretDeleteRequest inValue = new userMachineSecretDeleteRequest();
            inValue.userMachineSecretDeleteCallParms = userMachineSecretDeleteCallParms;
            ((AdminService)(this)).userMachineSecretDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userMachineSecretGetResponse AdminService.userMachineSecretGet(userMachineSecretGetRequest request) {
            return base.Channel.userMachineSecretGet(request);
        }
        
        public MachineSecretInfo userMachineSecretGet(UserMachineSecretGetCallParms userMachineSecretGetCallParms) {
            userMachineSecretGetRequest inValue = new userMachineSecretGetRequest();
            inValue.userMachineSecretGetCallParms = userMachineSecretGetCallParms;
            return ((AdminService)(this)).userMachineSecretGet(inValue).userMachineSecretGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userMachineSecretSetResponse AdminService.userMachineSecretSet(userMachineSecretSetRequest request) {
            return base.Channel.userMachineSecretSet(request);
        }
        
        public void userMachineSecretSet(UserMachineSecretSetCallParms userMachineSecretSetCallParms) {
            userMachineSecretSetRequest inValue = new userMachineSecretSetRequest();
            inValue.userMachineSecretSetCallParms = userMachineSecretSetCallParms;
            ((AdminService)(this)).userMachineSecretSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userMachineSecretListResponse AdminService.userMachineSecretList(userMachineSecretListRequest request) {
            return base.Channel.userMachineSecretList(request);
        }
        
        public MachineSecretInfo[] userMachineSecretList(UserMachineSecretListCallParms userMachineSecretListCallParms) {
            userMachineSecretListRequest inValue = new userMachineSecretListRequest();
            inValue.userMachineSecretListCallParms = userMachineSecretListCallParms;
            return ((AdminService)(this)).userMachineSecretList(inValue).userMachineSecretListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPreferenceCreateResponse AdminService.userPreferenceCreate(userPreferenceCreateRequest request) {
            return base.Channel.userPreferenceCreate(request);
        }
        
        public void userPreferenceCreate(UserPreferenceCreateCallParms userPreferenceCreateCallParms) {
            userPreferenceCreateRequest inValue = new userPreferenceCreateRequest();
            inValue.userPreferenceCreateCallParms = userPreferenceCreateCallParms;
            ((AdminService)(this)).userPreferenceCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPreferenceDeleteResponse AdminService.userPreferenceDelete(userPreferenceDeleteRequest request) {
            return base.Channel.userPreferenceDelete(request);
        }
        
        public void userPreferenceDelete(UserPreferenceDeleteCallParms userPreferenceDeleteCallParms) {
            userPreferenceDeleteRequest inValue = new userPreferenceDeleteRequest();
            inValue.userPreferenceDeleteCallParms = userPreferenceDeleteCallParms;
            ((AdminService)(this)).userPreferenceDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPreferenceGetResponse AdminService.userPreferenceGet(userPreferenceGetRequest request) {
            return base.Channel.userPreferenceGet(request);
        }
        
        public NameValue userPreferenceGet(UserPreferenceGetCallParms userPreferenceGetCallParms) {
            userPreferenceGetRequest inValue = new userPreferenceGetRequest();
            inValue.userPreferenceGetCallParms = userPreferenceGetCallParms;
            return ((AdminService)(this)).userPreferenceGet(inValue).userPreferenceGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPreferenceSetResponse AdminService.userPreferenceSet(userPreferenceSetRequest request) {
            return base.Channel.userPreferenceSet(request);
        }
        
        public void userPreferenceSet(UserPreferenceSetCallParms userPreferenceSetCallParms) {
            userPreferenceSetRequest inValue = new userPreferenceSetRequest();
            inValue.userPreferenceSetCallParms = userPreferenceSetCallParms;
            ((AdminService)(this)).userPreferenceSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPreferenceListResponse AdminService.userPreferenceList(userPreferenceListRequest request) {
            return base.Channel.userPreferenceList(request);
        }
        
        public NameValue[] userPreferenceList(UserPreferenceListCallParms userPreferenceListCallParms) {
            userPreferenceListRequest inValue = new userPreferenceListRequest();
            inValue.userPreferenceListCallParms = userPreferenceListCallParms;
            return ((AdminService)(this)).userPreferenceList(inValue).userPreferenceListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userOTPCreateResponse AdminService.userOTPCreate(userOTPCreateRequest request) {
            return base.Channel.userOTPCreate(request);
        }
        
        public UserOTPInfo[] userOTPCreate(UserOTPCreateCallParms userOTPCreateCallParms) {
            userOTPCreateRequest inValue = new userOTPCreateRequest();
            inValue.userOTPCreateCallParms = userOTPCreateCallParms;
            return ((AdminService)(this)).userOTPCreate(inValue).userOTPCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userOTPDeleteResponse AdminService.userOTPDelete(userOTPDeleteRequest request) {
            return base.Channel.userOTPDelete(request);
        }
        
        public int userOTPDelete(UserOTPDeleteCallParms userOTPDeleteCallParms) {
            userOTPDeleteRequest inValue = new userOTPDeleteRequest();
            inValue.userOTPDeleteCallParms = userOTPDeleteCallParms;
            return ((AdminService)(this)).userOTPDelete(inValue).userOTPDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userOTPDeliverResponse AdminService.userOTPDeliver(userOTPDeliverRequest request) {
            return base.Channel.userOTPDeliver(request);
        }
        
        public UserOTPDeliverResult userOTPDeliver(UserOTPDeliverCallParms userOTPDeliverCallParms) {
            userOTPDeliverRequest inValue = new userOTPDeliverRequest();
            inValue.userOTPDeliverCallParms = userOTPDeliverCallParms;
            return ((AdminService)(this)).userOTPDeliver(inValue).userOTPDeliverReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userOTPGetResponse AdminService.userOTPGet(userOTPGetRequest request) {
            return base.Channel.userOTPGet(request);
        }
        
        public UserOTPInfo[] userOTPGet(UserOTPGetCallParms userOTPGetCallParms) {
            userOTPGetRequest inValue = new userOTPGetRequest();
            inValue.userOTPGetCallParms = userOTPGetCallParms;
            return ((AdminService)(this)).userOTPGet(inValue).userOTPGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userOTPSetResponse AdminService.userOTPSet(userOTPSetRequest request) {
            return base.Channel.userOTPSet(request);
        }
        
        public int userOTPSet(UserOTPSetCallParms userOTPSetCallParms) {
            userOTPSetRequest inValue = new userOTPSetRequest();
            inValue.userOTPSetCallParms = userOTPSetCallParms;
            return ((AdminService)(this)).userOTPSet(inValue).userOTPSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPasswordCreateResponse AdminService.userPasswordCreate(userPasswordCreateRequest request) {
            return base.Channel.userPasswordCreate(request);
        }
        
        public void userPasswordCreate(UserPasswordCreateCallParms userPasswordCreateCallParms) {
            userPasswordCreateRequest inValue = new userPasswordCreateRequest();
            inValue.userPasswordCreateCallParms = userPasswordCreateCallParms;
            ((AdminService)(this)).userPasswordCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPasswordSetResponse AdminService.userPasswordSet(userPasswordSetRequest request) {
            return base.Channel.userPasswordSet(request);
        }
        
        public void userPasswordSet(UserPasswordSetCallParms userPasswordSetCallParms) {
            userPasswordSetRequest inValue = new userPasswordSetRequest();
            inValue.userPasswordSetCallParms = userPasswordSetCallParms;
            ((AdminService)(this)).userPasswordSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPasswordGetResponse AdminService.userPasswordGet(userPasswordGetRequest request) {
            return base.Channel.userPasswordGet(request);
        }
        
        public UserPasswordInfo userPasswordGet(UserPasswordGetCallParms userPasswordGetCallParms) {
            userPasswordGetRequest inValue = new userPasswordGetRequest();
            inValue.userPasswordGetCallParms = userPasswordGetCallParms;
            return ((AdminService)(this)).userPasswordGet(inValue).userPasswordGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPasswordDeleteResponse AdminService.userPasswordDelete(userPasswordDeleteRequest request) {
            return base.Channel.userPasswordDelete(request);
        }
        
        public void userPasswordDelete(UserPasswordDeleteCallParms userPasswordDeleteCallParms) {
            userPasswordDeleteRequest inValue = new userPasswordDeleteRequest();
            inValue.userPasswordDeleteCallParms = userPasswordDeleteCallParms;
            ((AdminService)(this)).userPasswordDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPVNCreateResponse AdminService.userPVNCreate(userPVNCreateRequest request) {
            return base.Channel.userPVNCreate(request);
        }
        
        public void userPVNCreate(UserPVNCreateCallParms userPVNCreateCallParms) {
            userPVNCreateRequest inValue = new userPVNCreateRequest();
            inValue.userPVNCreateCallParms = userPVNCreateCallParms;
            ((AdminService)(this)).userPVNCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPVNSetResponse AdminService.userPVNSet(userPVNSetRequest request) {
            return base.Channel.userPVNSet(request);
        }
        
        public void userPVNSet(UserPVNSetCallParms userPVNSetCallParms) {
            userPVNSetRequest inValue = new userPVNSetRequest();
            inValue.userPVNSetCallParms = userPVNSetCallParms;
            ((AdminService)(this)).userPVNSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPVNDeleteResponse AdminService.userPVNDelete(userPVNDeleteRequest request) {
            return base.Channel.userPVNDelete(request);
        }
        
        public void userPVNDelete(UserPVNDeleteCallParms userPVNDeleteCallParms) {
            userPVNDeleteRequest inValue = new userPVNDeleteRequest();
            inValue.userPVNDeleteCallParms = userPVNDeleteCallParms;
            ((AdminService)(this)).userPVNDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userPVNGetResponse AdminService.userPVNGet(userPVNGetRequest request) {
            return base.Channel.userPVNGet(request);
        }
        
        public UserPVNInfo userPVNGet(UserPVNGetCallParms userPVNGetCallParms) {
            userPVNGetRequest inValue = new userPVNGetRequest();
            inValue.userPVNGetCallParms = userPVNGetCallParms;
            return ((AdminService)(this)).userPVNGet(inValue).userPVNGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardCreateResponse AdminService.userCardCreate(userCardCreateRequest request) {
            return base.Channel.userCardCreate(request);
        }
        
        public void userCardCreate(UserCardCreateCallParms userCardCreateCallParms) {
            userCardCreateRequest inValue = new userCardCreateRequest();
            inValue.userCardCreateCallParms = userCardCreateCallParms;
            ((AdminService)(this)).userCardCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardDeleteResponse AdminService.userCardDelete(userCardDeleteRequest request) {
            return base.Channel.userCardDelete(request);
        }
        
        public int userCardDelete(UserCardDeleteCallParms userCardDeleteCallParms) {
            userCardDeleteRequest inValue = new userCardDeleteRequest();
            inValue.userCardDeleteCallParms = userCardDeleteCallParms;
            return ((AdminService)(this)).userCardDelete(inValue).userCardDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardGetResponse AdminService.userCardGet(userCardGetRequest request) {
            return base.Channel.userCardGet(request);
        }
        
        public UserCardInfo[] userCardGet(UserCardGetCallParms userCardGetCallParms) {
            userCardGetRequest inValue = new userCardGetRequest();
            inValue.userCardGetCallParms = userCardGetCallParms;
            return ((AdminService)(this)).userCardGet(inValue).userCardGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardSetResponse AdminService.userCardSet(userCardSetRequest request) {
            return base.Channel.userCardSet(request);
        }
        
        public int userCardSet(UserCardSetCallParms userCardSetCallParms) {
            userCardSetRequest inValue = new userCardSetRequest();
            inValue.userCardSetCallParms = userCardSetCallParms;
            return ((AdminService)(this)).userCardSet(inValue).userCardSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardUnassignResponse AdminService.userCardUnassign(userCardUnassignRequest request) {
            return base.Channel.userCardUnassign(request);
        }
        
        public int userCardUnassign(UserCardUnassignCallParms userCardUnassignCallParms) {
            userCardUnassignRequest inValue = new userCardUnassignRequest();
            inValue.userCardUnassignCallParms = userCardUnassignCallParms;
            return ((AdminService)(this)).userCardUnassign(inValue).userCardUnassignReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardListResponse AdminService.userCardList(userCardListRequest request) {
            return base.Channel.userCardList(request);
        }
        
        public UserCardListResult userCardList(UserCardListCallParms userCardListCallParms) {
            userCardListRequest inValue = new userCardListRequest();
            inValue.userCardListCallParms = userCardListCallParms;
            return ((AdminService)(this)).userCardList(inValue).userCardListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCardExportResponse AdminService.userCardExport(userCardExportRequest request) {
            return base.Channel.userCardExport(request);
        }
        
        public CardExportResult userCardExport(UserCardExportCallParms userCardExportCallParms) {
            userCardExportRequest inValue = new userCardExportRequest();
            inValue.userCardExportCallParms = userCardExportCallParms;
            return ((AdminService)(this)).userCardExport(inValue).userCardExportReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenAssignResponse AdminService.userTokenAssign(userTokenAssignRequest request) {
            return base.Channel.userTokenAssign(request);
        }
        
        public void userTokenAssign(UserTokenAssignCallParms userTokenAssignCallParms) {
            userTokenAssignRequest inValue = new userTokenAssignRequest();
            inValue.userTokenAssignCallParms = userTokenAssignCallParms;
            ((AdminService)(this)).userTokenAssign(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenCreateResponse AdminService.userTokenCreate(userTokenCreateRequest request) {
            return base.Channel.userTokenCreate(request);
        }
        
        public string userTokenCreate(UserTokenCreateCallParms userTokenCreateCallParms) {
            userTokenCreateRequest inValue = new userTokenCreateRequest();
            inValue.userTokenCreateCallParms = userTokenCreateCallParms;
            return ((AdminService)(this)).userTokenCreate(inValue).userTokenCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenDeleteResponse AdminService.userTokenDelete(userTokenDeleteRequest request) {
            return base.Channel.userTokenDelete(request);
        }
        
        public int userTokenDelete(UserTokenDeleteCallParms userTokenDeleteCallParms) {
            userTokenDeleteRequest inValue = new userTokenDeleteRequest();
            inValue.userTokenDeleteCallParms = userTokenDeleteCallParms;
            return ((AdminService)(this)).userTokenDelete(inValue).userTokenDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenGetResponse AdminService.userTokenGet(userTokenGetRequest request) {
            return base.Channel.userTokenGet(request);
        }
        
        public UserTokenInfo[] userTokenGet(UserTokenGetCallParms userTokenGetCallParms) {
            userTokenGetRequest inValue = new userTokenGetRequest();
            inValue.userTokenGetCallParms = userTokenGetCallParms;
            return ((AdminService)(this)).userTokenGet(inValue).userTokenGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenSetResponse AdminService.userTokenSet(userTokenSetRequest request) {
            return base.Channel.userTokenSet(request);
        }
        
        public int userTokenSet(UserTokenSetCallParms userTokenSetCallParms) {
            userTokenSetRequest inValue = new userTokenSetRequest();
            inValue.userTokenSetCallParms = userTokenSetCallParms;
            return ((AdminService)(this)).userTokenSet(inValue).userTokenSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenUnassignResponse AdminService.userTokenUnassign(userTokenUnassignRequest request) {
            return base.Channel.userTokenUnassign(request);
        }
        
        public int userTokenUnassign(UserTokenUnassignCallParms userTokenUnassignCallParms) {
            userTokenUnassignRequest inValue = new userTokenUnassignRequest();
            inValue.userTokenUnassignCallParms = userTokenUnassignCallParms;
            return ((AdminService)(this)).userTokenUnassign(inValue).userTokenUnassignReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenChallengeGetResponse AdminService.userTokenChallengeGet(userTokenChallengeGetRequest request) {
            return base.Channel.userTokenChallengeGet(request);
        }
        
        public string userTokenChallengeGet(UserTokenChallengeGetCallParms userTokenChallengeGetCallParms) {
            userTokenChallengeGetRequest inValue = new userTokenChallengeGetRequest();
            inValue.userTokenChallengeGetCallParms = userTokenChallengeGetCallParms;
            return ((AdminService)(this)).userTokenChallengeGet(inValue).userTokenChallengeGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenAuthenticateResponse AdminService.userTokenAuthenticate(userTokenAuthenticateRequest request) {
            return base.Channel.userTokenAuthenticate(request);
        }
        
        public string userTokenAuthenticate(UserTokenAuthenticateCallParms userTokenAuthenticateCallParms) {
            userTokenAuthenticateRequest inValue = new userTokenAuthenticateRequest();
            inValue.userTokenAuthenticateCallParms = userTokenAuthenticateCallParms;
            return ((AdminService)(this)).userTokenAuthenticate(inValue).userTokenAuthenticateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenChallengeAuthenticateResponse AdminService.userTokenChallengeAuthenticate(userTokenChallengeAuthenticateRequest request) {
            return base.Channel.userTokenChallengeAuthenticate(request);
        }
        
        public string userTokenChallengeAuthenticate(UserTokenChallengeAuthenticateCallParms userTokenChallengeAuthenticateCallParms) {
            userTokenChallengeAuthenticateRequest inValue = new userTokenChallengeAuthenticateRequest();
            inValue.userTokenChallengeAuthenticateCallParms = userTokenChallengeAuthenticateCallParms;
            return ((AdminService)(this)).userTokenChallengeAuthenticate(inValue).userTokenAuthenticateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenUnlockResponse AdminService.userTokenUnlock(userTokenUnlockRequest request) {
            return base.Channel.userTokenUnlock(request);
        }
        
        public UserTokenUnlockResult userTokenUnlock(UserTokenUnlockCallParms userTokenUnlockCallParms) {
            userTokenUnlockRequest inValue = new userTokenUnlockRequest();
            inValue.userTokenUnlockCallParms = userTokenUnlockCallParms;
            return ((AdminService)(this)).userTokenUnlock(inValue).userTokenUnlockReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenResponseGetResponse AdminService.userTokenResponseGet(userTokenResponseGetRequest request) {
            return base.Channel.userTokenResponseGet(request);
        }
        
        public UserTokenResponse userTokenResponseGet(UserTokenResponseGetCallParms userTokenResponseGetCallParms) {
            userTokenResponseGetRequest inValue = new userTokenResponseGetRequest();
            inValue.userTokenResponseGetCallParms = userTokenResponseGetCallParms;
            return ((AdminService)(this)).userTokenResponseGet(inValue).userTokenResponseReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenActivateResponse AdminService.userTokenActivate(userTokenActivateRequest request) {
            return base.Channel.userTokenActivate(request);
        }
        
        public UserTokenActivateResult userTokenActivate(UserTokenActivateCallParms userTokenActivateCallParms) {
            userTokenActivateRequest inValue = new userTokenActivateRequest();
            inValue.userTokenActivateCallParms = userTokenActivateCallParms;
            return ((AdminService)(this)).userTokenActivate(inValue).userTokenActivateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenActivateCompleteResponse AdminService.userTokenActivateComplete(userTokenActivateCompleteRequest request) {
            return base.Channel.userTokenActivateComplete(request);
        }
        
        public UserTokenActivateCompleteResult userTokenActivateComplete(UserTokenActivateCompleteCallParms userTokenActivateCompleteCallParms) {
            userTokenActivateCompleteRequest inValue = new userTokenActivateCompleteRequest();
            inValue.userTokenActivateCompleteCallParms = userTokenActivateCompleteCallParms;
            return ((AdminService)(this)).userTokenActivateComplete(inValue).userTokenActivateCompleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userTokenListResponse AdminService.userTokenList(userTokenListRequest request) {
            return base.Channel.userTokenList(request);
        }
        
        public UserTokenListResult userTokenList(UserTokenListCallParms userTokenListCallParms) {
            userTokenListRequest inValue = new userTokenListRequest();
            inValue.userTokenListCallParms = userTokenListCallParms;
            return ((AdminService)(this)).userTokenList(inValue).userTokenListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialCreateResponse AdminService.userSmartCredentialCreate(userSmartCredentialCreateRequest request) {
            return base.Channel.userSmartCredentialCreate(request);
        }
        
        public string userSmartCredentialCreate(UserSmartCredentialCreateCallParms userSmartCredentialCreateCallParms) {
            userSmartCredentialCreateRequest inValue = new userSmartCredentialCreateRequest();
            inValue.userSmartCredentialCreateCallParms = userSmartCredentialCreateCallParms;
            return ((AdminService)(this)).userSmartCredentialCreate(inValue).userSmartCredentialCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialDeleteResponse AdminService.userSmartCredentialDelete(userSmartCredentialDeleteRequest request) {
            return base.Channel.userSmartCredentialDelete(request);
        }
        
        public void userSmartCredentialDelete(UserSmartCredentialDeleteCallParms userSmartCredentialDeleteCallParms) {
            userSmartCredentialDeleteRequest inValue = new userSmartCredentialDeleteRequest();
            inValue.userSmartCredentialDeleteCallParms = userSmartCredentialDeleteCallParms;
            ((AdminService)(this)).userSmartCredentialDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialGetResponse AdminService.userSmartCredentialGet(userSmartCredentialGetRequest request) {
            return base.Channel.userSmartCredentialGet(request);
        }
        
        public UserSmartCredentialInfo userSmartCredentialGet(UserSmartCredentialGetCallParms userSmartCredentialGetCallParms) {
            userSmartCredentialGetRequest inValue = new userSmartCredentialGetRequest();
            inValue.userSmartCredentialGetCallParms = userSmartCredentialGetCallParms;
            return ((AdminService)(this)).userSmartCredentialGet(inValue).userSmartCredentialGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialChallengeGetResponse AdminService.userSmartCredentialChallengeGet(userSmartCredentialChallengeGetRequest request) {
            return base.Channel.userSmartCredentialChallengeGet(request);
        }
        
        public byte[] userSmartCredentialChallengeGet(UserSmartCredentialChallengeGetCallParms userSmartCredentialChallengeGetCallParms) {
            userSmartCredentialChallengeGetRequest inValue = new userSmartCredentialChallengeGetRequest();
            inValue.userSmartCredentialChallengeGetCallParms = userSmartCredentialChallengeGetCallParms;
            return ((AdminService)(this)).userSmartCredentialChallengeGet(inValue).userSmartCredentialChallengeGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialChallengeAuthenticateResponse AdminService.userSmartCredentialChallengeAuthenticate(userSmartCredentialChallengeAuthenticateRequest request) {
            return base.Channel.userSmartCredentialChallengeAuthenticate(request);
        }
        
        public byte[] userSmartCredentialChallengeAuthenticate(UserSmartCredentialChallengeAuthenticateCallParms UserSmartCredentialChallengeAuthenticateCallParms) {
            userSmartCredentialChallengeAuthenticateRequest inValue = new userSmartCredentialChallengeAuthenticateRequest();
            inValue.UserSmartCredentialChallengeAuthenticateCallParms = UserSmartCredentialChallengeAuthenticateCallParms;
            return ((AdminService)(this)).userSmartCredentialChallengeAuthenticate(inValue).userSmartCredentialChallengeAuthenticateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialSetResponse AdminService.userSmartCredentialSet(userSmartCredentialSetRequest request) {
            return base.Channel.userSmartCredentialSet(request);
        }
        
        public void userSmartCredentialSet(UserSmartCredentialSetCallParms userSmartCredentialSetCallParms) {
            userSmartCredentialSetRequest inValue = new userSmartCredentialSetRequest();
            inValue.userSmartCredentialSetCallParms = userSmartCredentialSetCallParms;
            ((AdminService)(this)).userSmartCredentialSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialUnblockResponse AdminService.userSmartCredentialUnblock(userSmartCredentialUnblockRequest request) {
            return base.Channel.userSmartCredentialUnblock(request);
        }
        
        public UserSmartCredentialUnblockResult userSmartCredentialUnblock(UserSmartCredentialUnblockCallParms userSmartCredentialUnblockCallParms) {
            userSmartCredentialUnblockRequest inValue = new userSmartCredentialUnblockRequest();
            inValue.userSmartCredentialUnblockCallParms = userSmartCredentialUnblockCallParms;
            return ((AdminService)(this)).userSmartCredentialUnblock(inValue).userSmartCredentialUnblockReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialDigitalIdCreateRecoverResponse AdminService.userSmartCredentialDigitalIdCreateRecover(userSmartCredentialDigitalIdCreateRecoverRequest request) {
            return base.Channel.userSmartCredentialDigitalIdCreateRecover(request);
        }
        
        public UserDigitalIdCreateRecoverResult userSmartCredentialDigitalIdCreateRecover(UserSmartCredentialDigitalIdCreateRecoverCallParms userSmartCredentialDigitalIdCreateRecoverCallParms) {
            userSmartCredentialDigitalIdCreateRecoverRequest inValue = new userSmartCredentialDigitalIdCreateRecoverRequest();
            inValue.userSmartCredentialDigitalIdCreateRecoverCallParms = userSmartCredentialDigitalIdCreateRecoverCallParms;
            return ((AdminService)(this)).userSmartCredentialDigitalIdCreateRecover(inValue).userSmartCredentialDigitalIdCreateRecoverReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialTokenCreateResponse AdminService.userSmartCredentialTokenCreate(userSmartCredentialTokenCreateRequest request) {
            return base.Channel.userSmartCredentialTokenCreate(request);
        }
        
        public UserTokenInfo userSmartCredentialTokenCreate(UserSmartCredentialTokenCreateCallParms userSmartCredentialTokenCreateCallParms) {
            userSmartCredentialTokenCreateRequest inValue = new userSmartCredentialTokenCreateRequest();
            inValue.userSmartCredentialTokenCreateCallParms = userSmartCredentialTokenCreateCallParms;
            return ((AdminService)(this)).userSmartCredentialTokenCreate(inValue).userSmartCredentialTokenCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialPACSGetResponse AdminService.userSmartCredentialPACSGet(userSmartCredentialPACSGetRequest request) {
            return base.Channel.userSmartCredentialPACSGet(request);
        }
        
        public UserSmartCredentialPACSGetResult userSmartCredentialPACSGet(UserSmartCredentialPACSGetCallParms userSmartCredentialPACSGetCallParms) {
            userSmartCredentialPACSGetRequest inValue = new userSmartCredentialPACSGetRequest();
            inValue.userSmartCredentialPACSGetCallParms = userSmartCredentialPACSGetCallParms;
            return ((AdminService)(this)).userSmartCredentialPACSGet(inValue).userSmartCredentialPACSGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialPACSRegisterResponse AdminService.userSmartCredentialPACSRegister(userSmartCredentialPACSRegisterRequest request) {
            return base.Channel.userSmartCredentialPACSRegister(request);
        }
        
        public void userSmartCredentialPACSRegister(UserSmartCredentialPACSRegisterCallParms userSmartCredentialPACSRegisterCallParms) {
            userSmartCredentialPACSRegisterRequest inValue = new userSmartCredentialPACSRegisterRequest();
            inValue.userSmartCredentialPACSRegisterCallParms = userSmartCredentialPACSRegisterCallParms;
            ((AdminService)(this)).userSmartCredentialPACSRegister(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialPACSSuspendResponse AdminService.userSmartCredentialPACSSuspend(userSmartCredentialPACSSuspendRequest request) {
            return base.Channel.userSmartCredentialPACSSuspend(request);
        }
        
        public void userSmartCredentialPACSSuspend(UserSmartCredentialPACSSuspendCallParms userSmartCredentialPACSSuspendCallParms) {
            userSmartCredentialPACSSuspendRequest inValue = new userSmartCredentialPACSSuspendRequest();
            inValue.userSmartCredentialPACSSuspendCallParms = userSmartCredentialPACSSuspendCallParms;
            ((AdminService)(this)).userSmartCredentialPACSSuspend(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialUnassignResponse AdminService.userSmartCredentialUnassign(userSmartCredentialUnassignRequest request) {
            return base.Channel.userSmartCredentialUnassign(request);
        }
        
        public void userSmartCredentialUnassign(UserSmartCredentialUnassignCallParms userSmartCredentialUnassignCallParms) {
            userSmartCredentialUnassignRequest inValue = new userSmartCredentialUnassignRequest();
            inValue.userSmartCredentialUnassignCallParms = userSmartCredentialUnassignCallParms;
            ((AdminService)(this)).userSmartCredentialUnassign(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialIssueResponse AdminService.userSmartCredentialIssue(userSmartCredentialIssueRequest request) {
            return base.Channel.userSmartCredentialIssue(request);
        }
        
        public void userSmartCredentialIssue(UserSmartCredentialIssueCallParms userSmartCredentialIssueCallParms) {
            userSmartCredentialIssueRequest inValue = new userSmartCredentialIssueRequest();
            inValue.userSmartCredentialIssueCallParms = userSmartCredentialIssueCallParms;
            ((AdminService)(this)).userSmartCredentialIssue(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialDeliverResponse AdminService.userSmartCredentialDeliver(userSmartCredentialDeliverRequest request) {
            return base.Channel.userSmartCredentialDeliver(request);
        }
        
        public void userSmartCredentialDeliver(UserSmartCredentialDeliverCallParms userSmartCredentialDeliverCallParms) {
            userSmartCredentialDeliverRequest inValue = new userSmartCredentialDeliverRequest();
            inValue.userSmartCredentialDeliverCallParms = userSmartCredentialDeliverCallParms;
            ((AdminService)(this)).userSmartCredentialDeliver(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userSmartCredentialListResponse AdminService.userSmartCredentialList(userSmartCredentialListRequest request) {
            return base.Channel.userSmartCredentialList(request);
        }
        
        public UserSmartCredentialListResult userSmartCredentialList(UserSmartCredentialListCallParms userSmartCredentialListCallParms) {
            userSmartCredentialListRequest inValue = new userSmartCredentialListRequest();
            inValue.userSmartCredentialListCallParms = userSmartCredentialListCallParms;
            return ((AdminService)(this)).userSmartCredentialList(inValue).userSmartCredentialListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdCreateRecoverPolicyGetResponse AdminService.userDigitalIdCreateRecoverPolicyGet(userDigitalIdCreateRecoverPolicyGetRequest request) {
            return base.Channel.userDigitalIdCreateRecoverPolicyGet(request);
        }
        
        public UserDigitalIdCreateRecoverPolicyGetResult userDigitalIdCreateRecoverPolicyGet(UserDigitalIdCreateRecoverPolicyGetCallParms userDigitalIdCreateRecoverPolicyGetCallParms) {
            userDigitalIdCreateRecoverPolicyGetRequest inValue = new userDigitalIdCreateRecoverPolicyGetRequest();
            inValue.userDigitalIdCreateRecoverPolicyGetCallParms = userDigitalIdCreateRecoverPolicyGetCallParms;
            return ((AdminService)(this)).userDigitalIdCreateRecoverPolicyGet(inValue).userDigitalIdCreateRecoverPolicyGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdCreateRecoverResponse AdminService.userDigitalIdCreateRecover(userDigitalIdCreateRecoverRequest request) {
            return base.Channel.userDigitalIdCreateRecover(request);
        }
        
        public UserDigitalIdCreateRecoverResult userDigitalIdCreateRecover(UserDigitalIdCreateRecoverCallParms userDigitalIdCreateRecoverCallParms) {
            userDigitalIdCreateRecoverRequest inValue = new userDigitalIdCreateRecoverRequest();
            inValue.userDigitalIdCreateRecoverCallParms = userDigitalIdCreateRecoverCallParms;
            return ((AdminService)(this)).userDigitalIdCreateRecover(inValue).userDigitalIdCreateRecoverReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdDeleteResponse AdminService.userDigitalIdDelete(userDigitalIdDeleteRequest request) {
            return base.Channel.userDigitalIdDelete(request);
        }
        
        public void userDigitalIdDelete(UserDigitalIdDeleteCallParms userDigitalIdDeleteCallParms) {
            userDigitalIdDeleteRequest inValue = new userDigitalIdDeleteRequest();
            inValue.userDigitalIdDeleteCallParms = userDigitalIdDeleteCallParms;
            ((AdminService)(this)).userDigitalIdDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdSetResponse AdminService.userDigitalIdSet(userDigitalIdSetRequest request) {
            return base.Channel.userDigitalIdSet(request);
        }
        
        public void userDigitalIdSet(UserDigitalIdSetCallParms userDigitalIdSetCallParms) {
            userDigitalIdSetRequest inValue = new userDigitalIdSetRequest();
            inValue.userDigitalIdSetCallParms = userDigitalIdSetCallParms;
            ((AdminService)(this)).userDigitalIdSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdGetResponse AdminService.userDigitalIdGet(userDigitalIdGetRequest request) {
            return base.Channel.userDigitalIdGet(request);
        }
        
        public UserDigitalIdInfo userDigitalIdGet(UserDigitalIdGetCallParms userDigitalIdGetCallParms) {
            userDigitalIdGetRequest inValue = new userDigitalIdGetRequest();
            inValue.userDigitalIdGetCallParms = userDigitalIdGetCallParms;
            return ((AdminService)(this)).userDigitalIdGet(inValue).userDigitalIdGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdCancelResponse AdminService.userDigitalIdCancel(userDigitalIdCancelRequest request) {
            return base.Channel.userDigitalIdCancel(request);
        }
        
        public int userDigitalIdCancel(UserDigitalIdCancelCallParms userDigitalIdCancelCallParms) {
            userDigitalIdCancelRequest inValue = new userDigitalIdCancelRequest();
            inValue.userDigitalIdCancelCallParms = userDigitalIdCancelCallParms;
            return ((AdminService)(this)).userDigitalIdCancel(inValue).userDigitalIdCancelReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdHoldResponse AdminService.userDigitalIdHold(userDigitalIdHoldRequest request) {
            return base.Channel.userDigitalIdHold(request);
        }
        
        public int userDigitalIdHold(UserDigitalIdHoldCallParms userDigitalIdHoldCallParms) {
            userDigitalIdHoldRequest inValue = new userDigitalIdHoldRequest();
            inValue.userDigitalIdHoldCallParms = userDigitalIdHoldCallParms;
            return ((AdminService)(this)).userDigitalIdHold(inValue).userDigitalIdHoldReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdUnholdResponse AdminService.userDigitalIdUnhold(userDigitalIdUnholdRequest request) {
            return base.Channel.userDigitalIdUnhold(request);
        }
        
        public int userDigitalIdUnhold(UserDigitalIdUnholdCallParms userDigitalIdUnholdCallParms) {
            userDigitalIdUnholdRequest inValue = new userDigitalIdUnholdRequest();
            inValue.userDigitalIdUnholdCallParms = userDigitalIdUnholdCallParms;
            return ((AdminService)(this)).userDigitalIdUnhold(inValue).userDigitalIdUnholdReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userDigitalIdListResponse AdminService.userDigitalIdList(userDigitalIdListRequest request) {
            return base.Channel.userDigitalIdList(request);
        }
        
        public UserDigitalIdListResult userDigitalIdList(UserDigitalIdListCallParms userDigitalIdListCallParms) {
            userDigitalIdListRequest inValue = new userDigitalIdListRequest();
            inValue.userDigitalIdListCallParms = userDigitalIdListCallParms;
            return ((AdminService)(this)).userDigitalIdList(inValue).userDigitalIdListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateAssignResponse AdminService.userCertificateAssign(userCertificateAssignRequest request) {
            return base.Channel.userCertificateAssign(request);
        }
        
        public void userCertificateAssign(UserCertificateAssignCallParms userCertificateAssignCallParms) {
            userCertificateAssignRequest inValue = new userCertificateAssignRequest();
            inValue.userCertificateAssignCallParms = userCertificateAssignCallParms;
            ((AdminService)(this)).userCertificateAssign(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateAssignVerifyResponse AdminService.userCertificateAssignVerify(userCertificateAssignVerifyRequest request) {
            return base.Channel.userCertificateAssignVerify(request);
        }
        
        public UserCertificateAssignVerifyResult userCertificateAssignVerify(UserCertificateAssignVerifyCallParms userCertificateAssignVerifyCallParms) {
            userCertificateAssignVerifyRequest inValue = new userCertificateAssignVerifyRequest();
            inValue.userCertificateAssignVerifyCallParms = userCertificateAssignVerifyCallParms;
            return ((AdminService)(this)).userCertificateAssignVerify(inValue).userCertificateAssignVerifyReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateExportResponse AdminService.userCertificateExport(userCertificateExportRequest request) {
            return base.Channel.userCertificateExport(request);
        }
        
        public UserCertificateExportResult userCertificateExport(UserCertificateExportCallParms userCertificateExportCallParms) {
            userCertificateExportRequest inValue = new userCertificateExportRequest();
            inValue.userCertificateExportCallParms = userCertificateExportCallParms;
            return ((AdminService)(this)).userCertificateExport(inValue).userCertificateExportReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateDeleteResponse AdminService.userCertificateDelete(userCertificateDeleteRequest request) {
            return base.Channel.userCertificateDelete(request);
        }
        
        public int userCertificateDelete(UserCertificateDeleteCallParms userCertificateDeleteCallParms) {
            userCertificateDeleteRequest inValue = new userCertificateDeleteRequest();
            inValue.userCertificateDeleteCallParms = userCertificateDeleteCallParms;
            return ((AdminService)(this)).userCertificateDelete(inValue).userCertificateDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateGetResponse AdminService.userCertificateGet(userCertificateGetRequest request) {
            return base.Channel.userCertificateGet(request);
        }
        
        public UserCertificateInfo[] userCertificateGet(UserCertificateGetCallParms userCertificateGetCallParms) {
            userCertificateGetRequest inValue = new userCertificateGetRequest();
            inValue.userCertificateGetCallParms = userCertificateGetCallParms;
            return ((AdminService)(this)).userCertificateGet(inValue).userCertificateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateSetResponse AdminService.userCertificateSet(userCertificateSetRequest request) {
            return base.Channel.userCertificateSet(request);
        }
        
        public int userCertificateSet(UserCertificateSetCallParms userCertificateSetCallParms) {
            userCertificateSetRequest inValue = new userCertificateSetRequest();
            inValue.userCertificateSetCallParms = userCertificateSetCallParms;
            return ((AdminService)(this)).userCertificateSet(inValue).userCertificateSetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateChallengeResponse AdminService.userCertificateChallenge(userCertificateChallengeRequest request) {
            return base.Channel.userCertificateChallenge(request);
        }
        
        public CertificateChallenge userCertificateChallenge(UserCertificateChallengeCallParms userCertificateChallengeCallParms) {
            userCertificateChallengeRequest inValue = new userCertificateChallengeRequest();
            inValue.userCertificateChallengeCallParms = userCertificateChallengeCallParms;
            return ((AdminService)(this)).userCertificateChallenge(inValue).userCertificateChallengeReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateAuthenticateResponse AdminService.userCertificateAuthenticate(userCertificateAuthenticateRequest request) {
            return base.Channel.userCertificateAuthenticate(request);
        }
        
        public void userCertificateAuthenticate(UserCertificateAuthenticateCallParms userCertificateAuthenticateCallParms) {
            userCertificateAuthenticateRequest inValue = new userCertificateAuthenticateRequest();
            inValue.userCertificateAuthenticateCallParms = userCertificateAuthenticateCallParms;
            ((AdminService)(this)).userCertificateAuthenticate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userCertificateListResponse AdminService.userCertificateList(userCertificateListRequest request) {
            return base.Channel.userCertificateList(request);
        }
        
        public UserCertificateListResult userCertificateList(UserCertificateListCallParms userCertificateListCallParms) {
            userCertificateListRequest inValue = new userCertificateListRequest();
            inValue.userCertificateListCallParms = userCertificateListCallParms;
            return ((AdminService)(this)).userCertificateList(inValue).userCertificateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardCreateResponse AdminService.preproducedCardCreate(preproducedCardCreateRequest request) {
            return base.Channel.preproducedCardCreate(request);
        }
        
        public PreproducedCardCreateResult preproducedCardCreate(PreproducedCardCreateCallParms preproducedCardCreateCallParms) {
            preproducedCardCreateRequest inValue = new preproducedCardCreateRequest();
            inValue.preproducedCardCreateCallParms = preproducedCardCreateCallParms;
            return ((AdminService)(this)).preproducedCardCreate(inValue).preproducedCardCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardDeleteResponse AdminService.preproducedCardDelete(preproducedCardDeleteRequest request) {
            return base.Channel.preproducedCardDelete(request);
        }
        
        public void preproducedCardDelete(PreproducedCardDeleteCallParms preproducedCardDeleteCallParms) {
            preproducedCardDeleteRequest inValue = new preproducedCardDeleteRequest();
            inValue.preproducedCardDeleteCallParms = preproducedCardDeleteCallParms;
            ((AdminService)(this)).preproducedCardDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardGetResponse AdminService.preproducedCardGet(preproducedCardGetRequest request) {
            return base.Channel.preproducedCardGet(request);
        }
        
        public PreproducedCardInfo preproducedCardGet(PreproducedCardGetCallParms preproducedCardGetCallParms) {
            preproducedCardGetRequest inValue = new preproducedCardGetRequest();
            inValue.preproducedCardGetCallParms = preproducedCardGetCallParms;
            return ((AdminService)(this)).preproducedCardGet(inValue).preproducedCardGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardSetResponse AdminService.preproducedCardSet(preproducedCardSetRequest request) {
            return base.Channel.preproducedCardSet(request);
        }
        
        public void preproducedCardSet(PreproducedCardSetCallParms preproducedCardSetCallParms) {
            preproducedCardSetRequest inValue = new preproducedCardSetRequest();
            inValue.preproducedCardSetCallParms = preproducedCardSetCallParms;
            ((AdminService)(this)).preproducedCardSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardListResponse AdminService.preproducedCardList(preproducedCardListRequest request) {
            return base.Channel.preproducedCardList(request);
        }
        
        public PreproducedCardListResult preproducedCardList(PreproducedCardListCallParms preproducedCardListCallParms) {
            preproducedCardListRequest inValue = new preproducedCardListRequest();
            inValue.preproducedCardListCallParms = preproducedCardListCallParms;
            return ((AdminService)(this)).preproducedCardList(inValue).preproducedCardListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        preproducedCardExportResponse AdminService.preproducedCardExport(preproducedCardExportRequest request) {
            return base.Channel.preproducedCardExport(request);
        }
        
        public CardExportResult preproducedCardExport(PreproducedCardExportCallParms preproducedCardExportCallParms) {
            preproducedCardExportRequest inValue = new preproducedCardExportRequest();
            inValue.preproducedCardExportCallParms = preproducedCardExportCallParms;
            return ((AdminService)(this)).preproducedCardExport(inValue).preproducedCardExportReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenLoadResponse AdminService.tokenLoad(tokenLoadRequest request) {
            return base.Channel.tokenLoad(request);
        }
        
        public TokenLoadResult tokenLoad(TokenLoadCallParms tokenLoadCallParms) {
            tokenLoadRequest inValue = new tokenLoadRequest();
            inValue.tokenLoadCallParms = tokenLoadCallParms;
            return ((AdminService)(this)).tokenLoad(inValue).tokenLoadReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenDeleteResponse AdminService.tokenDelete(tokenDeleteRequest request) {
            return base.Channel.tokenDelete(request);
        }
        
        public void tokenDelete(TokenDeleteCallParms tokenDeleteCallParms) {
            tokenDeleteRequest inValue = new tokenDeleteRequest();
            inValue.tokenDeleteCallParms = tokenDeleteCallParms;
            ((AdminService)(this)).tokenDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenGetResponse AdminService.tokenGet(tokenGetRequest request) {
            return base.Channel.tokenGet(request);
        }
        
        public TokenInfo tokenGet(TokenGetCallParms tokenGetCallParms) {
            tokenGetRequest inValue = new tokenGetRequest();
            inValue.tokenGetCallParms = tokenGetCallParms;
            return ((AdminService)(this)).tokenGet(inValue).tokenGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenSetResponse AdminService.tokenSet(tokenSetRequest request) {
            return base.Channel.tokenSet(request);
        }
        
        public void tokenSet(TokenSetCallParms tokenSetCallParms) {
            tokenSetRequest inValue = new tokenSetRequest();
            inValue.tokenSetCallParms = tokenSetCallParms;
            ((AdminService)(this)).tokenSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        tokenListResponse AdminService.tokenList(tokenListRequest request) {
            return base.Channel.tokenList(request);
        }
        
        public TokenListResult tokenList(TokenListCallParms tokenListCallParms) {
            tokenListRequest inValue = new tokenListRequest();
            inValue.tokenListCallParms = tokenListCallParms;
            return ((AdminService)(this)).tokenList(inValue).tokenListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialLoadResponse AdminService.smartCredentialLoad(smartCredentialLoadRequest request) {
            return base.Channel.smartCredentialLoad(request);
        }
        
        public SmartCredentialLoadResult smartCredentialLoad(SmartCredentialLoadCallParms smartCredentialLoadCallParms) {
            smartCredentialLoadRequest inValue = new smartCredentialLoadRequest();
            inValue.smartCredentialLoadCallParms = smartCredentialLoadCallParms;
            return ((AdminService)(this)).smartCredentialLoad(inValue).smartCredentialLoadReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialDeleteResponse AdminService.smartCredentialDelete(smartCredentialDeleteRequest request) {
            return base.Channel.smartCredentialDelete(request);
        }
        
        public void smartCredentialDelete(SmartCredentialDeleteCallParms smartCredentialDeleteCallParms) {
            smartCredentialDeleteRequest inValue = new smartCredentialDeleteRequest();
            inValue.smartCredentialDeleteCallParms = smartCredentialDeleteCallParms;
            ((AdminService)(this)).smartCredentialDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialGetResponse AdminService.smartCredentialGet(smartCredentialGetRequest request) {
            return base.Channel.smartCredentialGet(request);
        }
        
        public SmartCredentialInfo smartCredentialGet(SmartCredentialGetCallParms smartCredentialGetCallParms) {
            smartCredentialGetRequest inValue = new smartCredentialGetRequest();
            inValue.smartCredentialGetCallParms = smartCredentialGetCallParms;
            return ((AdminService)(this)).smartCredentialGet(inValue).smartCredentialGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialChallengeGetResponse AdminService.smartCredentialChallengeGet(smartCredentialChallengeGetRequest request) {
            return base.Channel.smartCredentialChallengeGet(request);
        }
        
        public byte[] smartCredentialChallengeGet(SmartCredentialChallengeGetCallParms smartCredentialChallengeGetCallParms) {
            smartCredentialChallengeGetRequest inValue = new smartCredentialChallengeGetRequest();
            inValue.smartCredentialChallengeGetCallParms = smartCredentialChallengeGetCallParms;
            return ((AdminService)(this)).smartCredentialChallengeGet(inValue).smartCredentialChallengeGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialChallengeAuthenticateResponse AdminService.smartCredentialChallengeAuthenticate(smartCredentialChallengeAuthenticateRequest request) {
            return base.Channel.smartCredentialChallengeAuthenticate(request);
        }
        
        public byte[] smartCredentialChallengeAuthenticate(SmartCredentialChallengeAuthenticateCallParms smartCredentialChallengeAuthenticateCallParms) {
            smartCredentialChallengeAuthenticateRequest inValue = new smartCredentialChallengeAuthenticateRequest();
            inValue.smartCredentialChallengeAuthenticateCallParms = smartCredentialChallengeAuthenticateCallParms;
            return ((AdminService)(this)).smartCredentialChallengeAuthenticate(inValue).smartCredentialChallengeAuthenticateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialSetResponse AdminService.smartCredentialSet(smartCredentialSetRequest request) {
            return base.Channel.smartCredentialSet(request);
        }
        
        public void smartCredentialSet(SmartCredentialSetCallParms smartCredentialSetCallParms) {
            smartCredentialSetRequest inValue = new smartCredentialSetRequest();
            inValue.smartCredentialSetCallParms = smartCredentialSetCallParms;
            ((AdminService)(this)).smartCredentialSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        smartCredentialListResponse AdminService.smartCredentialList(smartCredentialListRequest request) {
            return base.Channel.smartCredentialList(request);
        }
        
        public SmartCredentialListResult smartCredentialList(SmartCredentialListCallParms smartCredentialListCallParms) {
            smartCredentialListRequest inValue = new smartCredentialListRequest();
            inValue.smartCredentialListCallParms = smartCredentialListCallParms;
            return ((AdminService)(this)).smartCredentialList(inValue).smartCredentialListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        challengeGetResponse AdminService.challengeGet(challengeGetRequest request) {
            return base.Channel.challengeGet(request);
        }
        
        public Challenge[] challengeGet(ChallengeGetCallParms challengeGetCallParms) {
            challengeGetRequest inValue = new challengeGetRequest();
            inValue.challengeGetCallParms = challengeGetCallParms;
            return ((AdminService)(this)).challengeGet(inValue).challengeGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        challengeAuthenticateResponse AdminService.challengeAuthenticate(challengeAuthenticateRequest request) {
            return base.Channel.challengeAuthenticate(request);
        }
        
        public void challengeAuthenticate(ChallengeAuthenticateCallParms challengeAuthenticateCallParms) {
            challengeAuthenticateRequest inValue = new challengeAuthenticateRequest();
            inValue.challengeAuthenticateCallParms = challengeAuthenticateCallParms;
            ((AdminService)(this)).challengeAuthenticate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ipListAddResponse AdminService.ipListAdd(ipListAddRequest request) {
            return base.Channel.ipListAdd(request);
        }
        
        public void ipListAdd(IPListAddCallParms ipListAddCallParms) {
            ipListAddRequest inValue = new ipListAddRequest();
            inValue.ipListAddCallParms = ipListAddCallParms;
            ((AdminService)(this)).ipListAdd(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ipListDeleteResponse AdminService.ipListDelete(ipListDeleteRequest request) {
            return base.Channel.ipListDelete(request);
        }
        
        public void ipListDelete(IPListDeleteCallParms ipListDeleteCallParms) {
            ipListDeleteRequest inValue = new ipListDeleteRequest();
            inValue.ipListDeleteCallParms = ipListDeleteCallParms;
            ((AdminService)(this)).ipListDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ipListGetResponse AdminService.ipListGet(ipListGetRequest request) {
            return base.Channel.ipListGet(request);
        }
        
        public IPListEntry ipListGet(IPListGetCallParms ipListGetCallParms) {
            ipListGetRequest inValue = new ipListGetRequest();
            inValue.ipListGetCallParms = ipListGetCallParms;
            return ((AdminService)(this)).ipListGet(inValue).ipListGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ipListListResponse AdminService.ipListList(ipListListRequest request) {
            return base.Channel.ipListList(request);
        }
        
        public IPListListResult ipListList(IPListListCallParms ipListListCallParms) {
            ipListListRequest inValue = new ipListListRequest();
            inValue.ipListListCallParms = ipListListCallParms;
            return ((AdminService)(this)).ipListList(inValue).ipListListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        auditGetResponse AdminService.auditGet(auditGetRequest request) {
            return base.Channel.auditGet(request);
        }
        
        public AuditInfo auditGet(AuditGetCallParms auditGetCallParms) {
            auditGetRequest inValue = new auditGetRequest();
            inValue.auditGetCallParms = auditGetCallParms;
            return ((AdminService)(this)).auditGet(inValue).auditGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        auditListResponse AdminService.auditList(auditListRequest request) {
            return base.Channel.auditList(request);
        }
        
        public AuditListResult auditList(AuditListCallParms auditListCallParms) {
            auditListRequest inValue = new auditListRequest();
            inValue.auditListCallParms = auditListCallParms;
            return ((AdminService)(this)).auditList(inValue).auditListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        auditCreateResponse AdminService.auditCreate(auditCreateRequest request) {
            return base.Channel.auditCreate(request);
        }
        
        public void auditCreate(AuditCreateCallParms auditCreateCallParms) {
            auditCreateRequest inValue = new auditCreateRequest();
            inValue.auditCreateCallParms = auditCreateCallParms;
            ((AdminService)(this)).auditCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        auditDeleteResponse AdminService.auditDelete(auditDeleteRequest request) {
            return base.Channel.auditDelete(request);
        }
        
        public long auditDelete(AuditDeleteCallParms auditDeleteCallParms) {
            auditDeleteRequest inValue = new auditDeleteRequest();
            inValue.auditDeleteCallParms = auditDeleteCallParms;
            return ((AdminService)(this)).auditDelete(inValue).auditDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateGetResponse AdminService.transactionCertificateGet(transactionCertificateGetRequest request) {
            return base.Channel.transactionCertificateGet(request);
        }
        
        public TransactionCertificateInfo transactionCertificateGet(TransactionCertificateGetCallParms transactionCertificateGetCallParms) {
            transactionCertificateGetRequest inValue = new transactionCertificateGetRequest();
            inValue.transactionCertificateGetCallParms = transactionCertificateGetCallParms;
            return ((AdminService)(this)).transactionCertificateGet(inValue).transactionCertificateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateListResponse AdminService.transactionCertificateList(transactionCertificateListRequest request) {
            return base.Channel.transactionCertificateList(request);
        }
        
        public TransactionCertificateListResult transactionCertificateList(NameValue[] transactionCertificateListCallParms) {
            transactionCertificateListRequest inValue = new transactionCertificateListRequest();
            inValue.transactionCertificateListCallParms = transactionCertificateListCallParms;
            return ((AdminService)(this)).transactionCertificateList(inValue).transactionCertificateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateCreateResponse AdminService.transactionCertificateCreate(transactionCertificateCreateRequest request) {
            return base.Channel.transactionCertificateCreate(request);
        }
        
        public void transactionCertificateCreate(TransactionCertificateCreateCallParms transactionCertificateCreateCallParms) {
            transactionCertificateCreateRequest inValue = new transactionCertificateCreateRequest();
            inValue.transactionCertificateCreateCallParms = transactionCertificateCreateCallParms;
            ((AdminService)(this)).transactionCertificateCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateDeleteResponse AdminService.transactionCertificateDelete(transactionCertificateDeleteRequest request) {
            return base.Channel.transactionCertificateDelete(request);
        }
        
        public void transactionCertificateDelete(TransactionCertificateDeleteCallParms transactionCertificateDeleteCallParms) {
            transactionCertificateDeleteRequest inValue = new transactionCertificateDeleteRequest();
            inValue.transactionCertificateDeleteCallParms = transactionCertificateDeleteCallParms;
            ((AdminService)(this)).transactionCertificateDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateSetResponse AdminService.transactionCertificateSet(transactionCertificateSetRequest request) {
            return base.Channel.transactionCertificateSet(request);
        }
        
        public void transactionCertificateSet(TransactionCertificateSetCallParms transactionCertificateSetCallParms) {
            transactionCertificateSetRequest inValue = new transactionCertificateSetRequest();
            inValue.transactionCertificateSetCallParms = transactionCertificateSetCallParms;
            ((AdminService)(this)).transactionCertificateSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateExportResponse AdminService.transactionCertificateExport(transactionCertificateExportRequest request) {
            return base.Channel.transactionCertificateExport(request);
        }
        
        public TransactionCertificateExportResult transactionCertificateExport(TransactionCertificateExportCallParms transactionCertificateExportCallParms) {
            transactionCertificateExportRequest inValue = new transactionCertificateExportRequest();
            inValue.transactionCertificateExportCallParms = transactionCertificateExportCallParms;
            return ((AdminService)(this)).transactionCertificateExport(inValue).transactionCertificateExportReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateImportVerifyResponse AdminService.transactionCertificateImportVerify(transactionCertificateImportVerifyRequest request) {
            return base.Channel.transactionCertificateImportVerify(request);
        }
        
        public TransactionCertificateImportVerifyResult transactionCertificateImportVerify(TransactionCertificateImportVerifyCallParms transactionCertificateImportVerifyCallParms) {
            transactionCertificateImportVerifyRequest inValue = new transactionCertificateImportVerifyRequest();
            inValue.transactionCertificateImportVerifyCallParms = transactionCertificateImportVerifyCallParms;
            return ((AdminService)(this)).transactionCertificateImportVerify(inValue).transactionCertificateImportVerifyReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        transactionCertificateImportResponse AdminService.transactionCertificateImport(transactionCertificateImportRequest request) {
            return base.Channel.transactionCertificateImport(request);
        }
        
        public void transactionCertificateImport(TransactionCertificateImportCallParms transactionCertificateImportCallParms) {
            transactionCertificateImportRequest inValue = new transactionCertificateImportRequest();
            inValue.transactionCertificateImportCallParms = transactionCertificateImportCallParms;
            ((AdminService)(this)).transactionCertificateImport(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateGetResponse AdminService.caCertificateGet(caCertificateGetRequest request) {
            return base.Channel.caCertificateGet(request);
        }
        
        public CACertificateInfo caCertificateGet(CACertificateGetCallParms caCertificateGetCallParms) {
            caCertificateGetRequest inValue = new caCertificateGetRequest();
            inValue.caCertificateGetCallParms = caCertificateGetCallParms;
            return ((AdminService)(this)).caCertificateGet(inValue).caCertificateGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateListResponse AdminService.caCertificateList(caCertificateListRequest request) {
            return base.Channel.caCertificateList(request);
        }
        
        public CACertificateListResult caCertificateList(NameValue[] caCertificateListCallParms) {
            caCertificateListRequest inValue = new caCertificateListRequest();
            inValue.caCertificateListCallParms = caCertificateListCallParms;
            return ((AdminService)(this)).caCertificateList(inValue).caCertificateListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateLoadResponse AdminService.caCertificateLoad(caCertificateLoadRequest request) {
            return base.Channel.caCertificateLoad(request);
        }
        
        public void caCertificateLoad(CACertificateLoadCallParms caCertificateLoadCallParms) {
            caCertificateLoadRequest inValue = new caCertificateLoadRequest();
            inValue.caCertificateLoadCallParms = caCertificateLoadCallParms;
            ((AdminService)(this)).caCertificateLoad(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateDeleteResponse AdminService.caCertificateDelete(caCertificateDeleteRequest request) {
            return base.Channel.caCertificateDelete(request);
        }
        
        public void caCertificateDelete(CACertificateDeleteCallParms caCertificateDeleteCallParms) {
            caCertificateDeleteRequest inValue = new caCertificateDeleteRequest();
            inValue.caCertificateDeleteCallParms = caCertificateDeleteCallParms;
            ((AdminService)(this)).caCertificateDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateSetResponse AdminService.caCertificateSet(caCertificateSetRequest request) {
            return base.Channel.caCertificateSet(request);
        }
        
        public void caCertificateSet(CACertificateSetCallParms caCertificateSetCallParms) {
            caCertificateSetRequest inValue = new caCertificateSetRequest();
            inValue.caCertificateSetCallParms = caCertificateSetCallParms;
            ((AdminService)(this)).caCertificateSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateExportResponse AdminService.caCertificateExport(caCertificateExportRequest request) {
            return base.Channel.caCertificateExport(request);
        }
        
        public CACertificateExportResult caCertificateExport(CACertificateExportCallParms caCertificateExportCallParms) {
            caCertificateExportRequest inValue = new caCertificateExportRequest();
            inValue.caCertificateExportCallParms = caCertificateExportCallParms;
            return ((AdminService)(this)).caCertificateExport(inValue).caCertificateExportReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        caCertificateLoadVerifyResponse AdminService.caCertificateLoadVerify(caCertificateLoadVerifyRequest request) {
            return base.Channel.caCertificateLoadVerify(request);
        }
        
        public CACertificateLoadVerifyResult caCertificateLoadVerify(CACertificateLoadVerifyCallParms caCertificateLoadVerifyCallParms) {
            caCertificateLoadVerifyRequest inValue = new caCertificateLoadVerifyRequest();
            inValue.caCertificateLoadVerifyCallParms = caCertificateLoadVerifyCallParms;
            return ((AdminService)(this)).caCertificateLoadVerify(inValue).caCertificateLoadVerifyReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportDefinitionGetResponse AdminService.reportDefinitionGet(reportDefinitionGetRequest request) {
            return base.Channel.reportDefinitionGet(request);
        }
        
        public ReportDefinitionInfo reportDefinitionGet(ReportDefinitionGetCallParms reportDefinitionGetCallParms) {
            reportDefinitionGetRequest inValue = new reportDefinitionGetRequest();
            inValue.reportDefinitionGetCallParms = reportDefinitionGetCallParms;
            return ((AdminService)(this)).reportDefinitionGet(inValue).reportDefinitionGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportDefinitionListResponse AdminService.reportDefinitionList(reportDefinitionListRequest request) {
            return base.Channel.reportDefinitionList(request);
        }
        
        public ReportDefinitionListResult reportDefinitionList(NameValue[] reportDefinitionListCallParms) {
            reportDefinitionListRequest inValue = new reportDefinitionListRequest();
            inValue.reportDefinitionListCallParms = reportDefinitionListCallParms;
            return ((AdminService)(this)).reportDefinitionList(inValue).reportDefinitionListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportCreateResponse AdminService.reportCreate(reportCreateRequest request) {
            return base.Channel.reportCreate(request);
        }
        
        public string reportCreate(ReportCreateCallParms reportCreateCallParms) {
            reportCreateRequest inValue = new reportCreateRequest();
            inValue.reportCreateCallParms = reportCreateCallParms;
            return ((AdminService)(this)).reportCreate(inValue).reportCreateReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportGetResponse AdminService.reportGet(reportGetRequest request) {
            return base.Channel.reportGet(request);
        }
        
        public ReportInfo reportGet(ReportGetCallParms reportGetCallParms) {
            reportGetRequest inValue = new reportGetRequest();
            inValue.reportGetCallParms = reportGetCallParms;
            return ((AdminService)(this)).reportGet(inValue).reportGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportListResponse AdminService.reportList(reportListRequest request) {
            return base.Channel.reportList(request);
        }
        
        public ReportListResult reportList(ReportListCallParms reportListCallParms) {
            reportListRequest inValue = new reportListRequest();
            inValue.reportListCallParms = reportListCallParms;
            return ((AdminService)(this)).reportList(inValue).reportListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reportDeleteResponse AdminService.reportDelete(reportDeleteRequest request) {
            return base.Channel.reportDelete(request);
        }
        
        public void reportDelete(ReportDeleteCallParms reportDeleteCallParms) {
            reportDeleteRequest inValue = new reportDeleteRequest();
            inValue.reportDeleteCallParms = reportDeleteCallParms;
            ((AdminService)(this)).reportDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userFederationCreateResponse AdminService.userFederationCreate(userFederationCreateRequest request) {
            return base.Channel.userFederationCreate(request);
        }
        
        public void userFederationCreate(UserFederationCreateCallParms userFederationCreateCallParms) {
            userFederationCreateRequest inValue = new userFederationCreateRequest();
            inValue.userFederationCreateCallParms = userFederationCreateCallParms;
            ((AdminService)(this)).userFederationCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userFederationDeleteResponse AdminService.userFederationDelete(userFederationDeleteRequest request) {
            return base.Channel.userFederationDelete(request);
        }
        
        public int userFederationDelete(UserFederationDeleteCallParms userFederationDeleteCallParms) {
            userFederationDeleteRequest inValue = new userFederationDeleteRequest();
            inValue.userFederationDeleteCallParms = userFederationDeleteCallParms;
            return ((AdminService)(this)).userFederationDelete(inValue).userFederationDeleteReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userFederationGetResponse AdminService.userFederationGet(userFederationGetRequest request) {
            return base.Channel.userFederationGet(request);
        }
        
        public UserFederationInfo[] userFederationGet(UserFederationGetCallParms userFederationGetCallParms) {
            userFederationGetRequest inValue = new userFederationGetRequest();
            inValue.userFederationGetCallParms = userFederationGetCallParms;
            return ((AdminService)(this)).userFederationGet(inValue).userFederationGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userFederationSetResponse AdminService.userFederationSet(userFederationSetRequest request) {
            return base.Channel.userFederationSet(request);
        }
        
        public void userFederationSet(UserFederationSetCallParms userFederationSetCallParms) {
            userFederationSetRequest inValue = new userFederationSetRequest();
            inValue.userFederationSetCallParms = userFederationSetCallParms;
            ((AdminService)(this)).userFederationSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        userFederationListResponse AdminService.userFederationList(userFederationListRequest request) {
            return base.Channel.userFederationList(request);
        }
        
        public UserFederationListResult userFederationList(UserFederationListCallParms userFederationListCallParms) {
            userFederationListRequest inValue = new userFederationListRequest();
            inValue.userFederationListCallParms = userFederationListCallParms;
            return ((AdminService)(this)).userFederationList(inValue).userFederationListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaCreateResponse AdminService.managedCaCreate(managedCaCreateRequest request) {
            return base.Channel.managedCaCreate(request);
        }
        
        public void managedCaCreate(ManagedCaCreateCallParms managedCaCreateCallParms) {
            managedCaCreateRequest inValue = new managedCaCreateRequest();
            inValue.managedCaCreateCallParms = managedCaCreateCallParms;
            ((AdminService)(this)).managedCaCreate(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaDeleteResponse AdminService.managedCaDelete(managedCaDeleteRequest request) {
            return base.Channel.managedCaDelete(request);
        }
        
        public void managedCaDelete(ManagedCaDeleteCallParms managedCaDeleteCallParms) {
            managedCaDeleteRequest inValue = new managedCaDeleteRequest();
            inValue.managedCaDeleteCallParms = managedCaDeleteCallParms;
            ((AdminService)(this)).managedCaDelete(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaGetResponse AdminService.managedCaGet(managedCaGetRequest request) {
            return base.Channel.managedCaGet(request);
        }
        
        public ManagedCaInfo managedCaGet(ManagedCaGetCallParms managedCaGetCallParms) {
            managedCaGetRequest inValue = new managedCaGetRequest();
            inValue.managedCaGetCallParms = managedCaGetCallParms;
            return ((AdminService)(this)).managedCaGet(inValue).managedCaGetReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaSetResponse AdminService.managedCaSet(managedCaSetRequest request) {
            return base.Channel.managedCaSet(request);
        }
        
        public void managedCaSet(ManagedCaSetCallParms managedCaSetCallParms) {
            managedCaSetRequest inValue = new managedCaSetRequest();
            inValue.managedCaSetCallParms = managedCaSetCallParms;
            ((AdminService)(this)).managedCaSet(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaListResponse AdminService.managedCaList(managedCaListRequest request) {
            return base.Channel.managedCaList(request);
        }
        
        public ManagedCaInfoList managedCaList(NameValue[] managedCaListCallParms) {
            managedCaListRequest inValue = new managedCaListRequest();
            inValue.managedCaListCallParms = managedCaListCallParms;
            return ((AdminService)(this)).managedCaList(inValue).managedCaListReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaPivSignContentResponse AdminService.managedCaPivSignContent(managedCaPivSignContentRequest request) {
            return base.Channel.managedCaPivSignContent(request);
        }
        
        public PivSignContentResult managedCaPivSignContent(PivSignContentCallParms pivSignContentCallParms) {
            managedCaPivSignContentRequest inValue = new managedCaPivSignContentRequest();
            inValue.pivSignContentCallParms = pivSignContentCallParms;
            return ((AdminService)(this)).managedCaPivSignContent(inValue).pivSignContentReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        isMicrosoftCaSupportAvailableResponse AdminService.isMicrosoftCaSupportAvailable(isMicrosoftCaSupportAvailableRequest request) {
            return base.Channel.isMicrosoftCaSupportAvailable(request);
        }
        
        public bool isMicrosoftCaSupportAvailable(NameValue[] microsoftCaSupportAvailableCallParms) {
            isMicrosoftCaSupportAvailableRequest inValue = new isMicrosoftCaSupportAvailableRequest();
            inValue.microsoftCaSupportAvailableCallParms = microsoftCaSupportAvailableCallParms;
            return ((AdminService)(this)).isMicrosoftCaSupportAvailable(inValue).microsoftCaSupportAvailableReturn;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        managedCaIsCertRevokedResponse AdminService.managedCaIsCertRevoked(managedCaIsCertRevokedRequest request) {
            return base.Channel.managedCaIsCertRevoked(request);
        }
        
        public ManagedCaIsCertRevokedResult managedCaIsCertRevoked(ManagedCaIsCertRevokedCallParms managedCaIsCertRevokedCallParms) {
            managedCaIsCertRevokedRequest inValue = new managedCaIsCertRevokedRequest();
            inValue.managedCaIsCertRevokedCallParms = managedCaIsCertRevokedCallParms;
            return ((AdminService)(this)).managedCaIsCertRevoked(inValue).managedCaIsCertRevokedReturn;
        }
    }
}
#pragma warning restore 1591
