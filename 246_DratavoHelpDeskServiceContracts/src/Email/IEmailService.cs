namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The e-mail service: sends the help desk's e-mails.
    /// </summary>
    public interface IEmailService : IBasicConnection, IDisposable
    {
        /// <summary>
        /// Sends a notification e-mail; the service's answer.
        /// </summary>
        Task<string> SendNotification(NotificationEmailModel notification);

        /// <summary>
        /// The recipients the service may send to.
        /// </summary>
        Task<List<RecipientEmailAddressModel>> ValidateRecipients(List<RecipientEmailAddressModel> recipients);
    }
}
