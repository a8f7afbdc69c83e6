namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// An API answer whose result is read as T.
    /// </summary>
    public class ApiDataResult<T> : ApiResponse
    {
        public new T Result { get; set; }
    }
}
