/*
 * Jobs 18 and 19: workbooks saved by a spreadsheet program read into tables, and tables written
 * to workbooks, checked by opening the written file with the Open XML SDK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class SpreadsheetTests
    {
        /// <summary>
        /// Each test gets its own empty temporary folder, because xUnit builds a new instance per
        /// test.
        /// </summary>
        private readonly string dir = TestFiles.NewDir();

        /// <summary>
        /// Each row holds a value, its length, and whether it is longer than one character. For
        /// example, "bb" gives bb, 2, True.
        /// </summary>
        private static DataTable Table(string name, params string[] values)
        {
            DataTable dt = new DataTable(name);
            dt.Columns.Add("Name");
            dt.Columns.Add("N", typeof(int));
            dt.Columns.Add("Ok", typeof(bool));
            foreach (string v in values)
            {
                dt.Rows.Add(v, v.Length, v.Length > 1);
            }
            return dt;
        }

        /// <summary>
        /// Gives each sheet as name:SheetId in workbook order, so the tests check both the names
        /// and the numbering that the writer assigns.
        /// </summary>
        private static List<string> SheetNames(string path)
        {
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                return doc.WorkbookPart.Workbook.Descendants<Sheet>().Select(s => s.Name.Value + ":" + s.SheetId.Value).ToList();
            }
        }

        /// <summary>
        /// The sheet's non-empty rows, each as its cells' texts joined with commas.
        /// </summary>
        private static List<string> Rows(string path, string sheetName)
        {
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorkbookPart wb = doc.WorkbookPart;
                // Single throws if no sheet, or more than one sheet, has this name.
                Sheet sheet = wb.Workbook.Descendants<Sheet>().Single(s => s.Name == sheetName);
                // The sheet entry holds only a relationship id. The cells live in the worksheet
                // part that the id points to.
                var ws = (WorksheetPart)wb.GetPartById(sheet.Id);
                // Rows with no cells are dropped. A shared-string cell holds an index into the
                // shared string table, which is looked up. Other cells give their stored value, or
                // their inner text when they have none.
                return ws.Worksheet.Descendants<Row>().Where(r => r.HasChildren)
                    .Select(r => string.Join(",", r.Elements<Cell>().Select(c =>
                        c.DataType != null && c.DataType.Value == CellValues.SharedString
                            ? wb.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(c.CellValue.Text)).InnerText
                            : c.CellValue != null ? c.CellValue.Text : c.InnerText)))
                    .ToList();
            }
        }

        /// <summary>
        /// Writes a workbook whose sheets are listed in the given order but whose worksheet parts
        /// are added in reverse. Each sheet is a name and its rows, each row "A1=text,C1=text".
        /// </summary>
        private static string Workbook(string path, params string[][] sheets)
        {
            // Because the parts are added in reverse, a reader that walked the worksheet parts
            // instead of the Sheets list would get the sheets in the wrong order.
            using (var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets());
                var ids = new Dictionary<string, string>();
                foreach (string[] sheet in sheets.Reverse())
                {
                    var data = new SheetData();
                    // Entry 0 is the sheet name, so rows start at 1, and the loop counter also
                    // serves as the RowIndex.
                    for (int i = 1; i < sheet.Length; i++)
                    {
                        // Each "A1=text" piece becomes one string cell at that reference. Cells
                        // left out of the list are simply not stored, which is how the gaps are
                        // made.
                        data.AppendChild(new Row(sheet[i].Split(',').Select(c => new Cell
                        {
                            CellReference = c.Split('=')[0],
                            DataType = CellValues.String,
                            CellValue = new CellValue(c.Split('=')[1])
                        })) { RowIndex = (uint)i });
                    }
                    WorksheetPart part = wb.AddNewPart<WorksheetPart>();
                    part.Worksheet = new Worksheet(data);
                    // The relationship id of each part is kept by sheet name, so the Sheets list
                    // built next can point at the right part.
                    ids[sheet[0]] = wb.GetIdOfPart(part);
                }
                // SheetIds are numbered from 1 in listed order, whatever the order of the parts.
                uint sheetId = 1;
                foreach (string[] sheet in sheets)
                {
                    wb.Workbook.Sheets.AppendChild(new Sheet { Id = ids[sheet[0]], SheetId = sheetId++, Name = sheet[0] });
                }
            }
            return path;
        }

        [Fact]
        public void ParseSpreadsheetReadsTheFirstRowAsColumnNames()
        {
            DataTable dt = null;
            // dt is passed by ref and replaced with the parsed table. The first row's nine cells
            // become the columns, and the two rows after it become the data.
            Spreadsheet.ParseSpreadsheetToDatatable(TestFiles.Data("samples.xlsx"), ref dt);

            Assert.Equal("MetaData", dt.TableName);
            Assert.Equal(9, dt.Columns.Count);
            Assert.Equal("#SampleID", dt.Columns[0].ColumnName);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("GTGCCAGCMGCCGCGGTAA", dt.Rows[1]["LinkerPrimerSequence"]);

            // A cell that is not stored leaves its own column empty.
            Spreadsheet.ParseSpreadsheetToDatatable(Workbook(Path.Combine(dir, "gap.xlsx"), new[] { "S", "A1=Id,B1=Name,C1=Tag", "A2=1,C2=t1" }), ref dt);
            // gap.xlsx has no B2, so Name holds DBNull and t1 stays in the Tag column rather than
            // shifting left.
            Assert.Equal(new object[] { "1", DBNull.Value, "t1" }, dt.Rows[0].ItemArray);
        }

        [Fact]
        public void ParseTagFileAddsEachSheetsName()
        {
            DataTable dt = null;
            Spreadsheet.ParseTagFileToDatatable(TestFiles.Data("tags.xlsx"), ref dt);

            // The rows of all three sheets are merged into one table, and LibName holds the name
            // of the sheet each row came from.
            Assert.Equal("SampleData", dt.TableName);
            Assert.Equal(new[] { "Id", "Name", "LibName", "Tag" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(new object[] { "1", "alpha", "LibA" }, dt.Rows[0].ItemArray.Take(3));
            Assert.Equal("gamma", dt.Rows[2]["Name"]);
            Assert.Equal("LibB", dt.Rows[2]["LibName"]);
        }

        [Fact]
        public void ParseTagFileMatchesSheetsAndColumnsByName()
        {
            // LibB lists its columns in a different order and adds Date, so each value has to be
            // placed by its header name.
            string path = Workbook(Path.Combine(dir, "tags.xlsx"),
                new[] { "LibA", "A1=Id,B1=Name", "B2=alpha" },
                new[] { "LibB", "A1=Name,B1=Id,C1=Date", "A2=beta,B2=2,C2=d1" });
            DataTable dt = null;

            Spreadsheet.ParseTagFileToDatatable(path, ref dt);

            // The first sheet's columns come first, then LibName, then any column first seen in a
            // later sheet, such as Date.
            Assert.Equal(new[] { "Id", "Name", "LibName", "Date" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // alpha's row has no Id cell and its sheet has no Date column, so both are DBNull.
            Assert.Equal(new object[] { DBNull.Value, "alpha", "LibA", DBNull.Value }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "2", "beta", "LibB", "d1" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void WriteDataTableCreatesTheFileThenAddsSheets()
        {
            string path = Path.Combine(dir, "out.xlsx");
            // An empty file already at the path is no error: the first write leaves a workbook
            // with one sheet.
            File.WriteAllText(path, "");

            Spreadsheet.WriteDataTableToSpreadsheet(path, Table("Counts", "a", "bb"));
            Assert.Equal(new[] { "Counts:1" }, SheetNames(path));
            // The header row holds the column names, and values are written as their text, so the
            // booleans read back as False and True.
            Assert.Equal(new[] { "Name,N,Ok", "a,1,False", "bb,2,True" }, Rows(path, "Counts"));

            // A second call on the same path keeps Counts and adds a sheet with the next SheetId.
            Spreadsheet.WriteDataTableToSpreadsheet(path, Table("More", "c"));
            Assert.Equal(new[] { "Counts:1", "More:2" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "c,1,False" }, Rows(path, "More"));

            // A sheet name already taken, or a folder that is missing, is reported.
            Assert.Throws<ArgumentException>(() => Spreadsheet.WriteDataTableToSpreadsheet(path, Table("More", "d")));
            // The failed call leaves the existing sheets as they were.
            Assert.Equal(new[] { "Counts:1", "More:2" }, SheetNames(path));
            Assert.Throws<DirectoryNotFoundException>(() => Spreadsheet.WriteDataTableToSpreadsheet(Path.Combine(dir, "no", "x.xlsx"), Table("T", "a")));
        }

        [Fact]
        public void WriteDataSetMakesOneSheetPerTable()
        {
            string path = Path.Combine(dir, "set.xlsx");
            DataSet ds = new DataSet();
            ds.Tables.Add(Table("A", "a"));
            ds.Tables.Add(Table("B", "b"));
            ds.Tables.Add(Table("C", "c"));

            // No file exists beforehand. Each table becomes one sheet, in DataSet order, numbered
            // from 1.
            Spreadsheet.WriteDataSetToSpreadsheet(path, ds);

            Assert.Equal(new[] { "A:1", "B:2", "C:3" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "b,1,False" }, Rows(path, "B"));
            Assert.Throws<DirectoryNotFoundException>(() => Spreadsheet.WriteDataSetToSpreadsheet(Path.Combine(dir, "no", "x.xlsx"), ds));
        }

        [Fact]
        public void ExportToOxmlCreatesOnceThenAddsSheets()
        {
            string path = Path.Combine(dir, "export.xlsx");
            // With true, a new workbook replaces the one that held Old. With false, the next sheet
            // is added to the existing file.
            Spreadsheet.ExportToOxml(path, true, Table("Old", "x"));
            Spreadsheet.ExportToOxml(path, true, Table("First", "a"));
            Spreadsheet.ExportToOxml(path, false, Table("Second", "bb"));

            Assert.Equal(new[] { "First:1", "Second:2" }, SheetNames(path));
            // Booleans are stored as 1 and 0.
            Assert.Equal(new[] { "Name,N,Ok", "bb,2,1" }, Rows(path, "Second"));
            // With false, a sheet name already in use throws, and the workbook is left unchanged.
            Assert.Throws<ArgumentException>(() => Spreadsheet.ExportToOxml(path, false, Table("Second", "c")));
            Assert.Equal(new[] { "First:1", "Second:2" }, SheetNames(path));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                // Row 1 is the first data row, and its cells carry their column types: text as
                // String, int as Number and bool as Boolean.
                Cell[] cells = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>().ElementAt(1).Elements<Cell>().ToArray();
                Assert.Equal("String,Number,Boolean", string.Join(",", cells.Select(c => c.DataType.Value)));
            }
        }

        [Fact]
        public void InsertTextPutsASharedStringInANewSheet()
        {
            string path = Path.Combine(dir, "text.xlsx");
            // The starting workbook holds one sheet, Data, with SheetId 1.
            Spreadsheet.ExportToOxml(path, true, Table("Data", "a"));

            // Each call adds a new sheet named after the next number, Sheet2 and then Sheet3. The
            // text is placed in it as a shared string.
            Spreadsheet.InsertText(path, "hello");
            Spreadsheet.InsertText(path, "hello");

            Assert.Equal(new[] { "Data:1", "Sheet2:2", "Sheet3:3" }, SheetNames(path));
            Assert.Equal(new[] { "hello" }, Rows(path, "Sheet3"));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                // Both calls stored the same text, and the table holds it once, so the second
                // sheet reuses the first entry.
                Assert.Single(doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>());
            }
        }
    }
}
