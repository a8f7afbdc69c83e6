/*
 * Stands in for a FileContainer that maps nothing: one shared instance ignores every folder
 * mapping and hands each physical path back unchanged.
 */
namespace Dratavo.Connect.Common.HostAccess
{
    public class PassthroughFileContainer : FileContainer
    {
        public static readonly PassthroughFileContainer Instance = new();

        private PassthroughFileContainer()
            : base("PassthroughFileContainer")
        {
        }

        public override void AddFolderMapping(string physicalPath, string virtualPath)
        {
        }

        public override string ResolvePath(string physicalPath)
        {
            return physicalPath;
        }
    }
}
