/*
 * Builds a WCF message from a JSON string, encoded as UTF-8 with a JSON content type and tagged
 * with an OK JavaScript callback response status.
 */
using System;
using System.Net;
using System.ServiceModel.Channels;
using System.Text;

namespace Dratavo.WcfHelpers
{
    public static class JsonMessage
    {
        public static Message Create(string json)
        {
            Message ret = null;

            try
            {
                ret = ContentMessage.Create(Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8");
                var prop = new JavascriptCallbackResponseMessageProperty();
                prop.StatusCode = HttpStatusCode.OK;
                ret.Properties.Add(JavascriptCallbackResponseMessageProperty.Name, prop);
               
                return ret;
            }
            catch
            {
                // If a later step throws, the already-created message is disposed before
                // rethrowing; ret stays null when creation itself failed.
                if (ret != null) ((IDisposable)ret).Dispose();
                throw;
            }
        }
    }
}
