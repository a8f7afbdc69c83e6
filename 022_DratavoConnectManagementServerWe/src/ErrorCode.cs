/*
 * Assigns a fixed integer to each named error condition, so a condition keeps the same number
 * however members are reordered or renamed. Members are grouped by subject into numbered blocks,
 * such as 0–54, 160–171 or 2600–2648, and most blocks have unused numbers between them. The enum
 * has no methods or behavior of its own; anything that turns these values into messages or
 * responses works from the numbers and names given here. Because the underlying type is the
 * default int and every value is explicit, a new member needs a number that is not already used,
 * chosen inside or next to its subject's block.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// No member is marked as an empty or unset value, so default(ErrorCode), an uninitialized
    /// field of this type, and a cast from 0 all read as NotFoundDeviceType. The compiler accepts
    /// two members with the same number and treats them as equal, so a repeated value causes no
    /// build error. Before adding a member, search this list for the number you plan to use.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// NotFound codes 0 through 54 run without gaps, one per line, 55 in all. The next free
        /// number is 55, and this block can grow up to 119 before it meets 120. Not every
        /// NotFound-named member lives here: NotFoundSMSTemplate is 581, NotFoundPortNumber is 637
        /// and NotFoundLicenseNotificationConfigSetting is 3050, so a range test such as value
        /// &lt;= 54 misses them.
        /// </summary>
        NotFoundDeviceType = 0,
        NotFoundUser = 1,
        NotFoundDevice = 2,
        NotFoundDeviceGroup = 3,
        NotFoundDeviceNote = 4,
        NotFoundDeviceGroupNote = 5,
        NotFoundOauthInfoRequestId = 6,
        NotFoundProtocolInstance = 7,
        NotFoundProtocolAdapter = 8,
        NotFoundProtocol = 9,
        NotFoundRole = 10,
        NotFoundEmailServerConfigSetting = 11,
        NotFoundXsightConfigSetting = 12,
        NotFoundSnapConfigSetting = 13,
        NotFoundMobicontrolConfigSetting = 14,
        NotFoundHistoricalDataCollectionConfigSetting = 15,
        NotFoundLoggingCollectionConfigSetting = 16,
        NotFoundMeasurementSystemConfigSetting = 17,
        NotFoundRule = 18,
        NotFoundProfileProperty = 19,
        NotFoundAction = 20,
        NotFoundUserDisplayProperty = 21,
        NotFoundReport = 22,
        NotFoundEmailTemplate = 23,
        NotFoundAutoEnrollmentRule = 24,
        NotFoundReportSchedule = 25,
        NotFoundChartName = 26,
        NotFoundProductInformation = 27,
        NotFoundDeviceStatusFlagHistory = 28,
        NotFoundTransactionTimeoutConfigSetting = 29,
        NotFoundMetatransactionTimeoutConfigSetting = 30,
        NotFoundDeviceModel = 31,
        NotFoundSMSConfigSetting = 32,
        NotFoundDatabaseTruncationSetting = 33,
        NotFoundCanvas = 34,
        NotFoundRegistryServiceConfigSetting = 35,
        NotFoundPasswordSecurityConfigSetting = 36,
        NotFoundApiClient = 37,
        NotFoundGlobalProxyConfigSetting = 38,
        NotFoundUserGroup = 39,
        NotFoundConnectionPingIntervalConfigSetting = 40,
        NotFoundDefaultRoleConfigSetting = 41,
        NotFoundUniqueGroupNamesSetting = 42,
        NotFoundDataFromDevice = 43,
        NotFoundDeviceLogsConfigSetting = 44,
        NotFoundManagementServerInstance = 45,
        NotFoundSlackConfigSetting = 46,
        NotFoundSlackMessageTemplate = 47,
        NotFoundAuditLogConfigSetting = 48,
        NotFoundAccessControlPolicyConfigSetting = 49,
        NotFoundCloudLinkAgent = 50,
        NotFoundExternalPermissionCacheLifetimeConfigSetting = 51,
        NotFoundFileStoreFileRemovalConfigSetting = 52,
        NotFoundDeviceFirmware = 53,
        NotFoundPrintServerConfigSetting = 54,

        /// <summary>
        /// Three codes take 120–122, and 123 to 139 are unused, so a further code of this kind can
        /// take 123 without touching the block that starts at 140.
        /// </summary>
        UnAvailableServiceXsight = 120,
        UnAvailableServiceCloudLinkAgent = 121,
        UnAvailableServiceCloudLinkBroker = 122,

        /// <summary>
        /// Xsight codes fill all ten numbers from 140 to 149, and 150–159 are unused before the
        /// sign-in block at 160.
        /// </summary>
        XsighIncidentNotFound = 140,
        XsightDeviceNotFound = 141,
        XsightIncidentCreationError = 142,
        XsightIncidentRetrievalError = 143,
        XsightIncidentSetStatusError = 144,
        XsightIncidentNullDeviceIds = 145,
        XsightIncidentNullXsightIncident = 146,
        XsightIncidentNullXsightIncidentTitle = 147,
        XsightIncidentNullXsightIncidentDescription = 148,
        XsightDisabledError = 149,


        /// <summary>
        /// Sign-in codes 160–171 are consecutive. SignInWrongCredentials (162) and
        /// SignInWrongCredentialsLastAttempt (169) are separate values, as are
        /// SignInLockedOutUserError (168) and SignInTemporaryLockedOutUserError (170). Code that
        /// matches one member of such a pair by equality does not catch the other.
        /// </summary>
        SignInDisabledUserError = 160,
        SignInRequireChangePasswordError = 161,
        SignInWrongCredentials = 162,
        SignInWrongClientIdOrSecret = 163,
        SignInUnknownRefreshToken = 164,
        SignInInvalidGrant = 165,
        SignInNoRoles = 166,
        SignInExpiredRefreshToken = 167,
        SignInLockedOutUserError = 168,
        SignInWrongCredentialsLastAttempt = 169,
        SignInTemporaryLockedOutUserError = 170,
        SignInPermissionsWereChanged = 171,

        /// <summary>
        /// Query and paging codes take 180–183, and 184–199 are unused before the user block.
        /// </summary>
        InvalidSortProperty = 180,
        InvalidTakeParameter = 181,
        InvalidSkipParameter = 182,
        InvalidQueryParamter = 183,

        /// <summary>
        /// User codes fill 200–229 with no gap, thirty members. The OAuth codes follow at 230 and
        /// the notes codes at 232–236, so there is no free number at the end of this block. A new
        /// user code has to go into an unused stretch, such as 237–239 or a later free range.
        /// </summary>
        UserCreationError = 200,
        UserUpdateInfoError = 201,
        UserPasswordSetError = 202,
        UserPasswordChangeError = 203,
        UserRolesAssignmentError = 204,
        UserRoleRemovalError = 205,
        UserDisableError = 206,
        UserAnonymizeError = 207,
        UserEnableError = 208,
        UserAccessAnonymizedUserError = 209,
        UserNullInputUserPassword = 210,
        UserNullOrEmptyInputUserIds = 211,
        UserNullUpdateUserView = 212,
        UserNullUserView = 213,
        UserNullInputUser = 214,
        UserNullOrEmptyInputUserFullName = 215,
        UserNullOrEmptyInputUserUserName = 216,
        UserNullOrEmptyInputUserEmail = 217,
        UserNullOrEmptyInputCurrentPassword = 218,
        UserNullOrEmptyInputNewPassword = 219,
        UserInvalidUserId = 220,
        UserNullPropertyName = 221,
        UserNullPropertyValue = 222,
        UserInvalidInputUserUserName = 223,
        UserHasNoAssignedRoles = 224,
        UserIncorrectOldPassword = 225,
        UserUserNameAlreadyTaken = 226,
        /// <summary>
        /// This member sits in the user block at 227 although its name lacks the User prefix.
        /// Grouping here is by number, not by name prefix.
        /// </summary>
        LoggedInUserSameAsSetPasswordUser = 227,
        UserNewPasswordSameAsOldPassword = 228,
        UserInvalidUpdateRolesView = 229,

        /// <summary>
        /// OAuth codes 230–231 sit directly after the user block and directly before the notes
        /// block, with no free number on either side.
        /// </summary>
        OAuthClientRequestError = 230,
        OathInvalidStateInput = 231,

        /// <summary>
        /// Notes codes take 232–236, and 237–239 are unused before the protocol adapter block at
        /// 240.
        /// </summary>
        NotesNullGroupNoteView = 232,
        NotesNullDeviceNoteView = 233,
        NotesNullOrEmptyDeviceNoteSubject = 234,
        NotesNullDeviceNoteDescription = 235,
        NotesNullOrEmptyGroupNoteSubject = 236,

        /// <summary>
        /// Protocol adapter codes take 240–250, eleven consecutive values. A second protocol
        /// adapter group starts at 2000, and ProtocolAdapterDeleteFailed (5007) and
        /// ProtocolAdapterInitializationMessageNotFound (5008) appear much later. These names are
        /// therefore not confined to one range.
        /// </summary>
        ProtocolAdapterInvalidNameError = 240,
        ProtocolAdapterDoesNotSupportProtocolError = 241,
        ProtocolAdapterOAuthActionMissingHostAddressError = 242,
        ProtocolAdapterInvalidAction = 243,
        ProtocolAdapterAlreadyInCluster = 244,
        ProtocolAdapterMustBeCluster = 245,
        ProtocolAdapterAlreadyExists = 246,
        ProtocolAdapterClusterCanNotDeleteNotEmpty = 247,
        ProtocolAdapterOnlyOneProtocolInstanceAllowed = 248,
        ProtocolAdapterActionDoesNotSupportMultiple = 249,
        ProtocolAdapterLevelActionNotFound = 250,

        /// <summary>
        /// Role codes take 260–271. RoleDeletionHasGroupsAssignedError sits at 271, at the end of
        /// the block rather than beside RoleDeletionHasUsersAssignedError at 260. Values here
        /// follow numeric order, not topic order, so moving it next to its sibling would mean
        /// changing one of the numbers.
        /// </summary>
        RoleDeletionHasUsersAssignedError = 260,
        RoleFixedPermissionsDeletionError = 261,
        RoleDeletionError = 262,
        RoleAdministratorRenameError = 263,
        RoleRenameError = 264,
        RoleCreationError = 265,
        RoleFixedPermissionsUpdateError = 266,
        RoleCreationNameExistsError = 267,
        RoleNullPermissions = 268,
        RoleInvalidPermissionType = 269,
        RoleInvalidPermissionAccessLevel = 270,
        RoleDeletionHasGroupsAssignedError = 271,

        /// <summary>
        /// ProfileParsingError stands alone at 280, and the device type codes continue directly
        /// from 281, so 280–289 has no gap.
        /// </summary>
        ProfileParsingError = 280,

        /// <summary>
        /// Device type codes take 281–289, and 290–299 are unused before the settings block at 300.
        /// </summary>
        DeviceTypeMalformedSearchQuery = 281,
        DeviceTypeCacheCorruption = 282,
        DeviceTypeHasExistingDevices = 283,
        DeviceTypeExistsInRules = 284,
        DeviceTypeInvalidUploadedImage = 285,
        DeviceTypeInvalidContentIdFormat = 286,
        DeviceTypeImageUsedInCanvas = 287,
        DeviceTypeInvalidImageName = 288,
        DeviceTypeDeactivatedBySystem = 289,

        /// <summary>
        /// Settings codes take 300–319, twenty consecutive values, and the rules block follows
        /// directly at 320, so this block has no free number at its end. Further settings codes
        /// live in 2600–2648 and 4350–4355, and SettingsNullLicenseNotificationConfigSetting is
        /// 3051, so settings errors span several ranges.
        /// </summary>
        FailedToRetrieveSetting = 300,
        SettingsInvalidUrl = 301,
        SettingsInvalidXsightConfig = 302,
        SettingsNullXsightConfig = 303,
        SettingsNullSnapConfig = 304,
        SettingsNullMobiControlConfig = 305,
        SettingsNullLoggingConfig = 306,
        SettingsInvalidSystemLogLevel = 307,
        SettingsNullDatabaseCollectionConfig = 308,
        SettingsNullMeasurementSystemConfig = 309,
        SettingsNullEmailSeverConfig = 310,
        SettingsNullEmailSeverHost = 311,
        SettingsNullEmailFromAddress = 312,
        SettingsInvalidEmailServerCredential = 313,
        SettingsNullTransactionTimeoutConfig = 314,
        SettingsInvalidTransactionTimeoutValue = 315,
        SettingsNullSMSConfigSetting = 316,
        SettingsNullDatabaseTruncationSetting = 317,
        SettingsNullConnectionPingIntervalConfig = 318,
        SettingsInvalidConnectionPingIntervalValue = 319,

        /// <summary>
        /// Rules codes run from 320 to 348, 29 consecutive values, and both the Rules and Rule
        /// prefixes occur within the block. RuleSlackConfigDisabledError sits far away at 4001,
        /// next to the Slack codes, rather than beside RuleEmailConfigDisabledError (346) and
        /// RuleSMSConfigDisabledError (347).
        /// </summary>
        RulesNullInputRuleView = 320,
        RulesNullActionRuleView = 321,
        RulesNullAutomationRuleView = 322,
        RulesNullIndividualAutomationRuleView = 323,
        RulesNullEnrollmentRuleView = 324,
        RulesNullComplianceRuleView = 325,
        RulesMissingOverallIds = 326,
        RulesNullInputRuleDeviceTypeId = 327,
        RulesNullOrEmptyInputRuleName = 328,
        RulesNullOrEmptyInputCustomRuleText = 329,
        RulesNullInputAction = 330,
        RulesNullInputCondition = 331,
        RuleInvalidActionInput = 332,
        RuleInvalidInputRuleViewConditionPropertyType = 333,
        RuleInvalidUserId = 334,
        RuleInvalidTimeConditionTimeZone = 335,
        RuleInvalidTimeConditionStartDay = 336,
        RuleInvalidTimeConditionEndDay = 337,
        RuleInvalidTimeConditionWeekday = 338,
        RuleMissingDeviceTypeInDeviceGroups = 339,
        RuleInvalidIndividualAutomationInputs = 340,
        RuleInvalidAutomationInput = 341,
        RuleInvalidComplianceInputs = 342,
        RulesInvalidRuleName = 343,
        RulesInvalidRuleDescription = 344,
        RuleInvalidQueryFormat = 345,
        RuleEmailConfigDisabledError = 346,
        RuleSMSConfigDisabledError = 347,
        RuleIncompatibleDeviceTypesForActions = 348,

        /// <summary>
        /// Device group codes take 350–357. Other device-group values appear later:
        /// DeviceGroupInUseByReports is 4570, DeviceGroupInUseByRules is 4571 and
        /// DeviceGroupInUseByActionConfiguration is 4572. A range check on 350–357 does not cover
        /// them.
        /// </summary>
        DeviceGroupDeviceAlreadyExistsInGroupTreeError = 350,
        DeviceGroupDeviceDoesNotExistInGroupError = 351,
        DeviceGroupNullGroupName = 352,
        DeviceGroupNullInputDeviceGroup = 353,
        DeviceGroupInvalidGroupName = 354,
        DeviceGroupSourceGroupIsSameAsTargetGroup = 355,
        DeviceGroupInUseByAutoGroupMapping = 356,
        DeviceGroupDuplicateName = 357,

        /// <summary>
        /// Device codes take 360–379, twenty consecutive values. InvalidDirectory (373) and
        /// FailedFileOperation (374) have no Device prefix but take numbers from this range, so a
        /// range check on 360–379 counts them with the device codes.
        /// </summary>
        DeviceInvalidActionInputError = 360,
        DeviceApprovalAlreadyApprovedError = 361,
        DeviceImageRetrievalFailed = 362,
        DeviceInfoCardForDeviceTypeRetrievalFailed = 363,
        DeviceInvalidInputName = 364,
        DeviceNullInputDeviceIds = 365,
        DeviceActionExecutionNotSupportedByDeviceType = 366,
        DeviceActionExecutionActionConversionFailed = 367,
        DeviceDragDropViewNullOrNotComplete = 368,
        DeviceNullDeviceView = 369,
        DeviceMalformedSearchQuery = 370,
        DeviceUnsupportedSearchVariable = 371,
        DeviceUnsupportedSearchOperator = 372,
        InvalidDirectory = 373,
        FailedFileOperation = 374,
        DeviceInactivatedDeviceType = 375,
        DeviceInvalidQueryParameter = 376,
        DeviceDeleteAlreadyDeletedError = 377,
        DeviceDeleteDevicesReferencedInRules = 378,
        DevicesRetrievalFailed = 379,

        /// <summary>
        /// Report codes take 380–391, and 392–439 are unused before the protocol codes at 440.
        /// </summary>
        ReportsInvalidQueryParameter = 380,
        ReportsMongoRespositoryIsUnavailable = 381,
        ReportsRecordsRetrievalFailed = 382,
        ReportsInvalidReportName = 383,
        ReportsNullDeviceListError = 384,
        ReportsEmptyDeviceListError = 385,
        ReportsAllNullOrEmptyQueryParameters = 386,
        ReportsTooManyQueryParameters = 387,
        ReportsNullDisplayedColumnInfosError = 388,
        ReportsNullCheckReportInfo = 389,
        ReportsNullUpdatedReportInfo = 390,
        ReportsInvalidDeviceTypeIds = 391,

        /// <summary>
        /// Protocol codes 440–441, protocol instance codes 460–461 and log codes 490–491 each take
        /// two numbers at the start of a wider unused stretch.
        /// </summary>
        ProtocolInvalidInputActionError = 440,
        ProtocolInvalidInitializeMessageFormat = 441,

        ProtocolInstanceInvalidNameError = 460,
        InvalidProtocolInstance = 461,

        LogsInvalidQueryParameter = 490,
        LoggingServiceRequestFail = 491,

        /// <summary>
        /// Email codes take 500–504. The address checks InvalidEmail (583) and NullEmail (584) are
        /// numbered inside the SMS block instead.
        /// </summary>
        EmailSendingEmailConfigDisabledError = 500,
        EmailSendingError = 501,
        EmailUserFeedbackFormInvalid = 502,
        EmailUserFeedbackSendToAddressInvalid = 503,
        EmailUserFeedbackSendingError = 504,

        /// <summary>
        /// Codes 520–525 form one block by number, although only some names carry the Charts
        /// prefix: InvalidUtcTimezoneOffset (520) and InvalidChartType (522) do not.
        /// </summary>
        InvalidUtcTimezoneOffset = 520,
        ChartsNullTimeInterval = 521,
        InvalidChartType = 522,
        ChartsInvalidOrNullProperty = 523,
        ChartsNullInputView = 524,
        ChartsInvalidBucketsCount = 525,

        /// <summary>
        /// SMS codes take 580–584. SmsMaxLimitError (582) writes its prefix in a different case
        /// from SMSSendingSMSConfigDisabledError. Enum names are case-sensitive, so Enum.Parse
        /// without ignoreCase needs the exact spelling.
        /// </summary>
        SMSSendingSMSConfigDisabledError = 580,
        NotFoundSMSTemplate = 581,
        SmsMaxLimitError = 582,
        InvalidEmail = 583,
        NullEmail = 584,

        /// <summary>
        /// License codes take 600–613, and 614–619 are unused before the certificate block. A
        /// license-related value also appears at 4986 as EntityNotFoundLicense.
        /// </summary>
        NoEnabledLicense = 600,
        ActivationServiceCallFailed = 601,
        NoLicenseExistsWithThatRegistrationCode = 602,
        InvalidLicense = 603,
        LicenseExpired = 604,
        LicenseBlocked = 605,
        UnknownLicenseStatus = 606,
        InvalidProductInfo = 607,
        LicenseDeviceLimitReached = 608,
        InvalidLicenseFile = 609,
        LicenseNoEndUserAgreementFileFound = 610,
        EulaNotAccepted = 611,
        FailedToGetBingMapsApiKey = 612,
        DuplicateLicenseFile = 613,

        /// <summary>
        /// Certificate codes take 620–647, 28 consecutive values, and 648–649 are unused before
        /// 650. Many more certificate values follow in 2800–3035 and at 4970–4972. Each is a
        /// distinct number even where names are close, as with CertificateDeploymentFailure (634)
        /// and CertificateDeploymentFailureUnreached (4971).
        /// </summary>
        InvalidFileType = 620,
        AddCertificateToDiskError = 621,
        InvalidCertificateDownloadQueryParameter = 622,
        CertificateNotFound = 623,
        InvalidCertificateData = 624,
        InvalidRootCertificateWithNoPrivateKey = 625,
        InvalidCertificateFile = 626,
        DuplicateCertificate = 627,
        InvalidCertificateDataDescription = 628,
        InvalidCertificateThumbprint = 629,
        InvalidCertificateId = 630,
        InvalidExpiryTimeExpiresAfterRoot = 631,
        CertificateOperationInProgress = 632,
        InvalidCertificateInfoView = 633,
        CertificateDeploymentFailure = 634,
        InvalidMSWaitPeriodInMilliSeconds = 635,
        CertificateDeploymentNotComplete = 636,
        NotFoundPortNumber = 637,
        UnavailableCertificateInfo = 638,
        CertificateActivationNotInProgress = 639,
        ActiveCertificate = 640,
        InvalidRootCertificate = 641,
        CertificatePasswordIncorrect = 642,
        CertificateShouldNotHavePassword = 643,
        /// <summary>
        /// CacheFull has no certificate prefix but takes 644 inside this block.
        /// </summary>
        CacheFull = 644,
        InvalidExpiryTimeMaxExpirationPeriodExceeded = 645,
        InvalidExpiryTimeRestOfExpirationTimeTooSmall = 646,
        CertificateGenerationFailure = 647,

        /// <summary>
        /// Auto-enrollment codes 650–651 and report schedule codes 660–665 are small blocks, with
        /// unused numbers between them and after them up to 699.
        /// </summary>
        AutoEnrollmentInvalidFrequency = 650,
        AutoEnrollmentInvalidStartDateTime = 651,

        ReportScheduleInvalidReportScheduleOccurence = 660,
        ReportScheduleInvalidRelativeDay = 661,
        ReportScheduleReportIdExists = 662,
        ReportScheduleNoAttachments = 663,
        ReportScheduleNullTimeZone = 664,
        ReportScheduleInvalidTimeZoneId = 665,

        /// <summary>
        /// IDP codes take 700–707, and 708–749 are unused before the LDAP codes.
        /// </summary>
        IDPMetadataReadFailed = 700,
        IDPResourceClientConstructionError = 701,
        IDPCreateSAMLAppFailed = 702,
        IDPReadSAMLFailed = 703,
        IDPCreateRoleFailed = 704,
        IDPInvalidSAMLId = 705,
        IDPDcrRegisterTokenNotFound = 706,
        IDPDcrRegisterTokenInvalid = 707,
        
        /// <summary>
        /// LDAP codes take 750–767, eighteen consecutive values. The block can grow from 768 to 799
        /// before reaching 800.
        /// </summary>
        LdapConnectionNotFound = 750,
        LdapConnectionNonSupportedProvider = 751,
        LdapConnectionEmptyServerAddress = 752,
        LdapConnectionEmptyRootContainer = 753,
        LdapConnectionPortOutOfRange = 754,
        LdapConnectionEmptyCredentials = 755,
        LdapConnectionInvalidRootCertificate = 756,
        LdapConnectionRequiredPropertyNotSpecified = 757,
        LdapConnectionPropertyExceedsMaxLength = 758,
        LdapConnectionSchemaInvalidUnexpectedAttributeKey = 759,
        LdapConnectionSchemaInvalidAttributeValueExceedsMaxLength = 760,
        LdapConnectionNoLongerActive = 761,
        LdapUserNotFoundInLdap = 762,
        LdapConnectionServerAlreadyUsed = 763,
        LdapConnectionFailedToConnect = 764,
        LdapConnectionFailedToDeleteUserExists = 765,
        LdapConnectionFailedToDeleteGroupExists = 766,
        LdapConnectionInvalidCredentials = 767,

        /// <summary>
        /// Notification codes 800–801 and proxy codes 850–855 are each followed by unused numbers.
        /// 856–999 is the largest unused stretch below 1000.
        /// </summary>
        NotificationServiceCouldntGetNotifications = 800,
        NotificationServiceCouldntDismissNotification = 801,

        ProxyAddressNull = 850,
        ProxyAuthCredentialsRequired = 851,
        ProxyTestConnectionAddressNull = 852,
        ProxyDomainExceptionsListIsTooLong = 853,
        ProxyPortInvalid = 854,
        ProxyTestFailed = 855,

        /// <summary>
        /// General codes take 1000–1002, starting with InternalServerError at 1000. More general
        /// codes appear in 4967–5018, for example InvalidArgument (4997), InvalidParameter (4998)
        /// and ParameterNotValid (5003), and each is a separate value.
        /// </summary>
        InternalServerError = 1000,
        NullInput = 1001,
        InputSizeTooLarge = 1002,

        /// <summary>
        /// ProtocolAdapterCustomErrorBase is itself a member with value 2000, so 2000 is a valid
        /// code like the three after it at 2001–2003. The next free number is 2004, and 2004–2099
        /// are unused.
        /// </summary>
        ProtocolAdapterCustomErrorBase = 2000,
        ProtocolAdapterNoNewApiFound = 2001,
        ProtocolAdapterRegistrationFailed = 2002,
        ProtocolAdapterAPIServerError = 2003,

        /// <summary>
        /// Upload and import codes take 2100–2114, fifteen consecutive values, and 2115–2199 are
        /// unused.
        /// </summary>
        InvalidUploadZipFile = 2100,
        FileUploadNotFinished = 2101,
        ZipFileWithoutSemanticModels = 2102,
        ZipFileWithoutProtocolDefinition = 2103,
        InvalidSemanticModels = 2104,
        InvalidProtocolDefinition = 2105,
        FolderNotFound = 2106,
        SessionIsInprogress = 2107,
        ExistingDTDFolderDeletionFailure = 2108,
        CopyZipFileFailed = 2109,
        ExtractZipFolderFailed = 2110,
        DeviceTypeDefinitionsDirectoryCreationFailed = 2111,
        InvalidCanvasJson = 2112,
        InvalidCanvasImportFile = 2113,
        InvalidCertifiedDeviceList = 2114,

        /// <summary>
        /// Model-name codes 2200–2201, input codes 2300–2302 and a lone code at 2360 sit in
        /// hundreds that are otherwise unused.
        /// </summary>
        InvalidModelName = 2200,
        CertifiedDeviceMalformedSearchQuery = 2201,

        EmptyInput = 2300,
        InvalidDocumentType = 2301,
        HeaderCountMismatch = 2302,

        /// <summary>
        /// DeviceActionInsufficientUserPermissions (2360), InsufficientPermission (2815),
        /// NoDevicePermissions (4999) and RemoteControlNoPermissions (5011) are separate values
        /// spread over several blocks.
        /// </summary>
        DeviceActionInsufficientUserPermissions = 2360,

        /// <summary>
        /// Action configuration codes take 2400–2408, and 2409–2419 are unused before the archival
        /// block.
        /// </summary>
        InvalidActionConfigurationView = 2400,
        InvalidActionConfigurationInputView = 2401,
        NullActionConfigurationViewName = 2402,
        InvalidActionConfigurationDeviceType = 2403,
        InvalidActionConfigurationId = 2404,
        InvalidActionInputForDeviceType = 2405,
        LinkedConfigurationExists = 2406,
        InvalidActionConfigurationNameLength = 2407,
        LinkedRuleExists = 2408,

        /// <summary>
        /// Archival and truncation codes fill 2420–2449 with no gap, thirty values. The canvas
        /// block starts at 2450, so a new archival code cannot go at the end of this block. Members
        /// whose names end in _deprecated still hold their numbers (2421, 2424, 2427, 2430, 2432,
        /// 2435), so those numbers are not free.
        /// </summary>
        InvalidArchivalPathForDeviceHistory = 2420,
        InvalidArchivalPathForRuleHistory_deprecated = 2421,
        InvalidArchivalPathForLogs = 2422,
        GenericArchivalErrorForDeviceHistory = 2423,
        GenericArchivalErrorForRuleHistory_deprecated = 2424,
        GenericArchivalErrorForLogs = 2425,
        UserPermissionDeniedForDeviceHistory = 2426,
        UserPermissionDeniedForRuleHistory_deprecated = 2427,
        UserPermissionDeniedForLogs = 2428,
        DiskSpaceExceededForDeviceHistory = 2429,
        DiskSpaceExceededForRuleHistory_deprecated = 2430,
        DiskSpaceExceededForLogs = 2431,
        DeletionFailedForRuleHistoryArchivedFiles_deprecated = 2432,
        DeletionFailedForDeviceHistoryArchivedFiles = 2433,
        DeletionFailedForLogsArchivedFiles = 2434,
        CompressionFailedForRuleHistoryArchivedFiles_deprecated = 2435,
        CompressionFailedForDeviceHistoryArchivedFiles = 2436,
        CompressionFailedForLogsArchivedFiles = 2437,
        InvalidLogTruncationSize = 2438,
        InvalidLogTruncationTime = 2439,
        InvalidRuleHistoryTruncationSize = 2440,
        InvalidRuleHistoryTruncationTime = 2441,
        InvalidStateHistoryTruncationSize = 2442,
        InvalidStateHistoryTruncationTime = 2443,
        InvalidArchivalDeleteTime = 2444,
        InvalidAuditHistoryTruncationSize = 2445,
        InvalidAuditHistoryTruncationTime = 2446,
        GenericArchivalErrorForAuditHistory = 2447,
        DeletionFailedForAuditHistoryArchivedFiles = 2448,
        /// <summary>
        /// InvalidArchivalPathForDeviceCertsHistory takes 2449, the last number before the canvas
        /// block. The other device-certs-history archival codes are at 4500–4506.
        /// </summary>
        InvalidArchivalPathForDeviceCertsHistory = 2449,

        /// <summary>
        /// Canvas codes take 2450–2463. CanvasNotFound (2460) and NotFoundCanvas (34) are different
        /// values, so comparing against one does not match the other.
        /// </summary>
        CanvasFailedToParse = 2450,
        CanvasInvalidJsonBlob = 2451,
        CanvasInvalidDeviceType = 2452,
        CanvasInvalidUser = 2453,
        CanvasNameNull = 2454,
        CanvasViewNull = 2455,
        CanvasCreatedBySystemUser = 2456,
        CanvasImageNotFound = 2457,
        CanvasInvalidContentId = 2458,
        CanvasInvalidGroups = 2459,
        CanvasNotFound = 2460,
        CanvasTypeNotFound = 2461,
        CanvasNotOfRequestedType = 2462,
        CanvasCantRemoveUsedImageWidget = 2463,

        /// <summary>
        /// Group mapping codes take 2500–2514. MaxCustomAttributeCountExceeded (2513) is numbered
        /// here although its name has no group-mapping prefix.
        /// </summary>
        InvalidGroupMappingView = 2500,
        NullGroupMappingViewName = 2501,
        InvalidGroupMappingFqdnOrIpAddress = 2502,
        InvalidGroupMappingIpMaskFormat = 2503,
        InvalidGroupMappingCdrFormat = 2504,
        InvalidGroupMappingIpAddressFormat = 2505,
        GroupMappingInvalidDeviceType = 2506,
        InvalidGroupMappingId = 2507,
        InvalidGroupMappingProperty = 2508,
        IncompleteGroupMappingInputs = 2509,
        NullGroupMappingName = 2510,
        NullMappingProperty = 2511,
        GroupMappingInvalidProperty = 2512,
        MaxCustomAttributeCountExceeded = 2513,
        InvalidGroupMappingAutoNameTemplate = 2514,

        /// <summary>
        /// Network inventory codes take 2520–2542, 23 consecutive values, and 2543–2599 are unused
        /// before the second settings block.
        /// </summary>
        NetworkInventoryProtocolAdapterInProgress = 2520,
        NetworkInventoryPingFailed = 2521,
        NetworkInventoryInvalidProtocolAdapter = 2522,
        NetworkInventoryPermissionDenied = 2523,
        NetworkInventoryNullProtocolAdapterInternalId = 2524,
        NetworkInventoryInvalidDescriptionLength = 2525,
        NetworkInventoryInvalidModelLength = 2526,
        NetworkInventoryInvalidManufacturerLength = 2527,
        NetworkInventoryInvalidDeviceNameLength = 2528,
        NetworkInventoryInvalidRangeForSearch = 2529,
        NetworkInventoryInvalidReportName = 2530,
        NetworkInventorySearchInProgress = 2531,
        NetworkInventorySearchRangeMaxExceeded = 2532,
        NetworkInventoryOfflineProtocolAdapter = 2533,
        NetworkInventoryProtocolAdapterSearchFailed = 2534,
        NetworkInventoryProtocolAdapterNotAvaialbleForSearch = 2535,
        NetworkInventoryProtocolAdapterSearchInProgress = 2536,
        NetworkInventoryProtocolAdapterSearchTimeout = 2537,
        NetworkInventoryReportNotFound = 2538,
        NetworkInventoryReportInvalidProtocolAdapterId = 2539,
        NetworkInventoryDeviceNotFound = 2540,
        NetworkInventoryInvalidDeviceId = 2541,
        NetworkInventoryInvalidReportId = 2542,

        /// <summary>
        /// The second settings block runs from 2600 to 2648, 49 consecutive values. Names here use
        /// both the Settings and Setting prefixes, for example
        /// SettingNullFileStoreFileRemovalConfig at 2639, so Enum.Parse must be given the exact
        /// one.
        /// </summary>
        SettingsNullRegistryServiceConfig = 2600,
        SettingsInvalidRegistryServiceConfig = 2601,
        SettingsNullPasswordSecuritySetting = 2602,
        SettingsInvalidPasswordMinimumLengthValue = 2603,
        SettingsNullSyslogConfig = 2604,
        SettingsInvalidSyslogMessageFormat = 2605,
        SettingsInvalidSyslogProtocol = 2606,
        SettingsInvalidSyslogServerAddress = 2607,
        SettingsTestSyslogConnectionTimeout = 2608,
        SettingsTestSyslogTlsHandshakeError = 2609,
        SettingsTestGlobalProxyInvalidConfig = 2610,
        SettingsNullGlobalProxyConfigSetting = 2611,
        SettingsInvalidSAMLLoginURL = 2612,
        SettingsInvalidSAMLLogoutURL = 2613,
        SettingsInvalidSAMLCertificate = 2614,
        SettingsInvalidSAMLEntityId = 2615,
        SettingsInvalidSAMLName = 2616,
        SettingsNullFeRefreshTokenTimeoutConfig = 2617,
        SettingsInvalidFeRefreshTokenTimeoutValue = 2618,
        SettingsNullDefaultRoleConfig = 2619,
        SettingsNullUniqueGroupNamesConfig = 2620,
        SettingsInvalidMobiControlConfig = 2621,
        SettingsNullSlackConfig = 2622,
        SettingsInvalidSlackConfig = 2623,
        SettingsInvalidJson = 2624,
        SettingsDecryptionError = 2625,
        SettingsInvalidSAMLMetadataUrl = 2626,
        SettingsInvalidSAMLMetadataFile = 2627,
        SettingsInvalidSAMLMetadata = 2628,
        SettingsNullAuditLogConfig = 2629,
        SettingsNullAccessControlPolicyConfig = 2630,
        SettingsInvalidFailedLoginAttemptsAllowed = 2631,
        SettingsInvalidAutoResetLockoutAfterMinutes = 2632,
        SettingsInvalidSAMLIdpGraphClientId = 2633,
        SettingsInvalidSAMLIdpGraphClientSecret = 2634,
        SettingsInvalidSAMLIdpGraphTenantId = 2635,
        SettingsInvalidSAMLIdpGraphConnectionFailed = 2636,
        SettingsNullExternalPermissionCacheLifetime = 2637,
        SettingsInvalidExternalPermissionCacheLifetimeMinutes = 2638,
        SettingNullFileStoreFileRemovalConfig = 2639,
        SettingsInvalidFileStoreFileRemovalDelayOnlySupportedInDelayMode = 2640,
        SettingsInvalidFileStoreFileRemovalDelayZeroOrNegative = 2641,
        SettingsInvalidFileStoreFileExpirationZeroOrNegative = 2642,
        SettingInvalidLocalPasswordResetTokenTimeoutMinutes = 2643,
        SettingInvalidLocalPasswordResetEmailSubject = 2644,
        SettingInvalidLocalPasswordResetEmailTemplate = 2645,
        SettingInvalidLocalPasswordResetLinkHost = 2646,
        SettingsNullPrintServerConfig = 2647,
        SettingsInvalidPrintServerConfigPort = 2648,
        
        /// <summary>
        /// Registry codes take 2700–2701 and remote-control codes take 2750–2755. More
        /// remote-control values sit at 4980, 4981 and 5011.
        /// </summary>
        RegistryInvalidRegistryServiceConfig = 2700,
        RegistryConnectionTimeout = 2701,

        DeviceRemoteControlNotAvailable = 2750,
        DeviceRemoteControlRequestTimeout = 2751,
        DeviceRemoteControlRequestFailed = 2752,
        DeviceRemoteControlPaNotSupported = 2753,
        DeviceRemoteControlPaUnavailable = 2754,
        DeviceRemoteControlClusterPaNotSupported = 2755,

        /// <summary>
        /// Codes 2800–2835 form 36 consecutive values, starting with the CA template members.
        /// Several names here, such as UsernameNull, PasswordNull and ThumbprintNull, carry no
        /// prefix, so a value's block, not its name, tells where it is grouped.
        /// </summary>
        CATemplateNotFound = 2800,
        CATemplateNameNull = 2801,
        CAAuthorityTypeInvalid = 2802,
        CertificateTemplateLinkedWithThisCATemplate = 2803,
        AuthorityTypeUpdateNotAllowed = 2804,
        InvalidCATemplate = 2805,
        InvalidGenericSCEPTemplate = 2806,
        CATemplateViewNull = 2807,
        AliasNull = 2808,
        ServiceUrlNull = 2809,
        StaticChallengeKeyNull = 2810,
        ThumbprintNull = 2811,
        InvalidRetryAttempts = 2812,
        InvalidRetryDelay = 2813,
        InvalidServiceUrl = 2814,
        InsufficientPermission = 2815,
        UsernameNull = 2816,
        PasswordNull = 2817,
        ServerHostNameNull = 2818,
        EnrollmentUrlNull = 2819,
        PolicyUrlNull = 2820,
        InvalidAdcsProtocol = 2821,
        InvalidAdcsAuthenticationtype = 2822,
        ChallengeUrlNull = 2823,
        InvalidChallengeUrl = 2824,
        ScepConfigurationNull = 2825,
        EbjcaConfigurationNull = 2826,
        EnrollmentCertificateNull = 2827,
        TrustStoreCertificateNull = 2828,
        AuthCredentialCertificateNull = 2829,
        InvalidADCSTemplate = 2830,
        InvalidEBJCATemplate = 2831,
        EnrollmentCertificateInvalid = 2832,
        TrustStoreCertificateInvalid = 2833,
        PkiConfigurationNull = 2834,
        CATemplateNotSupportCloudLink = 2835,

        /// <summary>
        /// Certificate template codes take 2850–2861. CertificateTemplateInvalidProperty is a
        /// separate value at 4973.
        /// </summary>
        CertificateTemplateNotFound = 2850,
        NullCertificateTemplate = 2851,
        EmptyCertificateTemplateName = 2852,
        EmptyCertificateTemplateSubjectName = 2853,
        InvalidSubjectName = 2854,
        InvalidKeySize = 2855,
        CertificateTemplateHasDependency = 2856,
        CertificateEnrollmentRequestCreateionailed = 2857,
        EmptyCertificateSubjectAlternativeName = 2858,
        InvalidCertificateSubjectAlternativeName = 2859,
        InvalidCertificateSubjectAlternativeNameNoFqdn = 2860,
        InvalidCertificateTemplateExpiryPeriod = 2861,

        /// <summary>
        /// Codes 2900–2913 are consecutive, and 2914–2949 are unused before the deployment codes.
        /// </summary>
        NullCertificateAuthority = 2900,
        NullSubjectParameter = 2901,
        InvalidMacroParameter = 2902,
        FailToGetCertificateFromCA = 2903,
        FailToUploadCertificate = 2904,
        FailToGetCertificateManager = 2905,
        FailToSaveCertificateMetadata = 2906,
        FailToDeleteCertificate = 2907,
        NullCertificateTemplateId = 2908,
        FailToGenerateCertificate = 2909,
        CertificateDenied = 2910,
        CertificateDeclined = 2911,
        CertificateNotAssociatedToDevice = 2912,
        CertificateRenewNotSupported = 2913,

        /// <summary>
        /// Deployment codes take 2950–2954, followed by 3000–3003, 3020–3022 and 3030–3035 as
        /// separate small blocks with unused numbers between them.
        /// </summary>
        NoCertificatesAvailableForDeployment = 2950,
        InvalidCertificateCategoriesForDeployment = 2951,
        FileStoreCertificateActivationFailed = 2952,
        LoggingServiceCertificateActivationFailed = 2953,
        ActiveRootCertificateNotFoundInDb = 2954,

        CertificateIdInvalid = 3000,
        FailToDeleteKeyFile = 3001,
        FailToDeleteCertificateFileAndKeyFile = 3002,
        FailToDeleteCertificateFile = 3003,

        RootCertificateDeploymentOptionNotAvailable = 3020,
        PushFileStoreCertificateDeploymentOptionNotAvailable = 3021,
        PushConnectRootCertificateDeploymentOptionNotAvailable = 3022,
        MissingDeploymentConfigForComponent = 3030,
        MissingCertificateForComponentInDeployConfig = 3031,
        InvalidCertificateForComponentInDeployConfig = 3032,
        InvalidExpirationOfCertificateInDeployConfig = 3033,
        CantDeployToComponentUsingCertificateTrustStore = 3034,
        DeployedCertificateNotFoundInTrustStore = 3035,

        /// <summary>
        /// License notification codes 3050–3060 run straight into the unit codes at 3061 and the
        /// API client codes at 3079. That leaves 3050–3086 with no gap across several subjects, so
        /// a new code for any of them goes after 3086 or elsewhere.
        /// </summary>
        NotFoundLicenseNotificationConfigSetting = 3050,
        SettingsNullLicenseNotificationConfigSetting = 3051,
        ThresholdInvalid = 3052,
        SmsEmailDisabled = 3053,
        SmsDisabled = 3054,
        EmailDisabled = 3055,
        NullSmsPhoneNumber = 3056,
        NullEmailRecipient = 3057,
        NullLicenseNotificationType = 3058,
        InvalidLicenseEmailRecipient = 3059,
        InvalidLicenseNotificationType = 3060,

        /// <summary>
        /// Unit conversion codes take 3061–3078, eighteen consecutive values, such as
        /// ZeroDenominatorInFractionMultiplier at 3074 and UnrecognizedUnitName at 3078.
        /// </summary>
        DimensionMismatch = 3061,
        UnconvertibleUnitsCountMismatch = 3062,
        UnconvertibleUnitsUnitNameMismatch = 3063,
        UnconvertibleUnitsPowerMismatch = 3064,
        ZeroMantissaInSuperscriptMultiplier = 3065,
        NegativeMantissaInSuperscriptMultiplier = 3066,
        ZeroExponentInSuperscriptMultiplier = 3067,
        InvalidCaretPositionInPowerMultiplier = 3068,
        ZeroMantissaInPowerMultiplier = 3069,
        NegativeMantissaInPowerMultiplier = 3070,
        ZeroExponentInPowerMultiplier = 3071,
        InvalidSlashPositionInFractionMultiplier = 3072,
        ZeroNumeratorInFractionMultiplier = 3073,
        ZeroDenominatorInFractionMultiplier = 3074,
        ZeroMultiplier = 3075,
        InvalidUnitsInNumerator = 3076,
        InvalidUnitsInDenominator = 3077,
        UnrecognizedUnitName = 3078,

        /// <summary>
        /// API client codes take 3079–3086, and 3087–3499 is unused before the stored-property
        /// block.
        /// </summary>
        InvalidApiClientId = 3079,
        InvalidApiClientSecret = 3080,
        InvalidApiClientDescriptionLength = 3081,
        InvalidApiClientView = 3082,

        FailToEncryptApiSecret = 3083,
        ApiClientIdAlreadyExists = 3084,
        ApiClientNotEditable = 3085,
        ApiSecretMinimumLength = 3086,

        /// <summary>
        /// Stored property codes take 3500–3530, 31 consecutive values. StoredPropertyIdReadOnly is
        /// a separate value at 5014.
        /// </summary>
        InvalidStoredPropertyId = 3500,
        DeviceTypeIdMismatchInStoredProperty = 3501,
        StoredPropertyViewNull = 3502,
        DeviceTypeIdInvalidForStoredProperty = 3503,
        InvalidStoredPropertyRange = 3504,
        InvalidStoredPropertyEnum = 3505,
        InvalidStoredPropertyDisplayPrecision = 3506,
        InvalidStoredPropertyUnitOfMeasure = 3507,
        InvalidStoredPropertyMetricUnit = 3508,
        InvalidStoredPropertyImperialUnit = 3509,
        StoredPropertyNameNull = 3510,
        StoredPropertyNameLengthInvalid = 3511,
        StoredPropertyNameDuplicate = 3512,
        ActionIdExistsInConfiguration = 3513,
        PropertyActionExistsInRules = 3514,
        PropertyExistsInDeviceState = 3515,
        StoredPropertyActionNameNull = 3516,
        StoredPropertyExistsInReports = 3517,
        InvalidStoredPropertyStepSize = 3518,
        InvalidStoredPropertyMaxStringLength = 3519,
        PropertyActionExistsInSavedSearches = 3520,
        InvalidStoredPropertyDefaultValue = 3521,
        StoredPropertyUpdateDataTypeNotAllowed = 3522,
        PropertyActionExistsInGroupMappings = 3523,
        PropertyActionExistsInCertificateTemplates = 3524,
        StoredPropertyInvalidCharacter = 3525,
        StoredPropertyGroupValueListIsEmpty = 3526,
        StoredPropertyRelationIsMissed = 3527,
        StoredPropertyRecursiveExpression = 3528,
        StoredPropertyExpressionPerDeviceTypeLimit = 3529,
        StoredPropertyNameDuplicatesDeviceTypeProperty = 3530,

        /// <summary>
        /// User group codes 3600–3602 and file store codes 3700–3708 are each followed by unused
        /// numbers up to the next hundred.
        /// </summary>
        UserGroupUnsupportedSource = 3600,
        UserGroupInvalidName = 3601,
        UserGroupNameDuplicate = 3602,

        FailedToDeleteFromFileStore = 3700,
        FailedToUpdateFileStoreFile = 3701,
        FailedToDownloadFileFromFileStore = 3702,
        ActionInputFileStoreFileUnavailable = 3703,
        ActionInputFileStoreNotCertificate = 3704,
        FileTokenListIsEmpty = 3705,
        ActionInputFileNotCertificate = 3706,
        ActionInputFileFileUnavailable = 3707,
        ActionInputFileSizeExceeded = 3708,

        /// <summary>
        /// Cluster disabled-reason codes take 3800–3804, with MsClusterDisabledReasonUnknown last
        /// at 3804. A new reason placed after it takes 3805 and leaves the existing numbers as they
        /// are.
        /// </summary>
        MsClusterDisabledReasonCertificateMismatch = 3800,
        MsClusterDisabledReasonComponentsMismatch = 3801,
        MsClusterDisabledReasonDatabaseNotAccessible = 3802,
        MsClusterDisabledReasonProductVersionMismatch = 3803,
        MsClusterDisabledReasonUnknown = 3804,

        MsClusterCannotRemoveBossInstance = 3900,
        MsClusterCannotRemoveConnectedInstance = 3901,

        /// <summary>
        /// Slack codes take 4000–4012, thirteen consecutive values, including
        /// RuleSlackConfigDisabledError at 4001.
        /// </summary>
        SlackConfigDisabled = 4000,
        RuleSlackConfigDisabledError = 4001,
        SlackRequestFailed = 4002,
        SlackBotNotInstalledInWorkspace = 4003,
        SlackInvalidAuth = 4004,
        SlackBotMissingOauthScopes = 4005,
        SlackChannelInvalid = 4006,
        SlackChannelReadonly = 4007,
        SlackMessageInvalid = 4008,
        SlackUploadFileFailed = 4009,
        SlackUploadFileSizeTooLarge = 4010,
        SlackUploadFileDisabled = 4011,
        SlackStorageLimitReached = 4012,

        /// <summary>
        /// Codes 4100–4101 and 4200–4201 each use two numbers of their hundred.
        /// </summary>
        FsFailedToForwardRequest = 4100,
        FsNotInitialized = 4101,

        VisualBoardImportIncorrectPackageFormat = 4200,
        VisualBoardImportNewerVersion = 4201,

        /// <summary>
        /// CloudLink codes take 4300–4312. NotFoundCloudLinkAgent (50),
        /// UnAvailableServiceCloudLinkAgent (121), UnAvailableServiceCloudLinkBroker (122) and
        /// CloudLinkInvalidAgent (4975) are elsewhere, so the 4300s do not hold every CloudLink
        /// value.
        /// </summary>
        CloudLinkAgentInvalidName = 4300,
        CloudLinkAgentNameDuplicate = 4301,
        CloudLinkAgentCertGenFailed = 4302,
        CloudLinkBrokerAddressNotSet = 4303,
        CloudLinkBrokerInvalidAddress = 4304,
        CloudLinkAgentUnknownClientId = 4305,
        CloudLinkAgentConfigNull = 4306,
        CloudLinkAgentConfigInvalidId = 4307,
        CloudLinkAgentConfigInvalidSignatureCert = 4308,
        CloudLinkAgentConfigInvalidEncryptionCert = 4309,
        CloudLinkAgentIsInUse = 4310,
        CloudLinkAgentIsNotConfigured = 4311,
        CloudLinkBrokerTokenCertMismatch = 4312,

        /// <summary>
        /// Further settings codes take 4350–4355, a third settings range after 300–319 and
        /// 2600–2648.
        /// </summary>
        SettingsDeviceLogsRemovalConditionIsMissing = 4350,
        SettingsNullMetatransactionTimeoutConfig = 4351,
        SettingsInvalidMetatransactionTimeoutValue = 4352,
        SettingsNullGoogleCloudPubSubConfig = 4353,
        SettingsInvalidGoogleCloudPubSubConfig = 4354,
        SettingsInvalidGoogleCloudPubSubCredentials = 4355,

        DeviceDragDropNotPossible = 4400,

        /// <summary>
        /// 4450–4451 and 4500–4506 are listed with no blank line between them but are separate
        /// numeric blocks, with 4452–4499 unused.
        /// </summary>
        SavedSearchConditionsLimitExceeded = 4450,
        InvalidSavedSearchId = 4451,
        /// <summary>
        /// Device-certs-history codes take 4500–4506. Their names mirror archival codes in
        /// 2420–2449, but they have their own values.
        /// </summary>
        GenericArchivalErrorForDeviceCertsHistory = 4500,
        UserPermissionDeniedForDeviceCertsHistory = 4501,
        DiskSpaceExceededForDeviceCertsHistory = 4502,
        DeletionFailedForDeviceCertsHistoryArchivedFiles = 4503,
        CompressionFailedForDeviceCertsHistoryArchivedFiles = 4504,
        InvalidDeviceCertsHistoryTruncationSize = 4505,
        InvalidDeviceCertsHistoryTruncationTime = 4506,
        /// <summary>
        /// These are single values spaced apart: 4560, then 4570–4572, with the rest of each tens
        /// range unused.
        /// </summary>
        DeviceDeleteDevicesReferencedInReports = 4560,
        DeviceGroupInUseByReports = 4570,
        DeviceGroupInUseByRules = 4571,
        DeviceGroupInUseByActionConfiguration = 4572,

        /// <summary>
        /// Codes 4600–4603, 4650–4658 and 4700 follow as separate small blocks.
        /// </summary>
        PaRemoteUpdateFailedPortableFileStoreInstallerLinkInNotAvailable = 4600,
        PaRemoteUpdateFailedEncryptionKeyNotAvailable = 4601,
        PaRemoteUpdateFailedConnectRootCertificateNotAvailable = 4602,
        PaRemoteUpdateFailedFileStoreRootCertificateNotAvailable = 4603,

        DeviceFirmwareNullRequest = 4650,
        DeviceFirmwareNullDeviceTypes = 4651,
        DeviceFirmwareNullVersion = 4652,
        DeviceFirmwareInvalidDeviceType = 4653,
        DeviceFirmwareInvalidDeviceModel = 4654,
        DeviceFirmwareInvalidVersion = 4655,
        DeviceFirmwareNullModels = 4656,
        DeviceFirmwareCouldNotGetProperty = 4657,
        DeviceFirmwareTooLongDescription = 4658,

        GenericArchivalErrorForActivityTables = 4700,

        /// <summary>
        /// From 4800 the blocks shrink to single values or pairs (4800, 4850–4851, 4900) before the
        /// CSV import codes begin at 4950.
        /// </summary>
        UpdateRoleUpdateAllDeviceGroupsPermissionDenied = 4800,
        UserResetPasswordDisabled = 4850,
        UserResetPasswordTokenIsExpired = 4851,
        GoogleCloudPubSubInvalidPublish = 4900,
        /// <summary>
        /// CSV import codes take 4950–4966, seventeen consecutive values. The list then continues
        /// without a break into 4967 with unrelated names.
        /// </summary>
        CsvImportCantDeleteExistingEntities = 4950,
        CsvImportDuplicateOfExistingItem = 4951,
        CsvImportDuplicatesWithinTheList = 4952,
        CsvImportFailedToRemoveExistingEntitiesUnknownError = 4953,
        CsvImportFailedToCreateNewEntitiesUnknownError = 4954,
        CsvImportInvalidDeviceType = 4955,
        CsvImportInvalidDataType = 4956,
        CsvImportInvalidRestrictionType = 4957,
        CsvImportInvalidRestrictionEmptyEnum = 4958,
        CsvImportInvalidRestrictionRangeFormat = 4959,
        CsvImportRowProcessingFailedUnknownError = 4960,
        CsvImportAbortedAfterFailedProcessing = 4961,
        CsvImportAlreadyInProgress = 4962,
        CsvImportNothingToImport = 4963,
        CsvImportForbiddenDeviceType = 4964,
        CsvImportDuplicateOfExistingStoredProperty = 4965,
        CsvImportDuplicateOfExistingDeviceTypeProperty = 4966,
        /// <summary>
        /// From 4967 to 5018 the values are consecutive and the names are in ordinal sort order,
        /// capitals before lower case, which is why CERT_ and CORE_ names come before
        /// CanNotUpdateCurrentUserRoles. A new name slotted in alphabetically still needs its own
        /// unused number, such as 5019. Renumbering the run to keep it sorted would change the
        /// values of existing members. ToString returns names such as these exactly as written.
        /// </summary>
        CERT_CERTIFICATE_DEVICE_MACROS_RESOLVER_MISSING = 4967,
        CORE_ERROR_IMAGE_WRONG_FORMAT = 4968,
        CanNotUpdateCurrentUserRoles = 4969,
        CertificateChainValidationFailed = 4970,
        CertificateDeploymentFailureUnreached = 4971,
        CertificateGenerationFailureUnreached = 4972,
        CertificateTemplateInvalidProperty = 4973,
        CertifiedDevicelistEmptyOrNotFound = 4974,
        CloudLinkInvalidAgent = 4975,
        DatabaseEntityNotFound = 4976,
        DeviceCertsHistoryCsvCreationFailure = 4977,
        DeviceHistoryCsvCreationFailure = 4978,
        DeviceImageNotFound = 4979,
        DeviceRemoteControlInvalidDeviceArgument = 4980,
        DeviceRemoteControlMissingIpAddress = 4981,
        EC_MGMT_GENERATED_CERTIFICATE_WAS_ADDED_BUT_WILL_NOT_BE_DEPLOYED_BECAUSE_OF_LIMITATION = 4982,
        /// <summary>
        /// EntityNotFound, EntityNotFoundAutoEnrollmentSchedule, EntityNotFoundGeneric and
        /// EntityNotFoundLicense are four distinct values, 4983–4986, and DatabaseEntityNotFound is
        /// 4976. A check by equality must name each one it means to catch.
        /// </summary>
        EntityNotFound = 4983,
        EntityNotFoundAutoEnrollmentSchedule = 4984,
        EntityNotFoundGeneric = 4985,
        EntityNotFoundLicense = 4986,
        ExportImportDeviceTypeNameNotUniqueErrorCode = 4987,
        FailedToProcessRequest = 4988,
        Forbidden = 4989,
        GeneralPermissionsFail = 4990,
        GoogleCloudPubSubConfigNotEnabled = 4991,
        GroupNotFound = 4992,
        HistoricalDataGetFromDbFailed = 4993,
        INVENTORY_DATABASE_DISABLED = 4994,
        IdentityServerNotFound = 4995,
        InternalFileStoreAddError = 4996,
        InvalidArgument = 4997,
        InvalidParameter = 4998,
        NoDevicePermissions = 4999,
        NoPermissionForRuleType = 5000,
        NoServicePasswordOnModification = 5001,
        OperationNotPermittedWithRole = 5002,
        ParameterNotValid = 5003,
        /// <summary>
        /// PasswordDoesNotMatchRequirements (5004) and PasswordNotMatchRequirements (5005) are
        /// separate members with separate values, so a comparison against one never matches the
        /// other.
        /// </summary>
        PasswordDoesNotMatchRequirements = 5004,
        PasswordNotMatchRequirements = 5005,
        PropertyGroupIncludedPropertyMissing = 5006,
        ProtocolAdapterDeleteFailed = 5007,
        ProtocolAdapterInitializationMessageNotFound = 5008,
        ProtocolGatewayNotReady = 5009,
        ReadOnlyActionConfigurationUpdateFailure = 5010,
        RemoteControlNoPermissions = 5011,
        ReportQueryArrayItemNotAllowed = 5012,
        SecurityUserPasswordResetLinkInvalid = 5013,
        StoredPropertyIdReadOnly = 5014,
        SyslogConnectionFail = 5015,
        UnauthorisedToAccessDeviceGroup = 5016,
        UserDoesNotHavePermissionForAutoEnrollment = 5017,
        /// <summary>
        /// UserPasswordResetConfirmationLinkInvalid holds 5018, the highest value in the enum, so
        /// 5019 is the first number above every block. The whole range fits well within int.
        /// </summary>
        UserPasswordResetConfirmationLinkInvalid = 5018,
    }
}
