/*
 * Runs a fixed pipeline for every collector: OnExecute validates the request, calls the subclass's
 * Collect, validates the response, and returns the stored result as JSON through Newtonsoft.Json.
 * The validation hooks return an exception rather than throwing it. The base class stores that
 * exception in the error field and throws it, so a failed check leaves OnExecute as an exception,
 * not as JSON text. Subclasses must override Collect and may override the two hooks.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Transform.Collectors
{
    public abstract class BaseDataCollector
    {
        private readonly ILogger<BaseDataCollector> logger;
        private Exception? error;
        /// <summary>
        /// The value is serialized on each read, so a null Output becomes the JSON text null.
        /// </summary>
        private string OutputToShare => JsonConvert.SerializeObject(Output);
        protected object? Output;

        protected BaseDataCollector(ILogger<BaseDataCollector>? logger = null)
        {
            this.logger = logger ?? NullLogger<BaseDataCollector>.Instance;
        }

        private bool HasError()
        {
            return error != null;
        }

        public string OnExecute()
        {
            logger.LogDebug("OnExecute");
            // A non-null result from the hook is thrown from OnRequestError, and Collect is then
            // never called.
            SetError(OnValidateRequest());
            if (HasError())
            {
                OnRequestError();
            }
            else
            {
                // Output is assigned before response validation, so an override of
                // OnValidateResponse can inspect it through the protected field.
                SetData(Collect());
                OnFinish();
            }

            return OutputToShare;
        }

        private void SetError(Exception? error)
        {
            this.error = error;
        }

        private void SetData(object? data)
        {
            Output = data;
        }

        private void OnFinish()
        {
            logger.LogDebug("OnFinish");
            SetError(OnValidateResponse());

            if (HasError())
            {
                OnResponseError();
            }
        }

        protected virtual Exception? OnValidateRequest()
        {
            return null;
        }

        private void OnRequestError()
        {
            throw error!;
        }

        protected virtual Exception? OnValidateResponse()
        {
            return null;
        }

        private void OnResponseError()
        {
            throw error!;
        }


        protected abstract object? Collect();
    }
}
