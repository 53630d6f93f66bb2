// Stand-in for the WiX DTF compression library (not served by NuGet): only the members this
// project calls.
namespace Microsoft.Deployment.Compression
{
    public abstract class ArchiveInfo
    {
        public abstract void Unpack(string destDirectory);
    }
}
