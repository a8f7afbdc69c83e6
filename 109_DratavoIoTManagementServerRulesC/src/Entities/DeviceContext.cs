using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Device entity context.
    /// </summary>
    public class DeviceContext : EntityContext, IDeviceContext
    {
        /// <summary>
        /// Device entity context.
        /// </summary>
        /// <param name="id">Device id.</param>
        public DeviceContext(int id) : base(id)
        {
        }
        
        /// <summary>
        /// Device entity context.
        /// </summary>
        /// <param name="ids">Device id.</param>
        public DeviceContext(IList<int> ids) : base(ids)
        {
        }
    }
}
