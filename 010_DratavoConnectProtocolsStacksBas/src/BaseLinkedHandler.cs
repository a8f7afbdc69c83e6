/*
 * Links handlers into a chain: a request is handled by the first handler that accepts it or passed
 * along, and an error response is returned when the chain ends without a taker.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public abstract class BaseLinkedHandler : ILinkedHandler<InputNG, SettingsNG>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private ILinkedHandler<InputNG, SettingsNG> _nextHandler;

        protected abstract Task<InputNG> HandleAsync(InputNG request, SettingsNG settings = null, CancellationToken ct = default);

        public void SetNextHandler(ILinkedHandler<InputNG, SettingsNG> handler)
        {
            _nextHandler = handler;
        }

        /// <summary>
        /// CanHandleRequest returns true unless a subclass overrides it, so a plain subclass
        /// handles everything and never forwards. The error response includes the request's
        /// MessageId.
        /// </summary>
        public virtual async Task<InputNG> HandleChainedRequestAsync(InputNG request, SettingsNG settings = null)
        {
            if (CanHandleRequest(request))
            {
                return await HandleAsync(request, settings);
            }

            if (_nextHandler != null)
            {
                return await _nextHandler.HandleChainedRequestAsync(request, settings);
            }

            return new ErrorResponseNG($"Request {request.MessageId} cannot be handled", true);
        }

        protected virtual bool CanHandleRequest(InputNG request)
        {
            return true;
        }

        public ILinkedHandler<InputNG, SettingsNG> GetNextHandler()
        {
            return _nextHandler;
        }
    }
 }
