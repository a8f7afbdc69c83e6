namespace Dratavo.IoT.Simulators.HomeComfort.Models.ResponseModels
{
    /// <summary>
    /// The code an ErrorMessage carries; each value is the HTTP status the controller answers with.
    /// </summary>
    public enum EnumResponseCode
    {
        BadRequest = 400,
        UnAuthorized = 401,
        InternalServerError = 500
    }
}
