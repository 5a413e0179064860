/*
 * Jobs 11 to 13: multi-member gzip, index files and external programs.
 */
using System.IO;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class FileFormatTests
    {
        private readonly string dir = TestFiles.NewDir();

        [Fact]
        public void IndexFileGzipMembersAreReadBackInOrder()
        {
            string gz = Path.Combine(dir, "reads.idx.gz");
            foreach (string text in new[] { "first\tmember", "second\tmember" })
            {
                IdxFile idx = new IdxFile();
                idx.SetFS(gz, true);
                idx.sw.WriteLine(text);
                idx.Dispose();
            }

            string output = new GZip { strGzFile = gz }.ReadCompressedFile();

            Assert.Equal(Path.Combine(dir, "reads.idx"), output);
            Assert.Equal("first\tmember\nsecond\tmember\n", File.ReadAllText(output).Replace("\r\n", "\n"));
            Assert.Equal(100, GlobalValues.Progress);
        }

        [Fact]
        public void IndexFileAppendsPlainText()
        {
            string path = Path.Combine(dir, "reads.idx");
            for (int i = 1; i <= 2; i++)
            {
                IdxFile idx = new IdxFile();
                idx.SetFS(path);
                idx.sw.Write("line" + i + "\n");
                idx.Dispose();
            }
            Assert.Equal("line1\nline2\n", File.ReadAllText(path));
        }

        [Fact]
        public void RunProcessWritesTheCommandToStandardInput()
        {
            var shell = new ShellProcess();
            Assert.Equal(new[] { "hello world", "" }, shell.RunProcess("/bin/cat", "hello world"));
        }

        [Fact]
        public void RunProcessWithArgumentsWaitsInTheWorkingDirectory()
        {
            var shell = new ShellProcess();
            Assert.True(shell.RunProcess("/bin/sh", "-c \"echo done > made.txt\"", dir));
            Assert.Equal("done\n", File.ReadAllText(Path.Combine(dir, "made.txt")));
            Assert.False(shell.RunProcess(Path.Combine(dir, "missing-program"), "", dir));
        }
    }
}
