namespace Dratavo.CloudLink.Services.Api.Exceptions
{
    using System;
    using System.Web.Http.ModelBinding;

    /// <summary>
    /// Exception that is thrown as a result of an incorrect contract passed to the web service endpoint.
    /// </summary>
    /// <seealso cref="Exception"/>
    [Serializable]
    public class ContractValidationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContractValidationException"/> class.
        /// </summary>
        /// <param name="modelState">State of the model binding process.</param>
        public ContractValidationException(ModelStateDictionary modelState)
        {
            // This constructor leaves Message at the default Exception text; the binding errors
            // are carried only in ModelState.
            ModelState = modelState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContractValidationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ContractValidationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContractValidationException"/> class.
        /// </summary>
        public ContractValidationException() : base("Contract validation failed")
        {
        }

        /// <summary>
        /// Gets state of the model binding process.
        /// </summary>
        public ModelStateDictionary ModelState { get; }

        /// <summary>
        /// Get the contract validation error message with given error message.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>Contract validation error message.</returns>
        public static ContractValidationException ContractValidationErrorMessage(string errorMessage)
        {
            // The text is wrapped into "Invalid data: <errorMessage>." For example, "name missing"
            // becomes "Invalid data: name missing.".
            return new ContractValidationException($"Invalid data: {errorMessage}.");
        }
    }
}
