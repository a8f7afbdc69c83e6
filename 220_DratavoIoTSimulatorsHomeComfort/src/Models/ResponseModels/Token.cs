/*
 * Token response with fixed access and refresh token strings and an Expires_in value of 599.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models.ResponseModels
{
    public class Token
    {
        public Token()
        {
            Access_token = "ACCESS_TOKEN_PLACEHOLDER";
            Refresh_token = "REFRESH_TOKEN_PLACEHOLDER";
            Expires_in = 599;
        }

        public string Access_token { get; set; }

        public string Refresh_token { get; set; }

        public int Expires_in { get; set; }
    }
}
