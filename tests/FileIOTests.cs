/*
 * Job 21: finding files and folders through subfolders, exact and by wildcard, and files with data.
 * The dialogs of job 20 need a person and have no test.
 */
using System.IO;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class FileIOTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test case, so this initializer gives
        /// each test, and each InlineData row, its own empty temporary folder.
        /// </summary>
        private readonly string dir = TestFiles.NewDir();

        [Fact]
        public void FindFileSearchesSubfoldersAndTakesTheFirstMatch()
        {
            TestFiles.Write(dir, "a/b/target.txt", "x");
            FileInfo fi = null;
            // fi is passed by ref and must start null here, because a FileInfo that is already set
            // is kept as it is, as the last check below shows.
            FileIO.FindFile(new DirectoryInfo(dir), "target.txt", ref fi);
            Assert.Equal(Path.Combine(dir, "a", "b", "target.txt"), fi.FullName);

            // The start folder's own entries come before any subfolder.
            TestFiles.Write(dir, "target.txt", "x");
            // This reset is needed: without it the earlier deep match would be kept, and the file
            // in the start folder would never be looked for.
            fi = null;
            // The exact-name calls pass false, and the wildcard tests below pass true.
            FileIO.FindFile(new DirectoryInfo(dir), "target.txt", false, ref fi);
            Assert.Equal(Path.Combine(dir, "target.txt"), fi.FullName);

            // A file already given is kept.
            FileIO.FindFile(new DirectoryInfo(dir), "other.txt", ref fi);
            Assert.Equal(Path.Combine(dir, "target.txt"), fi.FullName);
        }

        /// <summary>
        /// The star sits at the start, the end or the middle. The matching file is two levels down,
        /// and a non-matching file sits one level up.
        /// </summary>
        [Theory]
        [InlineData("sample*")]
        [InlineData("*_R1.gz")]
        [InlineData("sam*.gz")]
        public void FindFileWildcardForms(string pattern)
        {
            TestFiles.Write(dir, "x/y/sample_R1.gz", "x");
            TestFiles.Write(dir, "x/other.txt", "x");
            FileInfo fi = null;

            FileIO.FindFile(new DirectoryInfo(dir), pattern, true, ref fi);

            Assert.Equal("sample_R1.gz", fi.Name);
        }

        [Fact]
        public void FindDirectoryPrefersTheNearerMatch()
        {
            // At first only the nested Target exists, so it is found one level below the start
            // folder.
            Directory.CreateDirectory(Path.Combine(dir, "A", "Target"));
            DirectoryInfo di = null;
            FileIO.FindDirectory(new DirectoryInfo(dir), "Target", ref di);
            Assert.Equal(Path.Combine(dir, "A", "Target"), di.FullName);

            // Once a Target exists directly in the start folder, a fresh search returns it instead
            // of the nested one.
            Directory.CreateDirectory(Path.Combine(dir, "Target"));
            di = null;
            FileIO.FindDirectory(new DirectoryInfo(dir), "Target", ref di);
            Assert.Equal(Path.Combine(dir, "Target"), di.FullName);
            di = null;
            // A name that exists nowhere leaves di null rather than throwing.
            FileIO.FindDirectory(new DirectoryInfo(dir), "Missing", false, ref di);
            Assert.Null(di);
        }

        [Theory]
        [InlineData("run*")]
        [InlineData("*_01")]
        [InlineData("r*01")]
        public void FindDirectoryWildcardSearchesBelowTheFirstLevel(string pattern)
        {
            // The only matching folder is one level below the start folder.
            Directory.CreateDirectory(Path.Combine(dir, "x", "run_01"));
            DirectoryInfo di = null;

            FileIO.FindDirectory(new DirectoryInfo(dir), pattern, true, ref di);

            Assert.Equal(Path.Combine(dir, "x", "run_01"), di.FullName);
        }

        [Fact]
        public void FileHasDataNeedsAnExistingFileWithBytes()
        {
            // A path string and a FileInfo are both accepted. An existing file of zero bytes gives
            // false, and a single byte is enough for true.
            Assert.False(FileIO.FileHasData(Path.Combine(dir, "missing.txt")));
            Assert.False(FileIO.FileHasData(new FileInfo(TestFiles.Write(dir, "empty.txt", ""))));
            Assert.True(FileIO.FileHasData(TestFiles.Write(dir, "full.txt", "x")));
        }
    }
}
