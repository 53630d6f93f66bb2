/*
 * Deletes, creates and copies folders on disk. Deletion walks a folder depth first and removes
 * what it can. Files or folders that refuse deletion are handed to NativeMethods.MoveFileEx, so
 * Windows removes them at the next restart. Copying recurses through subfolders, overwrites
 * existing files and skips files whose extensions are listed in Excludes. The Try methods,
 * CreateFolderIfNotExisted and CopyFolder log or return false rather than throw, while CopyAll
 * lets exceptions reach its caller. UnZipHelper uses the delete and create methods to prepare its
 * extraction folder.
 */
using System;
using System.IO;
using System.Linq;
using Evritra.Voice.Common;

namespace Evritra.Voice.Utilities.Addin
{
    public class DirectoryUtil
    {
        private static readonly string ClassName = nameof(DirectoryUtil);
        /// <summary>
        /// Compared case-insensitively with FileInfo.Extension, which includes the leading dot. A
        /// file with no extension has an empty Extension, matches nothing here and is copied.
        /// </summary>
        private static readonly string[] Excludes =
        {
            ".exp",
            ".lib",
            ".winmd",
            ".iobj",
            ".ipdb",
            ".metagen",
            ".ilk",
            ".ipdb",
            ".iobj",
            ".tlb",
            ".tli",
            ".tlh",
            ".meta"
        };

        /// <summary>
        /// Removes the folder's files first, then recurses into each child folder, then deletes the
        /// folder itself only if it has ended up empty. A child whose path equals excludeFolder is
        /// skipped along with everything under it, which also keeps each folder above it in this
        /// walk non-empty and in place. With the default null nothing is skipped. Any exception is
        /// logged at debug level and swallowed, so the caller cannot tell what was removed.
        /// </summary>
        public static void TryDeleteDirectory(string folder, string excludeFolder = null)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }

                Logger.Instance.Info(ClassName, nameof(TryDeleteDirectory),
                    $"{nameof(TryDeleteDirectory)}({folder})");

                // delete all files in folder
                var files = System.IO.Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        // A file that File.Delete refuses is registered for deletion at the next
                        // restart, and the loop goes on with the remaining files.
                        Logger.Instance.Debug(ClassName, nameof(TryDeleteDirectory),
                            $"Pending delete file: {file}. {e.Message}");
                        //Schedule delete when OS restart
                        NativeMethods.MoveFileEx(file, null, NativeMethods.MoveFileFlags.MovefileDelayUntilReboot);
                    }
                }

                //Recursive delete child folders
                var childFolders = System.IO.Directory.GetDirectories(folder, "*", SearchOption.TopDirectoryOnly);
                foreach (var childFolder in childFolders)
                {
                    // String.Equals is ordinal and case-sensitive against the full path from
                    // GetDirectories. For example, C:\A\B matches only C:\A\B, and not C:\A\B\,
                    // c:\a\b or a relative path.
                    if (childFolder.Equals(excludeFolder))
                    {
                        Logger.Instance.Debug(ClassName, nameof(TryDeleteDirectory), $"skipping {excludeFolder}");
                        continue;
                    }
                    Logger.Instance.Debug(ClassName, nameof(TryDeleteDirectory),
                        $"Recursive pending delete folder: {childFolder}");
                    TryDeleteDirectory(childFolder, excludeFolder);
                }

                
                try
                {
                    // Checked after the recursion because files that were only scheduled for
                    // deletion, or the excluded folder, are still present. In that case the folder
                    // is left in place and nothing is scheduled for it.
                    if (!System.IO.Directory.GetDirectories(folder).Any() && !System.IO.Directory.GetFiles(folder).Any())
                    {
                        System.IO.Directory.Delete(folder);
                    }
                }
                catch (Exception e)
                {
                    // Reached only when Directory.Delete itself throws. The folder is then
                    // registered for removal at restart, in the same way as a file.
                    Logger.Instance.Debug(ClassName, nameof(TryDeleteDirectory),
                        $"Pending delete folder: {folder}. {e.Message}");
                    //Schedule delete when OS restart
                   
                    NativeMethods.MoveFileEx(folder, null, NativeMethods.MoveFileFlags.MovefileDelayUntilReboot);
                }

            }
            catch (Exception e)
            {
               Logger.Instance.Debug(ClassName, nameof(TryDeleteDirectory),
                   $"{nameof(TryDeleteDirectory)}({folder}) failed. {e.Message}");
            }
        }

        /// <summary>
        /// Returns true when the folder already exists or was created, and false when creation
        /// throws. The exception is discarded without logging.
        /// </summary>
        public static bool CreateFolderIfNotExisted(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Returns false without copying when either path is null or empty or the source folder
        /// does not exist. Otherwise it copies through CopyAll, and any exception is logged and
        /// turned into false. Files copied before the failure stay at the destination.
        /// </summary>
        public static bool CopyFolder(string fromFolder, string toFolder)
        {
            var result = false;
            if (string.IsNullOrEmpty(fromFolder) || string.IsNullOrEmpty(toFolder) || !Directory.Exists(fromFolder))
            {
                Logger.Instance.Info(ClassName, nameof(CopyFolder),
                    $"Skip {nameof(CopyFolder)} from: {fromFolder} to :{toFolder} cause either one of the folder is null/empty or fromFolder not exist");
                return false;
            }


            try
            {
                Logger.Instance.Info(ClassName, nameof(CopyFolder), $"{nameof(CopyFolder)} from: {fromFolder} to : {toFolder}");
                var fromDirectory = new DirectoryInfo(fromFolder);
                var toDirectory = new DirectoryInfo(toFolder);
                CopyAll(fromDirectory, toDirectory);
                result = true;

                return result;
            }
            catch (Exception e)
            {
                Logger.Instance.Info(ClassName, nameof(CopyFolder),
                    $"Exception while {nameof(DirectoryUtil)}.{nameof(CopyFolder)}({fromFolder}, {toFolder}). ErrMsg: {e.Message}");
                return result;
            }
        }

        /// <summary>
        /// Copy folder and files from directory fromFolder to toFolder
        /// </summary>
        public static void CopyAll(DirectoryInfo from, DirectoryInfo to)
        {
            // Check if the target directory exists
            if (!Directory.Exists(to.FullName))
            {
                // Directory.CreateDirectory also creates missing parent folders, so the target
                // path need not exist beforehand.
                Directory.CreateDirectory(to.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fileInfo in from.GetFiles())
            {
                if (!Excludes.Contains(fileInfo.Extension, StringComparer.InvariantCultureIgnoreCase))
                {
                    // An existing file with the same name is overwritten. For example, Tool.LIB is
                    // skipped because the comparison ignores case, while Tool.dll is copied.
                    fileInfo.CopyTo(Path.Combine(to.FullName, fileInfo.Name), true);
                }
            }

            // Copy each sub-directory using recursion.
            foreach (DirectoryInfo diSourceSubDir in from.GetDirectories())
            {
                // CreateSubdirectory returns the folder if it already exists, so copying onto an
                // earlier copy merges into it.
                var nextTargetSubDir =
                    to.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// A missing file or a null path does nothing, since File.Exists returns false for both. If
        /// File.Delete throws, the file is registered for deletion at the next restart instead.
        /// </summary>
        public static void TryDeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                
            }
            catch (Exception e)
            {
                Logger.Instance.Debug(ClassName, nameof(TryDeleteFile), $"Pending delete file: {file}. {e.Message}");
                //Schedule delete when OS restart
                NativeMethods.MoveFileEx(file, null, NativeMethods.MoveFileFlags.MovefileDelayUntilReboot);
            }
        }

    }
}
