namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// The envelope DRATAVO Identity wraps every API answer in.
    /// </summary>
    public class ApiResponse
    {
        public string Version { get; set; }

        public int StatusCode { get; set; }

        public string Message { get; set; }

        public object ResponseException { get; set; }

        public object Result { get; set; }
    }
}
