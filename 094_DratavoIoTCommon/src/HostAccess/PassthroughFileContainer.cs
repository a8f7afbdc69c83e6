/*
 * A singleton container that ignores folder mappings and returns every path unchanged. The root
 * path passed to the base constructor is never used, because ResolvePath is overridden.
 */
namespace Dratavo.IoT.Common.HostAccess
{
    public class PassthroughFileContainer : FileContainer
    {
        private PassthroughFileContainer() : base(nameof(PassthroughFileContainer))
        {
        }

        public override void AddFolderMapping(string physicalPath, string virtualPath)
        {
        }

        public override string ResolvePath(string physicalPath)
        {
            return physicalPath;
        }

        public static readonly PassthroughFileContainer Instance = new PassthroughFileContainer();
    }
}
