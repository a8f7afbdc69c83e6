/*
 * Groups the four attribute maps (general, root DSE, user and group) into one read-only object
 * that describes how a directory is read.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public class Schema
    {
        /// <summary>
        /// Every argument is required, and a null one throws ArgumentNullException naming that
        /// parameter, so all four properties are non-null after construction.
        /// </summary>
        public Schema(GeneralAttributes generalAttributes, RootDseAttributes rootDseAttributes,
            UserAttributes userAttributes, GroupAttributes groupAttributes)
        {
            GeneralAttributes = generalAttributes ?? throw new ArgumentNullException(nameof(generalAttributes));
            RootDseAttributes = rootDseAttributes ?? throw new ArgumentNullException(nameof(rootDseAttributes));
            UserAttributes = userAttributes ?? throw new ArgumentNullException(nameof(userAttributes));
            GroupAttributes = groupAttributes ?? throw new ArgumentNullException(nameof(groupAttributes));
        }

        public GeneralAttributes GeneralAttributes { get; }

        public RootDseAttributes RootDseAttributes { get; }

        public UserAttributes UserAttributes { get; }

        public GroupAttributes GroupAttributes { get; }
    }
}
