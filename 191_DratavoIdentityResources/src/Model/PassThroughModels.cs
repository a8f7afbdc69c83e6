namespace Dratavo.Identity.Resources.Model
{
    // Request and answer bodies that the resource managers pass to and from DRATAVO Identity as they
    // are; no line of the product names a field of them.

    public class ApplicationRequest
    {
    }

    public class CloudLinkAgentMetadata
    {
    }

    public class CloudLinkAgentApiResponse
    {
    }

    public class ApplicationDynamicRegistrationResponse
    {
    }

    public class ApplicationRoleManagmentRequest
    {
    }

    public class ApplicationRoleManagmentResponse
    {
    }

    public class ApplicationOneCommunicationCompatibilityRequest
    {
    }

    public class ApplicationOneCommunicationCompatibilityApiResponse
    {
    }

    public class ApplicationOneCommunicationRequest
    {
    }

    public class ApplicationOneCommunicationApiResponse
    {
    }

    public class ApplicationAssignmentRequest
    {
    }

    public class ApplicationAssignmentApiResponse
    {
    }
}

namespace Dratavo.Identity.Resources.Model.ClaimMapping
{
    public class AppliactionToSystemAttributeMapping
    {
    }
}
