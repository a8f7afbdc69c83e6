using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using System;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    public static class TicketDeviceDataWrapperExtensions
    {
        /// <summary>
        /// Converts ticket device data to ticket device model.
        /// </summary>
        /// <param name="value">The ticket device data.</param>
        /// <returns>The device association model</returns>
        /// <exception cref="System.ArgumentNullException">The ticket device data cannot be null.</exception>
        public static DeviceAssociationModel ToDeviceAssociationModel(this TicketDeviceDataWrapper value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The device id is read through the explicit conversion to TicketDeviceData, while the
            // ticket id is read from the wrapper itself.
            return new DeviceAssociationModel(((TicketDeviceData)value).DeviceId, value.TicketId);
        }
    }
}
