/*
 * Jobs 22 and 23: tab pages (Windows Forms, run under Xvfb) and the string, file and progress
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class ExtensionsTests
    {
        private readonly string dir = TestFiles.NewDir();

        /// <summary>
        /// Page captions are joined in their current order, so a single string comparison checks
        /// both which pages are present and their positions.
        /// </summary>
        private static string Pages(TabControl tabs)
        {
            return string.Join(",", tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
        }

        [Fact]
        public void ShowTabPagePutsThePageBackAtItsIndex()
        {
            using (var tabs = new TabControl())
            {
                foreach (string name in new[] { "A", "B", "C" })
                {
                    tabs.TabPages.Add(new TabPage(name));
                }
                var x = new TabPage("X");

                tabs.ShowTabPage(x, 1);
                Assert.Equal("A,X,B,C", Pages(tabs));
                tabs.ShowTabPage(x, 3);
                // A page already on the control is neither moved nor added twice.
                Assert.Equal("A,X,B,C", Pages(tabs));

                tabs.HideTabPage(x);
                // Hiding a page that is not shown does nothing.
                tabs.HideTabPage(x);
                Assert.Equal("A,B,C", Pages(tabs));
                // An index equal to the page count puts the page last.
                tabs.ShowTabPage(x, 3);
                Assert.Equal("A,B,C,X", Pages(tabs));
            }
        }

        [Fact]
        public void ShowTabPageOnAnEmptyControlAppends()
        {
            using (var tabs = new TabControl())
            {
                // On an empty control, an index past the end appends the page.
                tabs.ShowTabPage(new TabPage("X"), 4);
                Assert.Equal("X", Pages(tabs));
            }
        }

        [Fact]
        public void WithProgressReportingReportsAfterEachItem()
        {
            var reports = new List<int>();
            IEnumerable<int> items = Enumerable.Range(1, 3).Where(i => true);

            Assert.Equal(new[] { 1, 2, 3 }, items.WithProgressReporting(reports.Add).ToList());
            // Each report is position × 100 / count in integer division: 100 / 3 = 33, 200 / 3 =
            // 66, 300 / 3 = 100.
            Assert.Equal(new[] { 33, 66, 100 }, reports);
            // A null source throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<int>)null).WithProgressReporting(reports.Add));
        }

        [Fact]
        public void GetFilesByExtensionsMatchesTheDottedExtension()
        {
            TestFiles.Write(dir, "a.gz", "x");
            TestFiles.Write(dir, "b.fastq", "x");
            TestFiles.Write(dir, "sub/c.gz", "x");

            // Only the top folder is searched, so sub/c.gz is not found, and the extension must
            // include its dot.
            Assert.Equal(new[] { "a.gz" }, new DirectoryInfo(dir).GetFilesByExtensions(".gz").Select(f => f.Name));
            Assert.Empty(new DirectoryInfo(dir).GetFilesByExtensions("gz"));
        }

        [Fact]
        public void StringHelpers()
        {
            Assert.Equal("a.b.c", "a-b_c".ReplaceByContent(new[] { "-", "_" }, "."));
            // A null list of strings to replace throws ArgumentException.
            Assert.Throws<ArgumentException>(() => "a".ReplaceByContent(null, "."));
            Assert.True("12".IsNumeric());
            // A decimal point makes the string not numeric.
            Assert.False("1.5".IsNumeric());
            // Only one leading copy of "ab" is removed.
            Assert.Equal("ab", "abab".TrimStart("ab"));
            // Only one trailing ".gz" is removed.
            Assert.Equal("x.gz", "x.gz.gz".TrimEnd(".gz"));
            // Digits and dots are kept in order, so "v1.2b3" becomes "1.23"; a string with neither
            // gives null.
            Assert.Equal("1.23", "v1.2b3".TrimNonNumeric());
            Assert.Null("abc".TrimNonNumeric());
        }

        [Fact]
        public void GetLineCountCountsALastLineWithoutNewline()
        {
            // A last line without a newline still counts, and an empty file counts 0.
            Assert.Equal(3, new FileInfo(TestFiles.Write(dir, "three.txt", "a\nb\nc")).GetLineCount());
            Assert.Equal(0, new FileInfo(TestFiles.Write(dir, "empty.txt", "")).GetLineCount());
            // A file that another program holds open is still counted.
            string path = Path.Combine(dir, "three.txt");
            using (File.OpenRead(path))
            {
                Assert.Equal(3, new FileInfo(path).GetLineCount());
            }
        }

        [Fact]
        public void FindFileAndFindDirectoryReturnTheirMatch()
        {
            TestFiles.Write(dir, "a/b/target.txt", "x");
            Directory.CreateDirectory(Path.Combine(dir, "a", "run_01"));
            var start = new DirectoryInfo(dir);
            // These are extension methods, so a null instance is enough to call them; the search
            // starts from the folder passed in.
            FileInfo noFile = null;
            DirectoryInfo noDir = null;

            // Subfolders are searched, so a/b/target.txt is found from the top folder.
            Assert.Equal(Path.Combine(dir, "a", "b", "target.txt"), noFile.FindFile(start, "target.txt").FullName);
            // With the third argument true, a pattern with "*" finds the same file.
            Assert.Equal(Path.Combine(dir, "a", "b", "target.txt"), noFile.FindFile(start, "tar*", true).FullName);
            Assert.Equal(Path.Combine(dir, "a", "run_01"), noDir.FindDirectory(start, "run_01").FullName);
            Assert.Equal(Path.Combine(dir, "a", "run_01"), noDir.FindDirectory(start, "*_01", true).FullName);
            // With false the exact name is still found.
            Assert.Equal(Path.Combine(dir, "a", "run_01"), noDir.FindDirectory(start, "run_01", false).FullName);
            // A name found nowhere gives null.
            Assert.Null(noFile.FindFile(start, "missing.txt"));
        }
    }
}
