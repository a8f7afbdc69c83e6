/*
 * Plain holder that pairs a directory's Guid identifier with its name.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class DratavoIdentityDirectory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
