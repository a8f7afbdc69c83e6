/*
 * Turns a failed database SQL command into a Warning interaction. Its text is the DBSQL failure
 * resource, a colon, a line break and the exception message.
 */
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.Installer.Common.UserInteraction.InteractionCases;
using System;

namespace Dratavo.IoT.Installer.UserInteraction.InteractionCases
{
    internal class DbRelatedExceptionInteraction : InteractionBase
    {
        public override KnownInteractionCases InteractionCaseId => KnownInteractionCases.DatabaseSqlCommand;

        public DbRelatedExceptionInteraction(IUserInteractorClient interactorClient) : base(interactorClient)
        {
        }

        /// <summary>
        /// The operation name and retry count do not change the text. Warning is the type that
        /// BaseInstallForm.GetUserInteraction shows as a Try Again / Abort dialog.
        /// </summary>
        protected override (UserInteractionType, string) BuildMessageForException(string operationName, int retryCount, Exception exception)
        {
            var message = Properties.Resources.DBSQL_OperationFailed + ":" + Environment.NewLine + exception.Message;

            return (UserInteractionType.Warning, message);
        }
    }
}
