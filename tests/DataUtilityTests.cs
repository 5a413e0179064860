/*
 * Jobs 14 to 17: sequence files and delimited text to tables, table queries and table output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class DataUtilityTests
    {
        private readonly string dir = TestFiles.NewDir();

        /// <summary>
        /// All columns here are untyped strings, so the sum tests below have to parse the text
        /// themselves.
        /// </summary>
        private static DataTable Table(string name, string[] columns, params object[][] rows)
        {
            DataTable dt = new DataTable(name);
            foreach (string c in columns)
            {
                dt.Columns.Add(c);
            }
            foreach (object[] r in rows)
            {
                dt.Rows.Add(r);
            }
            return dt;
        }

        [Fact]
        public void ParseFastaAndQualJoinsRecordsAcrossLines()
        {
            string fasta = TestFiles.Write(dir, "r.fasta", ">r1\nACGT\nAC\n>r2\nGG\n");
            string qual = TestFiles.Write(dir, "r.qual", ">r1\n40 30 20 10\n40 30\n>r2\n40 40\n");

            DataTable dt = DataUtility.ParseFastaAndQualToDataTable(fasta, qual, "reads");

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(">r1", dt.Rows[0]["header"]);
            // The record's sequence lines are joined with their own newlines kept, giving
            // "ACGT\nAC\n" rather than "ACGTAC".
            Assert.Equal("ACGT\nAC\n", dt.Rows[0]["sequence"]);
            Assert.Equal("+", dt.Rows[0]["comment"]);
            // The scores of both qual lines are joined and each is turned into a Phred+33
            // character: 40→I, 30→?, 20→5, 10→+.
            Assert.Equal("I?5+I?", dt.Rows[0]["qual"]);
            Assert.Equal("II", dt.Rows[1]["qual"]);
        }

        [Fact]
        public void ParseFastaAndQualFilesSeparately()
        {
            DataTable fasta = DataUtility.ParseFastaToDataTable(TestFiles.Write(dir, "r.fasta", ">r1\nAC\nGT\n>r2\nGG\n"), "f");
            Assert.Equal(new object[] { ">r1", "AC\nGT\n" }, fasta.Rows[0].ItemArray);
            Assert.Equal(">r2", fasta.Rows[1]["header"]);

            DataTable qual = DataUtility.ParseQualToDataTable(TestFiles.Write(dir, "r.qual", ">r1\n40 30\n20\n"), "q");
            Assert.Equal(new object[] { ">r1", "40 30\n20\n" }, qual.Rows[0].ItemArray);

            // An empty file still gives one row, with no header.
            DataTable empty = DataUtility.ParseFastaToDataTable(TestFiles.Write(dir, "e.fasta", ""), "f");
            Assert.Equal(1, empty.Rows.Count);
            // With no ">" line the single row holds no header, so it reads back as DBNull.
            Assert.Equal(DBNull.Value, empty.Rows[0]["header"]);
            Assert.Equal(1, DataUtility.ParseQualToDataTable(TestFiles.Write(dir, "e.qual", ""), "q").Rows.Count);
        }

        [Fact]
        public void ParseFastQReadsFourLineRecords()
        {
            // Records are four lines each, so the first record's quality line "@III" is read as
            // quality even though it starts with "@", the header marker.
            string path = TestFiles.Write(dir, "r.fastq", "@m1/42/0_100/ccs:x\nACGT\n+\n@III\n@m1/43/0_50\nAC\n+\nII\n");

            DataTable plain = DataUtility.ParseFastQToDataTable(path, "reads");
            Assert.Equal(2, plain.Rows.Count);
            // The leading "@" is stripped from the header but ":x" is kept.
            Assert.Equal(new object[] { "m1/42/0_100/ccs:x", "ACGT", "+", "@III" }, plain.Rows[0].ItemArray);

            DataTable table = Table("t", new[] { "header", "full", "seq", "comment", "qual" });
            table.Columns.Add("outlier", typeof(bool));
            // The row already in the table stays at index 0 and the parsed reads are appended
            // after it.
            table.Rows.Add("kept", "kept", "", "", "", false);
            // With 3 here, the four-base read gets outlier false and the two-base read outlier
            // true.
            DataUtility.ParseFastQToDataTable(ref table, path, 3);
            Assert.Equal(3, table.Rows.Count);
            // In this overload the header loses everything from ":" on, so "m1/42/0_100/ccs:x"
            // becomes "m1/42/0_100/ccs".
            Assert.Equal("m1/42/0_100/ccs", table.Rows[1]["header"]);
            Assert.Equal(false, table.Rows[1]["outlier"]);
            Assert.Equal(true, table.Rows[2]["outlier"]);

            DataTable pacBio = DataUtility.ParsePacBioFastQToDataTable(path, "pb");
            // seqdef drops the header's last "/" part, so "m1/42/0_100/ccs:x" becomes
            // "m1/42/0_100".
            Assert.Equal("m1/42/0_100", pacBio.Rows[0]["seqdef"]);
            // hasBarcode is left empty here, ready to be set later.
            Assert.Equal(DBNull.Value, pacBio.Rows[0]["hasBarcode"]);
        }

        [Fact]
        public void TabFilesFillColumnsByPosition()
        {
            // The header ends in an empty field after its last tab, one line is blank, and the
            // last line has no trailing tab.
            string path = TestFiles.Write(dir, "t.txt", "Name\tCount\t\na\t1\t\n\nb\t2\n");

            DataTable withHeader = DataUtility.ParseTabFileToDataTable(path, "t", null, true);
            // The empty header field adds no column and the blank line adds no row, leaving rows a
            // and b.
            Assert.Equal(2, withHeader.Columns.Count);
            Assert.Equal(2, withHeader.Rows.Count);
            Assert.Equal("2", withHeader.Rows[1]["Count"]);

            // Given field names, the first line is data.
            DataTable withFields = DataUtility.ParseTabFileToDataTable(path, "t", new List<string> { "x", "y" }, false);
            // The header line becomes the row Name/Count, and the blank line is still skipped, so
            // there are 3 rows.
            Assert.Equal(3, withFields.Rows.Count);
            Assert.Equal("Name", withFields.Rows[0]["x"]);
            // An empty file gives a table with no columns, even when field names are given.
            Assert.Empty(DataUtility.ParseTabFileToDataTable(TestFiles.Write(dir, "e.txt", ""), "t", new List<string> { "x" }, false).Columns);

            DataSet ds = new DataSet();
            DataUtility.ParseTabFileToDataSet(ref ds, path, "t", new List<string> { "x", "y" });
            Assert.Equal(3, ds.Tables["t"].Rows.Count);
            // Adding a second table named "t" to the set throws from DataSet itself.
            Assert.Throws<DuplicateNameException>(() => DataUtility.ParseTabFileToDataSet(ref ds, path, "t", new List<string> { "x", "y" }));
            // With one field name, the second field of each line has no column to go into.
            Assert.Throws<IndexOutOfRangeException>(() => DataUtility.ParseTabFileToDataSet(ref ds, path, "u", new List<string> { "x" }));
        }

        [Fact]
        public void AnalysisTabFileRenamesHeadersAndDropsMisses()
        {
            string path = TestFiles.Write(dir, "a.txt", "Name\t16rRNA\tclasss\tA&amp;B\ns1\tBacteria\tc\t1\ns2\tNo Hits Found\t\t\n");

            DataTable dt = DataUtility.ParseAnalysisTabFileToDataTable(path, "a");

            // 16rRNA becomes Taxonomy, classs becomes class, and the HTML entity &amp; becomes &.
            Assert.Equal(new[] { "Name", "Taxonomy", "class", "A&B" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName, dt.Columns[3].ColumnName });
            // The s2 row, whose taxonomy is "No Hits Found", is dropped.
            Assert.Equal(1, dt.Rows.Count);
        }

        [Fact]
        public void AppendTabFileNeedsTheSameColumnCount()
        {
            DataTable dt = Table("t", new[] { "Name" });
            dt.Columns.Add("Value", typeof(decimal));
            dt.Rows.Add("old", 1m);

            // Three fields do not match the table's two columns, so nothing from this file is
            // added.
            DataUtility.AppendTabFileToDataTable(ref dt, TestFiles.Write(dir, "three.txt", "a\tb\tc\nx\t1\t2\n"));
            Assert.Equal(1, dt.Rows.Count);

            // The file's header line is not added as a row. "1.5E-3" is read in exponent form into
            // the decimal column as 0.0015.
            DataUtility.AppendTabFileToDataTable(ref dt, TestFiles.Write(dir, "two.txt", "Name\tValue\nnew\t1.5E-3\nneg\t-2.5\n"));
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(0.0015m, dt.Rows[1]["Value"]);
            Assert.Equal(-2.5m, dt.Rows[2]["Value"]);
        }

        [Fact]
        public void DelimitedFilesAndValueLists()
        {
            // Fields are trimmed of spaces, and the two empty header fields at the end add no
            // columns.
            string path = TestFiles.Write(dir, "d.csv", "Name,Count,,\n a , 1 ,,\n");
            DataTable dt = DataUtility.ParseDelimitedFileToDataTable(path, "d", ',', null, true);
            Assert.Equal(2, dt.Columns.Count);
            Assert.Equal(new object[] { "a", "1" }, dt.Rows[0].ItemArray);

            DataSet ds = new DataSet();
            var values = new[] { new List<string> { "a", "", "c" }, new List<string> { "d", "e" } };
            DataUtility.ParseValueListToDataSet(ref ds, "v", new List<string> { "x", "y", "z" }, values);
            // Empty strings in a value list are skipped and later values move left, so "a", "",
            // "c" fills x and y while z stays DBNull.
            Assert.Equal(new object[] { "a", "c", DBNull.Value }, ds.Tables["v"].Rows[0].ItemArray);
            // A table name already in the set is not replaced.
            DataUtility.ParseValueListToDataSet(ref ds, "v", new List<string> { "x" }, new[] { new List<string> { "q" } });
            Assert.Equal(2, ds.Tables["v"].Rows.Count);
        }

        [Fact]
        public void CountsAndSums()
        {
            DataTable dt = Table("t", new[] { "Group", "A", "B" },
                new object[] { "g1", "3", "1" }, new object[] { "g1", "x", "2" }, new object[] { "g2", "4", "2.5" });

            // The Group values are g1, g1 and g2, and the result is 2, so this form counts
            // distinct values rather than rows.
            Assert.Equal(2, DataUtility.GetDataTableCount(dt, "Group", ""));
            // With a filter expression, the rows that match are counted: two g1 rows.
            Assert.Equal(2, DataUtility.GetDataTableCount(dt, "Group = 'g1'"));
            // Values that do not parse as the named type are skipped: "x" drops out, so 3 + 4 = 7.
            Assert.Equal(7, DataUtility.GetDataTableSum(dt, "A", "int"));
            // Parsed as float, 1 + 2 + 2.5 gives 5.5.
            Assert.Equal(5.5f, DataUtility.GetDataTableSum(dt, "B", "float"));
            // Column index 2 is B. Parsed as int, "2.5" fails and is skipped, leaving 1 + 2 = 3.
            Assert.Equal(3, DataUtility.GetDataTableSum(dt, 2, "int"));
            // The g1 rows hold 3, x, 1 and 2 after the Group column. With x skipped, 3 + 1 + 2 =
            // 6.
            Assert.Equal(6, DataUtility.GetDataTableSum(dt, "Group", "g1", 1));
            Assert.Throws<IndexOutOfRangeException>(() => DataUtility.GetDataTableSum(dt, "Missing", "int"));

            DataTable ints = new DataTable();
            ints.Columns.Add("Name");
            ints.Columns.Add("X", typeof(int));
            ints.Columns.Add("Y", typeof(int));
            ints.Rows.Add("a", 2, 3);
            ints.Rows.Add("b", 10, 20);
            // Only row b matches, and its values from column 1 on add up to 10 + 20 = 30.
            Assert.Equal(30, DataUtility.GetColumnSums(ints, "Name = 'b'", 1));
        }

        [Fact]
        public void DuplicatesAndTranspose()
        {
            // The duplicated value contains a single quote.
            DataTable dt = Table("t", new[] { "Name", "N" },
                new object[] { "O'Brien", "1" }, new object[] { "x", "2" }, new object[] { "O'Brien", "3" });

            Assert.True(DataUtility.CheckDataTableForDuplicates(dt, "Name"));
            Assert.False(DataUtility.CheckDataTableForDuplicates(dt, "N"));
            DataTable dups = DataUtility.GetListOfDuplicatesInDataTable(dt, "Name");
            // The result table is named after the column with "_Duplicates" added. It holds every
            // row with a repeated value, here both O'Brien rows.
            Assert.Equal("Name_Duplicates", dups.TableName);
            Assert.Equal(2, dups.Rows.Count);
            Assert.Equal("3", dups.Rows[1]["N"]);

            DataTable source = Table("s", new[] { "Sample", "A", "B" }, new object[] { "s1", "1", "2" }, new object[] { "s2", "3", "4" });
            // The first column's values become column names after the key column, and each other
            // column name becomes a row, so row B reads B, 2, 4.
            DataTable t = DataUtility.TransposeDataTable(source, "Key");
            Assert.Equal(new[] { "Key", "s1", "s2" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName, t.Columns[2].ColumnName });
            Assert.Equal(new object[] { "B", "2", "4" }, t.Rows[1].ItemArray);
            // Row values that look like column numbers are names like any other.
            source = Table("s", new[] { "Sample", "A" }, new object[] { "2", "1" }, new object[] { "1", "3" });
            // The rows named "2" and "1" become columns in row order, so A's values come out as 1
            // then 3 rather than being placed by number.
            Assert.Equal(new object[] { "A", "1", "3" }, DataUtility.TransposeDataTable(source, "Key").Rows[0].ItemArray);
        }

        [Fact]
        public void WriteDataTableToTSVWritesHeaderAndRows()
        {
            DataTable dt = Table("t", new[] { "A", "B", "C" }, new object[] { "1", null, "3" });
            string path = Path.Combine(dir, "t.tsv");

            DataUtility.WriteDataTableToTSV(dt, path);
            // A null cell is written as an empty field, and lines end with "\n".
            Assert.Equal("A\tB\tC\n1\t\t3\n", File.ReadAllText(path));

            DataUtility.WriteDataTableToTSV(dt, path, new List<string> { "C" });
            // Column C is left out of both the header and the row.
            Assert.Equal("A\tB\n1\n", File.ReadAllText(path));
            Assert.Throws<NullReferenceException>(() => DataUtility.WriteDataTableToTSV(new DataTable(), Path.Combine(dir, "none.tsv")));
        }

        [Fact]
        public void CreateTextboxTableDrawsBoxes()
        {
            DataTable dt = Table("t", new[] { "Sample", "N" }, new object[] { "ab", "12" }, new object[] { "abcdefg", "3" });
            // Each column is as wide as its longest value plus a space on each side. "abcdefg"
            // makes Sample 9 wide and "12" makes N 4 wide. Row separators sit between rows and the
            // text has no trailing newline.
            string expected = string.Join("\n",
                "┌─────────┬────┐",
                "│ Sample  │ N  │",
                "├─────────┼────┤",
                "│ ab      │ 12 │",
                "├─────────┼────┤",
                "│ abcdefg │ 3  │",
                "└─────────┴────┘");
            Assert.Equal(expected, DataUtility.CreateTextboxTable(dt).ToString());

            var lists = new List<List<string>> { new List<string> { "a", "bb" }, new List<string> { "ccc", "d" } };
            // The first list is drawn as the first row, with the same separator under it; "ccc"
            // sets the first width to 5.
            Assert.Equal(string.Join("\n", "┌─────┬────┐", "│ a   │ bb │", "├─────┼────┤", "│ ccc │ d  │", "└─────┴────┘"),
                DataUtility.CreateTextboxTable(lists).ToString());
            var arrays = new List<string[]> { new[] { "a", "bb" } };
            // A single row has no separator line, only the top and bottom borders.
            Assert.Equal(string.Join("\n", "┌───┬────┐", "│ a │ bb │", "└───┴────┘"), DataUtility.CreateTextboxTable(arrays).ToString());
            // An empty list throws, since there is no first row to size the columns from.
            Assert.Throws<ArgumentOutOfRangeException>(() => DataUtility.CreateTextboxTable(new List<string[]>()));
        }
    }
}
