namespace Dratavo.Cryptography.Scep.Transport.Request
{
    public class GetCaCertRequest : BaseRequest
    {
        private readonly string _profile;

        public GetCaCertRequest(string profile) : base(Operation.GetGetCaCertificates)
        {
          _profile = profile;
        }

        /// <summary>
        /// A null profile becomes the empty string, so the URL ends with "message=" and no value.
        /// </summary>
        public override string GetMessage()
        {
            if (!string.IsNullOrEmpty(_profile))
            {
                return _profile;
            }
            return string.Empty;
        }
    }
}
