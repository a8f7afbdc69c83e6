namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Exception thrown by a cmdlet with a specified user message, which is written as the cmdlet output.
    /// </summary>
    public sealed class PowerShellException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Internal exception message.</param>
        /// <param name="userMessage">User testable message.</param>
        public PowerShellException(string message, string userMessage) : base(message)
        {
            // The user message may differ from the base message, which stays in the logs.
            UserMessage = userMessage;
        }

        /// <summary>
        /// User testable message.
        /// </summary>
        public string UserMessage { get; }
    }
}
