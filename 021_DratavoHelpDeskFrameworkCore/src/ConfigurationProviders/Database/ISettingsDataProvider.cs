namespace Dratavo.HelpDesk.Framework.Configuration.Database.Interface
{
    using System;

    /// <summary>
    /// The settings store: text values by key, each global (no group, no user), per group or per user.
    /// </summary>
    public interface ISettingsDataProvider
    {
        bool TryGetValue(string key, int? groupId, Guid? userInfoPublicId, out string value);

        void SetValue(string key, int? groupId, Guid? userInfoPublicId, string value);

        void Delete(string key, int? groupId, Guid? userInfoPublicId);
    }
}
