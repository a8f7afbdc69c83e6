namespace Dratavo.HelpDesk.Service.Contracts.Group
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The group service: the help-desk groups the caller belongs to.
    /// </summary>
    public interface IGroupService : IBasicConnection
    {
        Task<IEnumerable<GroupModel>> GetGroups();
    }
}
