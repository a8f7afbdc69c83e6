using System.Runtime.CompilerServices;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Bit-flag tests on FunctionPermissions; each check passes if the named bit is set, whatever
    /// other bits are present.
    /// </summary>
    public static class FunctionPermissionsHelper
    {
        /// <summary>
        /// Union of the four CRUD flags; GetDeviceFunctionalPermissions grants this when no
        /// per-device map is given.
        /// </summary>
        public static FunctionPermissions All =>
            FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update |
            FunctionPermissions.Delete;

        /// <summary>
        /// Checks permissions to ensure the user has at least read permission on the object being read.
        /// </summary>
        /// <returns>true if the user has at least read permission on the object; otherwise, false.</returns>
        public static bool CanRead(this FunctionPermissions functionPermissions)
        {
            // True for Read alone or any combination holding Read, for example Read|Update.
            return (functionPermissions & FunctionPermissions.Read) != FunctionPermissions.None;
        }

        /// <summary>
        /// Checks permissions to ensure the user has at least udpate permission on the object that will be persisted.
        /// </summary>
        /// <returns>true if the user has at least update permission on the object; otherwise, false.</returns>
        public static bool CanUpdate(this FunctionPermissions functionPermissions)
        {
            return (functionPermissions & FunctionPermissions.Update) != FunctionPermissions.None;
        }

        /// <summary>
        /// Checks permissions to ensure the user has at least create permission on the object that will be persisted.
        /// </summary>
        /// <returns>true if the user has at least create permission on the object; otherwise, false.</returns>
        public static bool CanCreate(this FunctionPermissions functionPermissions)
        {
            return (functionPermissions & FunctionPermissions.Create) != FunctionPermissions.None;
        }

        /// <summary>
        /// Checks permissions to ensure the user has at least delete permission on the object.
        /// </summary>
        /// <param name="functionPermissions">target function permissions</param>
        /// <returns>true if the user has at least delete permission on the object; otherwise, false.</returns>
        public static bool CanDelete(this FunctionPermissions functionPermissions)
        {
            return (functionPermissions & FunctionPermissions.Delete) != FunctionPermissions.None;
        }
    }
}
