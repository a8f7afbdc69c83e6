/*
 * Extension helpers that test single access flags on a FunctionPermissions value, plus the
 * combined All value.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public static class FunctionPermissionsHelper
    {
        /// <summary>
        /// Combines Create, Read, Update and Delete, so All.CanRead() through All.CanDelete() all
        /// return true.
        /// </summary>
        public static FunctionPermissions All =>
            FunctionPermissions.Create
            | FunctionPermissions.Read
            | FunctionPermissions.Update
            | FunctionPermissions.Delete;

        /// <summary>
        /// HasFlag is true when every bit of the flag is set, so Read|Update passes CanRead and
        /// fails CanDelete.
        /// </summary>
        public static bool CanRead(this FunctionPermissions functionPermissions) =>
            functionPermissions.HasFlag(FunctionPermissions.Read);

        public static bool CanUpdate(this FunctionPermissions functionPermissions) =>
            functionPermissions.HasFlag(FunctionPermissions.Update);

        public static bool CanCreate(this FunctionPermissions functionPermissions) =>
            functionPermissions.HasFlag(FunctionPermissions.Create);

        public static bool CanDelete(this FunctionPermissions functionPermissions) =>
            functionPermissions.HasFlag(FunctionPermissions.Delete);
    }
}
