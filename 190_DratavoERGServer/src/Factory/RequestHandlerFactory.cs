/*
 * Picks one request handler for an incoming request by testing it in a fixed order: internal
 * authentication call, then internal API call, then a CONNECT frame, with every other request
 * going to the core handler. The RequestHelper makes the first two tests and the frame kind in the
 * browser request header decides the third, with verbose entry and exit logging around the choice.
 */
using Dratavo.Diagnostics;using Dratavo.ERG.Infrastructure;using Dratavo.ERG.Server.Configuration;using Dratavo.ERG.Server.RequestHandlers;using Dratavo.ERG.Server.Server;using Dratavo.ERG.Server.Utils;using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;

namespace Dratavo.ERG.Server.Factory
{
    public class RequestHandlerFactory
    {
        public IRequestHandler GetRequestHandler(StateObject state, IProgramTrace logger,
            ConfigurationReader config, RequestHelper helper, IKeyManager keManager)
        {
            LogHelper.LogVerboseInfo(true, logger, state);

            // A null helper is replaced by one built from the given logger, so callers may pass
            // null and still get the internal-call checks.
            if (helper == null)
            {
                helper = new RequestHelper(logger);
            }

            // Order matters: a request that passes both internal checks goes to the authentication
            // handler, and the CONNECT test is reached only when neither internal check matches.
            IRequestHandler requestHandler;

            //If request is architecturally internal auth call(i. device token req.)
            if (helper.InternalAuthCall(state))
            {
                requestHandler = new AutheticationHandler(logger, config);
            }
            //If request is architecturally internal api call
            else if(helper.InternalAPICall(state))
            {
                requestHandler = new InternalAPIHandler(logger, config, keManager);
            }
            //if request for connect kind then return new connect handler
            else if(state.browserRequest.RequestHeader.FrameKind1 == FrameKind.CONNECT)
            {
                requestHandler = new ConnectHandler(logger);
            }
            else
            {
                requestHandler = new CoreHandler(logger, config);
            }
            LogHelper.LogVerboseInfo(false, logger, state);
            return requestHandler;
        }

    }
}
