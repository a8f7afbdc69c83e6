/*
 * Turns unhandled service exceptions into CloudLinkFault SOAP faults and logs them through the
 * program trace. ProvideFault builds the fault message sent to the client, while HandleError only
 * writes the error to IProgramTrace. The constructor resolves that trace from the service locator,
 * so the locator must be set up before an instance is created.
 */
namespace Dratavo.CloudLink.Services
{
    #region Usings

    using System;
    using System.DirectoryServices.Protocols;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using Dratavo.CloudLink.Contracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.Diagnostics;

    #endregion

    public class ErrorHandler : IErrorHandler
    {
        #region  Readonly & Static Fields

        private readonly IProgramTrace _trace;

        #endregion

        public ErrorHandler()
        {
            _trace = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProgramTrace>();
        }

        #region Implementation of IErrorHandler

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo",
            MessageId = "System.ServiceModel.FaultReason.#ctor(System.String)",
            Justification = "To be reviewed")]
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error == null)
                throw new ArgumentNullException(nameof(error));

            // Faults raised on purpose, including typed FaultException<T>, are sent as they are.
            if (error is FaultException)
                return;

            var baseException = error.GetBaseException();
            // When the innermost exception is an LdapException, the reported exception becomes the
            // one that directly wraps the first LdapException in the chain, so its details still
            // include the LDAP error. For A wrapping B wrapping LdapException, B is reported; a
            // bare LdapException reports itself.
            if (baseException is LdapException)
            {
                baseException = error;
                while ((baseException.InnerException != null) && !(baseException.InnerException is LdapException))
                {
                    baseException = baseException.InnerException;
                }
            }

            // The fault reason carries the top-level message, while the detail describes the
            // chosen exception.
            var faultException = new FaultException<CloudLinkFault>(
                new CloudLinkFault
                {
                    ErrorType = baseException.GetType().AssemblyQualifiedName,
                    ErrorMessage = baseException.Message,
                    ExceptionDetails = GetExceptionDetails(baseException)
                },
                new FaultReason(error.Message));
            var messageFault = faultException.CreateMessageFault();

            fault = Message.CreateMessage(version, messageFault, faultException.Action);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "By design")]
        public bool HandleError(Exception error)
        {
            try
            {
                _trace.WriteException(TraceLevel.Error, "CloudLink", error);
            }
            catch (Exception)
            {
            }

            // Returning true tells WCF the error is handled, and a failure while tracing is
            // swallowed so logging does not throw out of error handling.
            return true;
        }

        #endregion

        #region  Methods

        /// <summary>
        /// Joins the type name and message of the exception and of each inner one, outermost first,
        /// as "A: m1 ---&gt; B: m2".
        /// </summary>
        private static string GetExceptionDetails(Exception exception)
        {
            var details = new System.Text.StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (details.Length > 0)
                    details.Append(" ---> ");
                details.Append(current.GetType().FullName).Append(": ").Append(current.Message);
            }

            return details.ToString();
        }

        #endregion
    }
}
