/*
 * Checks DirectoryUtil's folder helpers against real files under a temporary root. It covers
 * copying a tree while leaving out certain file types, deleting a tree except one kept child, and
 * the delete and create helpers on missing or blocked paths. Each test ends by deleting its own
 * root.
 */
using System.IO;
using Xunit;

namespace Evritra.Voice.Utilities.Addin.Tests
{
    public class DirectoryUtilTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own fresh temporary
        /// root.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("addin-folders").FullName;

        [Fact]
        public void CopyFolder_CopiesTreeButSkipsBuildLeftovers()
        {
            // Mixed-case .LIB and .Meta files must be left out at any depth, while .txt files are
            // copied.
            var from = Write("from/a.txt", "from/b.LIB", "from/sub/c.txt", "from/sub/d.Meta");
            var to = Path.Combine(root, "to");

            Assert.True(DirectoryUtil.CopyFolder(from, to));

            Assert.True(File.Exists(Path.Combine(to, "a.txt")));
            Assert.True(File.Exists(Path.Combine(to, "sub", "c.txt")));
            Assert.False(File.Exists(Path.Combine(to, "b.LIB")));
            Assert.False(File.Exists(Path.Combine(to, "sub", "d.Meta")));
            Assert.False(DirectoryUtil.CopyFolder("", to));
            Assert.False(DirectoryUtil.CopyFolder(Path.Combine(root, "missing"), to));
            DirectoryUtil.TryDeleteDirectory(root);
        }

        [Fact]
        public void TryDeleteDirectory_KeepsOnlyExcludedChildAndFoldersAboveIt()
        {
            var folder = Write("tree/a.txt", "tree/other/b.txt", "tree/x/keep/c.txt");
            var keep = Path.Combine(folder, "x", "keep");

            // Everything under tree is deleted except x/keep; x stays only because it holds keep.
            DirectoryUtil.TryDeleteDirectory(folder, keep);

            Assert.Equal(new[] { Path.Combine(folder, "x") }, Directory.GetFileSystemEntries(folder));
            Assert.True(File.Exists(Path.Combine(keep, "c.txt")));
            DirectoryUtil.TryDeleteDirectory(root);
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void TryDeleteFileAndCreateFolderIfNotExisted_DoNotThrow()
        {
            var file = Path.Combine(Write("a.txt"), "a.txt");

            DirectoryUtil.TryDeleteFile(file);
            // A second delete of the now missing file must not throw.
            DirectoryUtil.TryDeleteFile(file);

            Assert.False(File.Exists(file));
            Assert.True(DirectoryUtil.CreateFolderIfNotExisted(Path.Combine(root, "new", "child")));
            Assert.True(DirectoryUtil.CreateFolderIfNotExisted(Path.Combine(root, "new", "child")));
            File.WriteAllText(file, "");
            // A folder cannot be made under a path that is a file, so this returns false instead
            // of throwing.
            Assert.False(DirectoryUtil.CreateFolderIfNotExisted(Path.Combine(file, "child")));
            DirectoryUtil.TryDeleteDirectory(root);
        }

        /// <summary>
        /// Writes each file under the test's root and returns the folder of the first.
        /// </summary>
        private string Write(params string[] files)
        {
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), file);
            }
            // For Write("from/a.txt", ...) this returns root/from.
            return Path.GetDirectoryName(Path.Combine(root, files[0]));
        }
    }
}
