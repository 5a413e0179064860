/*
 * Jobs 11 to 13: multi-member gzip, index files and external programs.
 */
using System;
using System.IO;
using System.Linq;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class FileFormatTests
    {
        private readonly string dir = TestFiles.NewDir();

        /// <summary>
        /// One gzip member holding text, written through IdxFile.
        /// </summary>
        private byte[] Member(string text)
        {
            // A new file name each call keeps each member apart from the others.
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".gz");
            IdxFile idx = new IdxFile();
            // With true the writer compresses to gzip. The member is only complete after Dispose,
            // so the bytes are read after it.
            idx.SetFS(path, true);
            idx.sw.Write(text);
            idx.Dispose();
            return File.ReadAllBytes(path);
        }

        private string Decompress(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            // ReadCompressedFile returns the path of the decompressed file it writes, not the
            // text.
            return File.ReadAllText(new GZip { strGzFile = path }.ReadCompressedFile());
        }

        [Fact]
        public void IndexFileGzipMembersAreReadBackInOrder()
        {
            string gz = Path.Combine(dir, "reads.idx.gz");
            // Each IdxFile appends its own gzip member to the same file, so the file ends up
            // holding two members.
            foreach (string text in new[] { "first\tmember", "second\tmember" })
            {
                IdxFile idx = new IdxFile();
                idx.SetFS(gz, true);
                idx.sw.WriteLine(text);
                idx.Dispose();
            }

            string output = new GZip { strGzFile = gz }.ReadCompressedFile();

            // The output path is the input with ".gz" removed.
            Assert.Equal(Path.Combine(dir, "reads.idx"), output);
            // WriteLine uses Environment.NewLine, so "\r\n" is mapped to "\n" before comparing.
            Assert.Equal("first\tmember\nsecond\tmember\n", File.ReadAllText(output).Replace("\r\n", "\n"));
            // Progress ends at 100 once the whole file has been read.
            Assert.Equal(100, GlobalValues.Progress);
        }

        [Fact]
        public void GZipMembersWithTheirOwnHeaders()
        {
            // Members that differ in their modification time are all read.
            byte[] second = Member("second\n");
            // Byte 4 is the first byte of a gzip header's modification time, so the second
            // member's header no longer matches the first's.
            second[4] = 9;
            Assert.Equal("first\nsecond\n", Decompress("times.gz", Member("first\n").Concat(second).ToArray()));

            // A member with a header CRC.
            byte[] crc = Member("crc\n");
            // Byte 3 is the gzip flag byte, and bit 2 marks a header CRC. The two bytes inserted
            // after the ten-byte fixed header fill that field, and the text still comes back.
            crc[3] |= 2;
            Assert.Equal("crc\n", Decompress("crc.gz", crc.Take(10).Concat(new byte[] { 1, 2 }).Concat(crc.Skip(10)).ToArray()));

            Assert.Equal("upper\n", Decompress("UPPER.GZ", Member("upper\n")));
            // The ".GZ" ending is removed regardless of case, leaving the output file UPPER.
            Assert.True(File.Exists(Path.Combine(dir, "UPPER")));
        }

        [Fact]
        public void GZipFailuresAreReported()
        {
            // A path without .gz would be its own output, so the input is left alone.
            string plain = TestFiles.Write(dir, "plain.dat", "data");
            Assert.Throws<ArgumentException>(() => new GZip { strGzFile = plain }.ReadCompressedFile());
            Assert.Equal("data", File.ReadAllText(plain));

            // A member whose deflate data is broken.
            byte[] broken = Member("text");
            // Byte 10 is the first byte of compressed data after the fixed header.
            broken[10] = 0xFF;
            // ThrowsAny accepts any exception type, since the exact type is not fixed.
            Assert.ThrowsAny<Exception>(() => Decompress("broken.gz", broken));
        }

        [Fact]
        public void IndexFileAppendsPlainText()
        {
            string path = Path.Combine(dir, "reads.idx");
            for (int i = 1; i <= 2; i++)
            {
                IdxFile idx = new IdxFile();
                // Without the gzip flag, SetFS appends plain text, so the second instance adds to
                // the first one's line.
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
            // The result holds standard output first and standard error second, which is empty
            // here.
            Assert.Equal(new[] { "hello world", "" }, shell.RunProcess("/bin/cat", "hello world"));
            // More on standard error than a pipe holds does not block the output.
            Assert.Equal("done", shell.RunProcess("/bin/sh", "head -c 300000 /dev/zero >&2; echo done")[0]);
        }

        [Fact]
        public void RunProcessWithArgumentsWaitsInTheWorkingDirectory()
        {
            var shell = new ShellProcess();
            // This overload passes the arguments on the command line, runs in the given folder and
            // returns true on success, so the relative made.txt lands in that folder.
            Assert.True(shell.RunProcess("/bin/sh", "-c \"echo done > made.txt\"", dir));
            Assert.Equal("done\n", File.ReadAllText(Path.Combine(dir, "made.txt")));
            // More output than a pipe holds does not block the program.
            Assert.True(shell.RunProcess("/bin/sh", "-c \"head -c 300000 /dev/zero\"", dir));
            // A program that does not exist gives false.
            Assert.False(shell.RunProcess(Path.Combine(dir, "missing-program"), "", dir));
        }
    }
}
