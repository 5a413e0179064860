/*
 * Reads workbook sheets into string-typed DataTables and writes DataTables back into workbooks
 * through the Open XML SDK, keeping no state between calls. On the read side, both parsers walk
 * every worksheet part. Each takes the first stored row as column names and turns each later row
 * into a DataRow through GetCellValue, dropping rows that CheckRowData finds all-null; the tag
 * parser also records each row's sheet name in a LibName column. On the write side,
 * WriteDataTableToSpreadsheet and WriteDataSetToSpreadsheet first create the file or add a named
 * sheet, then reopen it in FillData, which looks the sheet up by name, so the sheet must exist
 * first. ExportToOxml builds a sheet in one pass, and InsertText puts one shared string into A1 of
 * a new sheet through the shared-string and cell helpers.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PribeVio
{
    /// <summary>
    /// Every method opens and closes its own package, so no document handle is shared between
    /// calls.
    /// </summary>
    public static class Spreadsheet
    {
        /// <summary>
        /// Open an Excel workbook and store the data in a datatable
        /// </summary>
        /// <param name="filename">The path of the Excel workbook</param>
        /// <param name="dt">The datatable</param>
        public static void ParseSpreadsheetToDatatable(string filename, ref DataTable dt)
        {
            // The caller's reference is replaced before the file is opened, so a failed open still
            // hands back an empty table named MetaData rather than the old one.
            dt = new DataTable("MetaData");
            try
            {
                // Opened read-only (false), so nothing is ever written back to the file.
                var doc = SpreadsheetDocument.Open(filename, false);
                var wbPart = doc.WorkbookPart;
                var worksheetparts = wbPart.WorksheetParts;
                // Every worksheet part feeds the same table: each sheet's first row adds its
                // columns after those already present, so a header name already in the table makes
                // Columns.Add throw DuplicateNameException, which neither catch clause handles.
                foreach (WorksheetPart wsp in worksheetparts)
                {
                    var ws = wsp.Worksheet;
                    var sheetData = ws.GetFirstChild<SheetData>();
                    IEnumerable<Row> rows = sheetData.Descendants<Row>();
                    // A sheet with no stored rows makes ElementAt(0) throw; header cells go
                    // through GetCellValue, which reads CellValue, so each header cell needs a
                    // value.
                    foreach (Cell cell in rows.ElementAt(0))
                    {
                        dt.Columns.Add(GetCellValue(doc, cell), typeof(string));
                    }
                    foreach (Row row in rows)
                    {
                        uint numrow = row.RowIndex;
                        // The header is skipped by its RowIndex rather than by position, so this
                        // relies on the header being stored as row 1.
                        if (numrow > 1)
                        {
                            DataRow tempRow = dt.NewRow();
                            // Each cell fills the column its reference names, so an empty cell that
                            // is not stored leaves its column DBNull; a cell with no reference goes
                            // by its order in the row. Descendants is re-enumerated on every pass,
                            // so a row of n cells costs about n squared steps.
                            for (int i = 1; i <= row.Descendants<Cell>().Count(); i++)
                            {
                                Cell thiscell = row.Descendants<Cell>().ElementAt(i - 1);
                                // Cells with no CellValue are left as DBNull, which is what
                                // CheckRowData treats as empty.
                                if (thiscell.CellValue != null)
                                {
                                    tempRow[thiscell.CellReference != null ? CellReferenceToIndex(thiscell) : i - 1] = GetCellValue(doc, thiscell);
                                }
                            }
                            // check if empty, if not add
                            if (CheckRowData(tempRow))
                            {
                                // Only rows holding at least one non-null value are kept, so fully
                                // blank rows between data rows are dropped.
                                dt.Rows.Add(tempRow);
                            }
                        }
                    }
                }
                doc.Close();
            }
            catch (System.IO.IOException ex)
            {
                // Only this HResult produces the message that the file is open in another process;
                // any other IOException is passed on to the caller.
                if (ex.HResult == -2147024864)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("{0} {1}is opened by another process.  {1}Please close that process and try again", filename, Environment.NewLine));
                }
                else
                {
                    throw;
                }
            }
            catch (OpenXmlPackageException ex)
            {
                // A file the SDK cannot read as a package is reported with the SDK's own message
                // in a warning box; dt is then the empty table made at the top.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Read the tag file adding a column for the library/sheet name
        /// </summary>
        /// <param name="filename">The path of the Excel Tag Workbook</param>
        /// <param name="dt">A datatable with the data</param>
        public static void ParseTagFileToDatatable(string filename, ref DataTable dt)
        {
            // Replaced at once, as in the MetaData parser, so the caller's old table is dropped
            // even when the file cannot be opened.
            dt = new DataTable("SampleData");
            List<string> sampleLibNames = new List<string>();
            try
            {
                var doc = SpreadsheetDocument.Open(filename, false);
                var wbPart = doc.WorkbookPart;
                var worksheetparts = wbPart.WorksheetParts;
                var allSheetNames = doc.WorkbookPart.Workbook.Descendants<Sheet>();
                // Sheet names are taken in workbook order from the Sheet elements, and the i-th
                // listed sheet's part is found through its relationship id.
                foreach (var sheetName in allSheetNames)
                {
                    sampleLibNames.Add(sheetName.Name);
                }

                // A counted loop lets i index sampleLibNames; Count and ElementAt re-enumerate
                // WorksheetParts on every pass.
                for(int i = 0; i < worksheetparts.Count(); i++)
                {
                    var wsp = (WorksheetPart)wbPart.GetPartById(allSheetNames.ElementAt(i).Id);
                    var ws = wsp.Worksheet;
                    var sheetData = ws.GetFirstChild<SheetData>();
                    IEnumerable<Row> rows = sheetData.Descendants<Row>();
                    List<string> sheetColumns = new List<string>();
                    foreach (Cell cell in rows.ElementAt(0))
                    {
                        string columnName = GetCellValue(doc, cell);
                        sheetColumns.Add(columnName);
                        // Columns are merged by name across sheets: a header an earlier sheet
                        // already added is reused rather than added again, so sheets sharing
                        // headers share columns.
                        if (!dt.Columns.Contains(columnName))
                        {
                            dt.Columns.Add(columnName, typeof(string));
                        }
                    }
                    // LibName is added once, right after the first sheet's headers. With
                    // first-sheet headers Id and Name, LibName sits at index 2, and a new header
                    // Date from a later sheet goes to index 3.
                    if (!dt.Columns.Contains("LibName"))
                    {
                        dt.Columns.Add("LibName", typeof(string));
                    }

                    foreach (Row row in rows)
                    {
                        uint numrow = row.RowIndex;
                        if (numrow > 1)
                        {
                            DataRow tempRow = dt.NewRow();
                            // Each cell's position is found as in the MetaData parser and fills the
                            // column named by this sheet's header at that position.
                            for (int j = 1; j <= row.Descendants<Cell>().Count(); j++)
                            {
                                Cell thiscell = row.Descendants<Cell>().ElementAt(j - 1);
                                if (thiscell.CellValue != null)
                                {
                                    tempRow[sheetColumns[thiscell.CellReference != null ? CellReferenceToIndex(thiscell) : j - 1]] = GetCellValue(doc, thiscell);
                                }
                            }
                            // The row is tagged with its sheet's name before the emptiness check
                            // runs.
                            tempRow["LibName"] = sampleLibNames[i];
                            // check if empty, if not add
                            if (CheckRowData(tempRow))
                            {
                                dt.Rows.Add(tempRow);
                            }
                        }
                    }
                }
                doc.Close();
            }
            catch (System.IO.IOException ex)
            {
                // Same handling as the MetaData parser: only this HResult shows the message, and
                // any other IOException is passed on.
                if (ex.HResult == -2147024864)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("{0} {1}is opened by another process.  {1}Please close that process and try again", filename, Environment.NewLine));
                }
                else
                {
                    throw;
                }
            }
            catch (OpenXmlPackageException ex)
            {
                // The SDK's message is shown as a warning, and dt holds whatever was read before
                // the failure.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Check empty rows
        /// </summary>
        /// <param name="tempRow">The row to check</param>
        /// <returns>True if not empty, false if empty</returns>
        private static bool CheckRowData(DataRow tempRow)
        {
            // Scans ItemArray and stops at the first value that is not DBNull. A row with no
            // columns returns false, and an empty string counts as data, since only DBNull is
            // treated as empty.
            bool breturn = false;
            foreach (var item in tempRow.ItemArray)
            {
                if (item != System.DBNull.Value)
                {
                    breturn = true;
                    break;
                }
            }
            return breturn;
        }

        /// <summary>
        /// Returns the cell's stored text. For a shared-string cell, that text is an index into the
        /// shared string table, so a stored 3 returns the text of the fourth item. Number and
        /// boolean cells come back as their raw stored text, and a cell with no CellValue throws,
        /// which is why the row loops test CellValue first.
        /// </summary>
        private static string GetCellValue(SpreadsheetDocument document, Cell cell)
        {
            //Retrieve a reference to the shared string table part.
            SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
            string value = cell.CellValue.InnerXml;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // ChildElements is indexed directly, so the stored index must be below the table's
                // item count or the lookup throws.
                return stringTablePart.SharedStringTable.ChildElements[int.Parse(value)].InnerText;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Turns the letter prefix of a cell reference into a zero-based column number. For AB12, A
        /// gives (-1+1)*26+0 = 0, B gives (0+1)*26+1 = 27, and the digit 1 returns 27; C5 gives 2.
        /// </summary>
        private static int CellReferenceToIndex(Cell cell)
        {
            int cellPosition = -1;
            string letter = cell.CellReference.ToString().ToUpper();
            foreach (char c in letter)
            {
                if (System.Char.IsLetter(c))
                {
                    int value = c - 'A';
                    cellPosition = (cellPosition + 1) * 26 + value;
                }
                else
                {
                    // The first non-letter ends the scan, so the row digits never change the
                    // result.
                    return cellPosition;
                }
            }
            return cellPosition;
        }

        /// <summary>
        /// Is not perfect but works. Writes the datatable to the workbook, where each sheet is the table name.  
        /// </summary>
        /// <param name="filepath">The path of the Excel Tag Workbook</param>
        /// <param name="dt">The datatable </param>
        public static void WriteDataTableToSpreadsheet(string filepath, DataTable dt)
        {
            // When the file already exists, the table is added as another sheet. A zero-length
            // file is deleted and treated as absent, so CreateSpreadSheet builds it fresh.
            bool SpreadsheetExists = System.IO.File.Exists(filepath);
            if (SpreadsheetExists)
            {
                System.IO.FileInfo f = new System.IO.FileInfo(filepath);
                if (f.Length == 0)
                {
                    SpreadsheetExists = false;
                    f.Delete();
                }
            }

            try
            {
                // On both paths the sheet is created under dt.TableName before FillData runs,
                // because FillData finds the sheet by that name and returns without writing if it
                // is missing.
                if (SpreadsheetExists)
                {
                    AddANewSheetToAnExistingSpreadsheet(filepath, dt.TableName);
                    FillData(filepath, dt.TableName, dt);
                }
                else
                {
                    CreateSpreadSheet(filepath, dt.TableName);
                    FillData(filepath, dt.TableName, dt);
                }

            }
            catch (Exception ex)
            {
                // Any exception is passed on, so callers learn that the workbook was not written.
                string message = ex.Message;
                throw;
            }

        }

        /// <summary>
        /// Will write a dataset to a spreadsheet, each table is a sheet.
        /// </summary>
        /// <param name="filepath">Path of the data to fill</param>
        /// <param name="ds">The data (it contains tables which are sheets)</param>
        public static void WriteDataSetToSpreadsheet(string filepath, DataSet ds)
        {
            // Same existence test as WriteDataTableToSpreadsheet: an empty file is deleted so the
            // first table creates the workbook.
            bool SpreadsheetExists = System.IO.File.Exists(filepath);
            if (SpreadsheetExists)
            {
                System.IO.FileInfo f = new System.IO.FileInfo(filepath);
                if (f.Length == 0)
                {
                    SpreadsheetExists = false;
                    f.Delete();
                }
            }

            try
            {
                // After the first table creates the file, the flag is set so every later table
                // becomes another sheet. For tables A, B and C on a missing file, A creates the
                // workbook, and B and C are added with sheet ids 2 and 3.
                foreach (DataTable dt in ds.Tables)
                {
                    if (SpreadsheetExists)
                    {
                        AddANewSheetToAnExistingSpreadsheet(filepath, dt.TableName);
                        FillData(filepath, dt.TableName, dt);
                    }
                    else
                    {
                        CreateSpreadSheet(filepath, dt.TableName);
                        FillData(filepath, dt.TableName, dt);
                        SpreadsheetExists = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // As above, an exception ends the loop and is passed on to the caller.
                string message = ex.Message;
                throw;
            }

        }

        /// <summary>
        /// Create a new Excel spreadsheet
        /// </summary>
        /// <param name="filePath">The path of the new Excel sheet</param>
        /// <param name="sheetName">The name of the first sheet</param>
        private static void CreateSpreadSheet(string filePath, string sheetName)
        {
            // A relative path is resolved against the working directory, as the existence check
            // and FillData resolve it. Disposing the package at the end of the using block writes
            // it to disk.
            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Create(System.IO.Path.GetFullPath(filePath), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document.
                spreadsheet.AddWorkbookPart();
                spreadsheet.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                // Add a WorksheetPart to the WorkbookPart.
                spreadsheet.WorkbookPart.AddNewPart<WorksheetPart>();
                spreadsheet.WorkbookPart.WorksheetParts.First().Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                spreadsheet.WorkbookPart.WorksheetParts.First().Worksheet.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.SheetData());
                // Worksheet.First() is the SheetData appended just before, so the empty Row goes
                // inside it, and FillData later appends its rows after this one.
                spreadsheet.WorkbookPart.WorksheetParts.First().Worksheet.First().AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Row());
                spreadsheet.WorkbookPart.WorksheetParts.First().Worksheet.Save();

                // Add Sheets to the Workbook.
                spreadsheet.WorkbookPart.Workbook.AppendChild<DocumentFormat.OpenXml.Spreadsheet.Sheets>(new DocumentFormat.OpenXml.Spreadsheet.Sheets());
                // The Sheet ties the name to the worksheet part through its relationship id;
                // SheetId is fixed at 1 since this is the workbook's only sheet.
                spreadsheet.WorkbookPart.Workbook.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Sheets>().AppendChild<DocumentFormat.OpenXml.Spreadsheet.Sheet>(new DocumentFormat.OpenXml.Spreadsheet.Sheet()
                {
                    Id = spreadsheet.WorkbookPart.GetIdOfPart(spreadsheet.WorkbookPart.WorksheetParts.First()),
                    SheetId = 1,
                    Name = sheetName
                });
                spreadsheet.WorkbookPart.Workbook.Save();
            }
        }


        /// <summary>
        /// Create a new Excel spreadsheet
        /// </summary>
        /// <param name="filepath">The path of the new Excel spreadsheet</param>
        /// <param name="dt">A datatable</param>
        private static void CreateNewSpreadsheet(string filepath, DataTable dt)
        {

            try
            {
                // create a spreadsheet doc
                SpreadsheetDocument document = SpreadsheetDocument.Create(filepath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);

                // add a new workbook part
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // add a new work sheet part to fill with the test data
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new DocumentFormat.OpenXml.OpenXmlElement[] { new SheetData() });

                // Add Sheets to the Workbook.
                Sheets sheets = document.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());
                // The sheet takes dt.TableName as its name, and its Id is the relationship id of
                // the worksheet part added above.
                Sheet sheet1 = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = dt.TableName };
                sheets.Append(new OpenXmlElement[] { sheet1 });

                // write sheet data
                SheetData sheetData1;
                Row row;
                // A Sheet element made just above has no children, so the else branch runs,
                // building a new SheetData and a row with RowIndex 1.
                if (sheet1.HasChildren == true)
                {
                    sheetData1 = sheet1.GetFirstChild<SheetData>();
                    row = sheetData1.Elements<Row>().FirstOrDefault(r => r.RowIndex == 1);
                }
                else
                {
                    sheetData1 = new SheetData();
                    row = new Row() { RowIndex = 1 };
                }

                sheetData1.Append(new OpenXmlElement[] { row });
                // numcol1 is the insert position within the current row; each cell goes one past
                // the last, so InsertAt works as an append here.
                uint numcol1 = 0;
                uint numrow1 = 0;

                // Column name
                foreach (DataColumn col in dt.Columns)
                {
                    Cell _cell1 = new Cell() { DataType = CellValues.String, CellValue = new CellValue(col.ColumnName) };
                    row.InsertAt(_cell1, (int)numcol1);
                    numcol1 += 1;
                }

                // numrow1 is 1 after the header row, so the first data row gets RowIndex 1 and
                // each later row one more.
                numrow1 += 1;

                // values
                foreach (DataRow _row in dt.Rows)
                {
                    numcol1 = 0;
                    Row row1 = new Row() { RowIndex = numrow1 };
                    sheetData1.Append(new OpenXmlElement[] { row1 });
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Every value is written as a string cell from ToString, so DBNull becomes
                        // an empty string and numbers are stored as text.
                        Cell _cell1 = new Cell() { DataType = CellValues.String, CellValue = new CellValue(_row[col.ColumnName].ToString()) };
                        row1.InsertAt(_cell1, (int)numcol1);
                        numcol1 += 1;
                    }
                    numrow1 += 1;
                }

                //save all the changes
                worksheetPart.Worksheet.Save();
                workbookPart.Workbook.Save();
                document.Close();
            }
            catch (Exception ex)
            {
                // Failures are caught, and the message is kept only in this local.
                string message = ex.Message;
            }
        }

        /// <summary>
        /// Append a new sheet to the current sheet
        /// </summary>
        /// <param name="filepath">The path of the Excel spreadsheet</param>
        /// <param name="sheetName">The name of the sheet to add</param>
        private static void AddANewSheetToAnExistingSpreadsheet(string filepath, string sheetName)
        {
            try
            {
                // Opened editable. No explicit Save is called; the new part and Sheet entry are
                // written when the package is closed.
                using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(filepath, true))
                {
                    // Sheet names must be unique, so a name already in the workbook is refused
                    // before anything is added.
                    if (spreadsheet.WorkbookPart.Workbook.Descendants<Sheet>().Any(s => s.Name == sheetName))
                    {
                        throw new ArgumentException("The workbook already has a sheet named " + sheetName);
                    }
                    // add a new work sheet part to fill with the test data
                    WorksheetPart worksheetPart = spreadsheet.WorkbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new Worksheet(new DocumentFormat.OpenXml.OpenXmlElement[] { new SheetData() });

                    // Add Sheets to the Workbook.
                    Sheets sheets = spreadsheet.WorkbookPart.Workbook.GetFirstChild<Sheets>();

                    // Get a unique ID for the new sheet.
                    string relationshipId = spreadsheet.WorkbookPart.GetIdOfPart(worksheetPart);
                    uint sheetId = 1;
                    if (sheets.Elements<Sheet>().Count() > 0)
                    {
                        // The new id is one past the largest existing SheetId, not the sheet
                        // count, so gaps are skipped: ids 1 and 3 give 4.
                        sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }

                    // Append the new worksheet and associate it with the workbook.
                    Sheet sheet1 = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = sheetName };
                    sheets.Append(new OpenXmlElement[] { sheet1 });
                    spreadsheet.Close();
                }
            }
            catch (Exception ex)
            {
                // Passed on, so the caller does not go on to fill a sheet that was never added.
                string message = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Create a new Excel spreadsheet and datatable to document.  The datatable is a dataview in the analysis. This works but if I am exporting from a grid, the recreation onf the grid is stupid..
        /// </summary>
        /// <param name="filepath">The path of the new Excel spreadsheet</param>
        /// <param name="firstTime">If this is the first time, create a new spreadsheet. If not add a new sheet</param>
        /// <param name="dt">The datatable to writ to the spreadsheet</param>
        public static void ExportToOxml(string filepath, bool firstTime, DataTable dt)
        {
            // On the first call any existing file is deleted so Create starts from nothing. Later
            // calls reopen the file and add a sheet, so the caller passes true once before any
            // false.
            if (firstTime)
            {
                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }

            }
            // Starts at 1 for a new workbook; the reopen branch replaces it with one past the
            // largest existing SheetId.
            uint sheetid = 1;
            if (firstTime)
            {
                SpreadsheetDocument document = SpreadsheetDocument.Create(filepath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData_ = new SheetData();
                worksheetPart.Worksheet = new Worksheet(new OpenXmlElement[] { sheetData_ });

                Sheets sheets = document.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());
                Sheet sheet = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = sheetid,
                    Name = dt.TableName
                };
                sheets.Append(new OpenXmlElement[] { sheet });

                Row headerRow = new Row();

                // The header row holds the column names as string cells in column order and goes
                // in before any data row.
                foreach (DataColumn column in dt.Columns)
                {
                    Cell cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(column.ColumnName);
                    headerRow.AppendChild(cell);
                }

                sheetData_.AppendChild(headerRow);
                foreach (DataRow dsrow in dt.Rows)
                {
                    Row newRow = new Row();
                    foreach (DataColumn col in dt.Columns)
                    {
                        Cell cell = new Cell();
                        // The cell type is chosen from the column's CLR type name: String gives a
                        // string cell, Boolean a boolean cell, and every other type a number cell.
                        // An Int32 column holding 5 gives a number cell with text 5.
                        if (col.DataType.Name == "String")
                        {
                            cell.DataType = CellValues.String;
                        }
                        else if (col.DataType.Name == "Boolean")
                        {
                            cell.DataType = CellValues.Boolean;
                        }
                        else
                        {
                            cell.DataType = CellValues.Number;
                        }

                        // The text comes from the value's ToString in the current culture; DBNull
                        // gives an empty string, and a Boolean is written as 1 or 0.
                        cell.CellValue = new CellValue(dsrow[col] is bool ? ((bool)dsrow[col] ? "1" : "0") : dsrow[col].ToString());
                        newRow.AppendChild(cell);
                    }

                    sheetData_.AppendChild(newRow);
                }

                workbookPart.Workbook.Save();
                // Closing the document writes the package to disk.
                document.Close();
            }
            else
            {
                SpreadsheetDocument document = SpreadsheetDocument.Open(filepath, true);
                WorkbookPart workbookPart = document.WorkbookPart;
                // A workbook part with no Workbook element gets a fresh one before a sheet is
                // added to it.
                if (workbookPart.Workbook == null)
                {
                    workbookPart.Workbook = new Workbook();
                }
                // As in AddANewSheetToAnExistingSpreadsheet, a sheet name already in the workbook
                // is refused before anything is added.
                if (workbookPart.Workbook.Descendants<Sheet>().Any(s => s.Name == dt.TableName))
                {
                    document.Dispose();
                    throw new ArgumentException("The workbook already has a sheet named " + dt.TableName);
                }
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData_ = new SheetData();
                worksheetPart.Worksheet = new Worksheet(new OpenXmlElement[] { sheetData_ });

                // Workbook.Sheets is the existing Sheets element, so this path needs one to be
                // present.
                Sheets sheets = document.WorkbookPart.Workbook.Sheets;

                if (sheets.Elements<Sheet>().Any())
                {
                    // Get the Sheet Id of the last item in the collection, append 1 to it.
                    sheetid = sheets.Elements<Sheet>().Max(s => s.SheetId.Value) + 1;
                }
                else
                {
                    // This is the first sheet in the workbook.
                    sheetid = 1;
                }

                Sheet sheet = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = sheetid,
                    Name = dt.TableName
                };
                // The sheet takes dt.TableName as given, as in the first-call branch.
                sheets.Append(new OpenXmlElement[] { sheet });
                Row headerRow = new Row();

                foreach (DataColumn column in dt.Columns)
                {
                    Cell cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(column.ColumnName);
                    headerRow.AppendChild(cell);
                }

                sheetData_.AppendChild(headerRow);

                foreach (DataRow dsrow in dt.Rows)
                {
                    Row newRow = new Row();
                    foreach (DataColumn col in dt.Columns)
                    {
                        Cell cell = new Cell();

                        // Same type mapping as the first-call branch; the two branches differ only
                        // in how the document and sheet id are obtained.
                        if (col.DataType.Name == "String")
                        {
                            cell.DataType = CellValues.String;
                        }
                        else if (col.DataType.Name == "Boolean")
                        {
                            cell.DataType = CellValues.Boolean;
                        }
                        else
                        {
                            cell.DataType = CellValues.Number;
                        }

                        cell.CellValue = new CellValue(dsrow[col] is bool ? ((bool)dsrow[col] ? "1" : "0") : dsrow[col].ToString());
                        newRow.AppendChild(cell);
                    }

                    sheetData_.AppendChild(newRow);
                }

                workbookPart.Workbook.Save();
                document.Close();
            }
        }

        /// <summary>
        /// Fills a spreadsheet sheeet with a datatable. Where the first row is the column name
        /// </summary>
        /// <param name="path">The path of the Excel Spreadsheet</param>
        /// <param name="sheetName">The name of the sheet to fill</param>
        /// <param name="dt">The data to fill the sheet</param>
        private static void FillData(string path, string sheetName, DataTable dt)
        {
            // Open a SpreadsheetDocument based on a filepath.
            using (SpreadsheetDocument myDoc = SpreadsheetDocument.Open(path, true))
            {
                // Assign a reference to the existing worksheet. 
                var sheets = myDoc.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => (string)s.Name == sheetName);

                // A missing sheet ends the call with nothing written and no error raised.
                if (sheets.Count() == 0)
                {
                    //The specified worksheet does not exist.  
                    return;
                }

                // The Sheet's Id is the relationship id of its worksheet part, which GetPartById
                // resolves back to that part.
                WorksheetPart wsPart = (WorksheetPart)(myDoc.WorkbookPart.GetPartById(sheets.First().Id));
                Worksheet ws = wsPart.Worksheet;
                // New rows are appended after whatever rows this SheetData already holds.
                SheetData shdata = ws.GetFirstChild<SheetData>();

                // Spans gives the row's column range from 1 to the column count; three columns
                // give 1:3.
                Row r1 = new Row() { RowIndex = 1, Spans = new ListValue<StringValue>() { InnerText = "1:" + dt.Columns.Count.ToString() } };
                foreach (DataColumn dc in dt.Columns)
                {
                    //  Cell position - Get Column from Ordinal
                    string p1 = GetExcelColumnName((uint)(dc.Ordinal + 1)) + "1";
                    Cell c1 = new Cell()
                    {
                        CellReference = p1,
                        DataType = CellValues.InlineString,
                        InlineString = new InlineString() { Text = new DocumentFormat.OpenXml.Spreadsheet.Text(dc.ColumnName) }
                    };
                    r1.Append(c1);
                }
                shdata.Append(r1);

                // Data starts at row 2 because the header is row 1. i supplies both RowIndex and
                // the digits of each reference, so the third DataRow becomes row 4 with cells A4,
                // B4 and so on.
                uint i = 2; // row index - also set to the row index of the excel.  
                foreach (DataRow dr in dt.Rows)
                {
                    Row r = new Row() { RowIndex = i, Spans = new ListValue<StringValue>() { InnerText = "1:" + dt.Columns.Count.ToString() } };

                    //  Fill data
                    foreach (DataColumn dc in dt.Columns)
                    {
                        string p = GetExcelColumnName((uint)(dc.Ordinal + 1)) + i.ToString();
                        Cell c = new Cell()
                        {
                            CellReference = p,
                            DataType = CellValues.InlineString,
                            InlineString = new InlineString() { Text = new DocumentFormat.OpenXml.Spreadsheet.Text(dr[dc.ColumnName].ToString()) }
                        };
                        r.Append(c);
                    }
                    shdata.Append(r);
                    i++;
                }

                //  Save
                ws.Save();
            }
        }

        /// <summary>
        /// Insert a cell into the required position
        /// </summary>
        /// <param name="rowIndex">Index of the row where the cell should be</param>
        /// <param name="columnIndex">Index of the column where the cell should be</param>
        /// <param name="worksheet">Work sheet</param>
        /// <returns>The newly inserted cell.
        /// Or, null if the column, row or worksheet is not found
        /// </returns>
        private static Cell InsertCell(uint rowIndex, uint columnIndex, Sheet worksheet)
        {
            Row row = null;

            try
            {
                SheetData sheetData;
                if (worksheet.HasChildren == true)
                {
                    sheetData = worksheet.GetFirstChild<SheetData>();
                    row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
                }
                else
                {
                    sheetData = new SheetData();
                }

                if (row == null)
                {
                    row = new Row() { RowIndex = rowIndex };
                    sheetData.Append(row);
                }

                // columnIndex is one-based for GetExcelColumnName, so column 3 in row 5 gives C5.
                string columnName = GetExcelColumnName(columnIndex);
                string cellReference = columnName + rowIndex;

                // CellReference.Value is read on every existing cell, so each cell in the row must
                // carry a reference.
                Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == cellReference);
                if (cell == null)
                {
                    cell = new Cell() { CellReference = cellReference };
                    // When the row holds fewer cells than columnIndex, the new cell is appended;
                    // otherwise it goes in at position columnIndex among the row's children.
                    if (row.ChildElements.Count < columnIndex)
                    {
                        row.AppendChild(cell);
                    }
                    else
                    {
                        row.InsertAt(cell, (int)columnIndex);
                    }
                }

                return cell;
            }
            catch (Exception e)
            {
                string message = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Get the Excel column name from int.  Basically 1 = A, 2 = .. 27 = AA 
        /// </summary>
        /// <param name="columnNumber">The int</param>
        /// <returns>The column letters</returns>
        /// <remarks>https://stackoverflow.com/questions/14652754/check-if-a-cell-exists-in-excel-using-openxml</remarks>
        private static string GetExcelColumnName(uint columnNumber)
        {
            uint dividend = columnNumber;
            string columnName = String.Empty;
            while (dividend > 0)
            {
                uint modulo = (dividend - 1) % 26;
                // 65 is the character code of A, and each letter goes in front, since the lowest
                // digit is found first.
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Writes the text as a shared string into cell A1 of a new worksheet
        /// </summary>
        /// <param name="docName">The path of the Excel spreadsheet</param>
        /// <param name="text">The text to insert</param>
        public static void InsertText(string docName, string text)
        {
            // Opened editable; the package is written when the using block disposes it.
            using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(docName, true))
            {
                // Get the SharedStringTablePart. If it does not exist, create a new one.
                SharedStringTablePart shareStringPart;
                // An existing shared string part is reused so the index refers to the workbook's
                // single table.
                if (spreadSheet.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Count() > 0)
                {
                    shareStringPart = spreadSheet.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First();
                }
                else
                {
                    shareStringPart = spreadSheet.WorkbookPart.AddNewPart<SharedStringTablePart>();
                }

                // Insert the text into the SharedStringTablePart.
                int index = InsertSharedStringItem(text, shareStringPart);

                // Insert a new worksheet.
                var worksheetPart = InsertWorksheet(spreadSheet.WorkbookPart);

                // Insert cell A1 into the new worksheet.
                Cell cell = InsertCellInWorksheet("A", 1, worksheetPart);

                // Set the value of cell A1.
                cell.CellValue = new CellValue(index.ToString());
                // A SharedString cell stores the index, not the text; GetCellValue turns such an
                // index back into text through the table.
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                // Save the new worksheet.
                worksheetPart.Worksheet.Save();
            }
        }

        /// <summary>
        /// Given text and a SharedStringTablePart, creates a SharedStringItem with the specified text 
        /// and inserts it into the SharedStringTablePart. If the item already exists, returns its index.
        /// </summary>
        private static int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
        {
            // If the part does not contain a SharedStringTable, create one.
            if (shareStringPart.SharedStringTable == null)
            {
                // A newly added part has no table yet, so one is made here before the scan.
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            // i counts items as they are scanned, so it ends as the position of a match or as the
            // item count when none matches.
            int i = 0;

            // Iterate through the items in the SharedStringTable. If the text already exists, return its index.
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                // Compares the whole InnerText, so an item split into rich-text runs matches when
                // its runs join to the same text.
                if (item.InnerText == text)
                {
                    return i;
                }

                i++;
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new DocumentFormat.OpenXml.Spreadsheet.Text(text)));

            shareStringPart.SharedStringTable.Save();

            // After the scan, i equals the item count, which is the index of the item just
            // appended. With items a and b, adding c returns 2, while adding b returns 1 and
            // appends nothing.
            return i;
        }

        /// <summary>
        /// Given a column name, a row index, and a WorksheetPart, inserts a cell into the worksheet. 
        /// If the cell already exists, returns it. 
        /// </summary>
        private static Cell InsertCellInWorksheet(string columnName, uint rowIndex, WorksheetPart worksheetPart)
        {
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex;

            // If the worksheet does not contain a row with the specified row index, insert one.
            Row row;
            // Rows are matched by RowIndex; a missing row is appended at the end of SheetData
            // rather than placed in row order.
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
            {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else
            {
                row = new Row() { RowIndex = rowIndex };
                sheetData.Append(row);
            }

            // If there is not a cell with the specified column name, insert one.  
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == columnName + rowIndex).Count() > 0)
            {
                // An existing cell with this reference is returned as is, so repeated calls for A1
                // give the same cell.
                return row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }
            else
            {
                // Cells must be in sequential order according to CellReference. Determine where to insert the new cell.
                Cell refCell = null;
                foreach (Cell cell in row.Elements<Cell>())
                {
                    // Only references of equal length are compared, since text order puts AA1
                    // before B1. For a row with B1 and D1, inserting C1 finds D1 greater and goes
                    // in before it.
                    if (cell.CellReference.Value.Length == cellReference.Length)
                    {
                        if (string.Compare(cell.CellReference.Value, cellReference, true) > 0)
                        {
                            refCell = cell;
                            break;
                        }
                    }
                }

                Cell newCell = new Cell() { CellReference = cellReference };
                // When no later cell of equal length exists, refCell stays null and InsertBefore
                // appends the cell at the end of the row.
                row.InsertBefore(newCell, refCell);

                // The worksheet is saved each time a new cell is inserted.
                worksheet.Save();
                return newCell;
            }
        }

        /// <summary>
        /// Given a WorkbookPart, inserts a new worksheet.
        /// </summary>
        private static WorksheetPart InsertWorksheet(WorkbookPart workbookPart)
        {
            WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            // The new part gets an empty SheetData and is saved before the workbook entry that
            // names it is made.
            newWorksheetPart.Worksheet = new Worksheet(new DocumentFormat.OpenXml.OpenXmlElement[] { new SheetData() });
            newWorksheetPart.Worksheet.Save();

            // Requires the workbook to already hold a Sheets element.
            Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
            string relationshipId = workbookPart.GetIdOfPart(newWorksheetPart);

            // Get a unique ID for the new worksheet.
            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Count() > 0)
            {
                // Ids go one past the current maximum: with ids 1 and 2, the new sheet gets id 3
                // and the name Sheet3.
                sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            string sheetName = "Sheet" + sheetId;

            // Append the new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = sheetName };
            sheets.Append(new OpenXmlElement[] { sheet });
            // Saving the workbook writes the Sheet entry that links the name to the new part.
            workbookPart.Workbook.Save();

            return newWorksheetPart;
        }


        /// <summary>
        /// Joins every digit in the string, wherever it stands, and parses the result: B12 gives 12
        /// and A1B2 also gives 12. A string with no digits makes int.Parse throw FormatException,
        /// and more digits than an int holds throw OverflowException.
        /// </summary>
        private static int GetIntFromString(string inStr)
        {
            string outStr = string.Empty;
            for (int i = 0; i < inStr.Length; i++)
            {
                if (char.IsDigit(inStr[i]))
                {
                    outStr += inStr[i];
                }
            }
            return int.Parse(outStr);
        }
    }
}
