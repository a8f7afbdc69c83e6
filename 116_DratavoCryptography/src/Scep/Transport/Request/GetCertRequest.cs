using System;
using System.Web;

namespace Dratavo.Cryptography.Scep.Transport.Request
{
    public class GetCertRequest : BaseRequest
    {
        private readonly byte[] _request;

        public GetCertRequest(byte[] request) : base(Operation.PkiOperation)
        {
            _request = request;
        }

        /// <summary>
        /// Base64 can contain '+', '/' and '=', so the result is URL-encoded before it is placed in
        /// the query string.
        /// </summary>
        public override string GetMessage()
        {
            if (_request != null)
            {
                return HttpUtility.UrlEncode(Convert.ToBase64String(_request));
            }
            return string.Empty;
        }
    }
}
