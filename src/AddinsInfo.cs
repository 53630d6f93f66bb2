/*
 * Groups what is held about one addin: its parsed manifest, a cloud configuration type that has no
 * members, and its launch parameters.
 */
namespace Evritra.Voice.Utilities.Addin
{
    public class AddinInfo
    {
        public AddinManifest ManifestInfo { get; set; }
        public AddinCloudConfig CloudConfig { get; set; }
        public AddinLaunchParam Param { get; set; }
    }

    public class AddinCloudConfig
    {
    }

    public class AddinLaunchParam
    {
        public string AddinExe { get; set; }
        public string Argument { get; set; }
        public bool IsElevated { get; set; }
        /// <summary>
        /// Starts out true for every new instance unless it is set otherwise.
        /// </summary>
        public bool CreateNewIfNotRunning { get; set; } = true;
    }
}
