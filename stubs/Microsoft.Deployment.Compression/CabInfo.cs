// Stand-in for the WiX DTF cabinet class (not served by NuGet): unpacking is handed on to
// Debian's cabextract, which keeps the sub-folders stored in the cab.
using System;
using System.Diagnostics;

namespace Microsoft.Deployment.Compression.Cab
{
    public class CabInfo : ArchiveInfo
    {
        private readonly string path;

        public CabInfo(string path)
        {
            this.path = path;
        }

        public override void Unpack(string destDirectory)
        {
            using (var process = Process.Start("cabextract", new[] { "-q", "-d", destDirectory, path }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"cabextract exited with {process.ExitCode} on {path}");
                }
            }
        }
    }
}
