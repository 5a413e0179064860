/*
 * Jobs 18 and 19: workbooks saved by a spreadsheet program read into tables, and tables written
 * to workbooks, checked by opening the written file with the Open XML SDK.
 */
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
        private readonly string dir = TestFiles.NewDir();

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
                Sheet sheet = wb.Workbook.Descendants<Sheet>().Single(s => s.Name == sheetName);
                var ws = (WorksheetPart)wb.GetPartById(sheet.Id);
                return ws.Worksheet.Descendants<Row>().Where(r => r.HasChildren)
                    .Select(r => string.Join(",", r.Elements<Cell>().Select(c =>
                        c.DataType != null && c.DataType.Value == CellValues.SharedString
                            ? wb.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(c.CellValue.Text)).InnerText
                            : c.CellValue != null ? c.CellValue.Text : c.InnerText)))
                    .ToList();
            }
        }

        [Fact]
        public void ParseSpreadsheetReadsTheFirstRowAsColumnNames()
        {
            DataTable dt = null;
            Spreadsheet.ParseSpreadsheetToDatatable(TestFiles.Data("samples.xlsx"), ref dt);

            Assert.Equal("MetaData", dt.TableName);
            Assert.Equal(9, dt.Columns.Count);
            Assert.Equal("#SampleID", dt.Columns[0].ColumnName);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("GTGCCAGCMGCCGCGGTAA", dt.Rows[1]["LinkerPrimerSequence"]);
        }

        [Fact]
        public void ParseTagFileAddsEachSheetsName()
        {
            DataTable dt = null;
            Spreadsheet.ParseTagFileToDatatable(TestFiles.Data("tags.xlsx"), ref dt);

            Assert.Equal("SampleData", dt.TableName);
            Assert.Equal(new[] { "Id", "Name", "LibName", "Tag" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(new object[] { "1", "alpha", "LibA" }, dt.Rows[0].ItemArray.Take(3));
            Assert.Equal("gamma", dt.Rows[2]["Name"]);
            Assert.Equal("LibB", dt.Rows[2]["LibName"]);
        }

        [Fact]
        public void WriteDataTableCreatesTheFileThenAddsSheets()
        {
            string path = Path.Combine(dir, "out.xlsx");
            File.WriteAllText(path, "");

            Spreadsheet.WriteDataTableToSpreadsheet(path, Table("Counts", "a", "bb"));
            Assert.Equal(new[] { "Counts:1" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "a,1,False", "bb,2,True" }, Rows(path, "Counts"));

            Spreadsheet.WriteDataTableToSpreadsheet(path, Table("More", "c"));
            Assert.Equal(new[] { "Counts:1", "More:2" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "c,1,False" }, Rows(path, "More"));
        }

        [Fact]
        public void WriteDataSetMakesOneSheetPerTable()
        {
            string path = Path.Combine(dir, "set.xlsx");
            DataSet ds = new DataSet();
            ds.Tables.Add(Table("A", "a"));
            ds.Tables.Add(Table("B", "b"));
            ds.Tables.Add(Table("C", "c"));

            Spreadsheet.WriteDataSetToSpreadsheet(path, ds);

            Assert.Equal(new[] { "A:1", "B:2", "C:3" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "b,1,False" }, Rows(path, "B"));
        }

        [Fact]
        public void ExportToOxmlCreatesOnceThenAddsSheets()
        {
            string path = Path.Combine(dir, "export.xlsx");
            Spreadsheet.ExportToOxml(path, true, Table("Old", "x"));
            Spreadsheet.ExportToOxml(path, true, Table("First", "a"));
            Spreadsheet.ExportToOxml(path, false, Table("Second", "bb"));

            Assert.Equal(new[] { "First:1", "Second:2" }, SheetNames(path));
            Assert.Equal(new[] { "Name,N,Ok", "bb,2,True" }, Rows(path, "Second"));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Cell[] cells = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>().ElementAt(1).Elements<Cell>().ToArray();
                Assert.Equal("String,Number,Boolean", string.Join(",", cells.Select(c => c.DataType.Value)));
            }
        }

        [Fact]
        public void InsertTextPutsASharedStringInANewSheet()
        {
            string path = Path.Combine(dir, "text.xlsx");
            Spreadsheet.ExportToOxml(path, true, Table("Data", "a"));

            Spreadsheet.InsertText(path, "hello");
            Spreadsheet.InsertText(path, "hello");

            Assert.Equal(new[] { "Data:1", "Sheet2:2", "Sheet3:3" }, SheetNames(path));
            Assert.Equal(new[] { "hello" }, Rows(path, "Sheet3"));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Assert.Single(doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>());
            }
        }
    }
}
