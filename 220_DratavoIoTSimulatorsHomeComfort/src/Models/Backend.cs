/*
 * Models a backend reference that carries only a string identifier.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Backend
    {
        public string Id { get; set; }
    }
}
