/*
 * Extracts a .cab package into a destination folder. It first checks both paths, the file
 * extension and the package certificate through CertificateValidator. Only then does it empty and
 * recreate the destination with DirectoryUtil and unpack with the cabinet classes of
 * Microsoft.Deployment.Compression. Every failure, whether detected or thrown, ends in false with
 * a log entry.
 */
using System;
using System.IO;
using Evritra.Voice.Common;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;

namespace Evritra.Voice.Utilities.Addin
{
    public class UnZipHelper
    {
        public static bool ExtractCabPackage(string sourcePath, string destinationPath)
        {
            try
            {
                if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destinationPath))
                {
                    Logger.Instance.Info(nameof(UnZipHelper), nameof(ExtractCabPackage),
                        $"Empty source path or destination path.");
                    return false;
                }
                
                var fileInfo = new FileInfo(sourcePath);
                if (fileInfo == null || !fileInfo.Extension.Equals(".cab", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.Info(nameof(UnZipHelper), nameof(ExtractCabPackage), $"No cab file to be unpack");
                    return false;
                }

                // Validation comes before TryDeleteDirectory, so a package that fails it leaves
                // the existing destination contents untouched.
                if (!CertificateValidator.Instance.CertificateValidate(sourcePath))
                {
                    Logger.Instance.Info(nameof(UnZipHelper), nameof(ExtractCabPackage), $"No cab file to be unpack");
                    return false;
                }

                // Files that TryDeleteDirectory could only schedule for deletion stay in the
                // folder and may sit beside the unpacked files.
                DirectoryUtil.TryDeleteDirectory(destinationPath);
                DirectoryUtil.CreateFolderIfNotExisted(destinationPath);

                ArchiveInfo info = new CabInfo(fileInfo.FullName);
                info.Unpack(destinationPath);

                Logger.Instance.Info(nameof(UnZipHelper), nameof(ExtractCabPackage), $"Extract cab to: {destinationPath}");

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(UnZipHelper), nameof(ExtractCabPackage),
                    $"Fail to extract package from the {sourcePath} to {destinationPath}:{e.Message}");
            }

            return false;
        }
    }
}
