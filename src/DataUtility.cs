/*
 * Loads sequencing files and delimited text into ADO.NET DataTables, then filters, sums, checks,
 * reshapes and prints them. The FASTA and quality parsers collect body lines in a StringBuilder
 * and write out the pending record each time a '>' header arrives, with one more write-out after
 * end of stream. The FASTQ parsers instead read a fixed four-line record whenever a line starts
 * with '@'. The tab and delimiter parsers split each line and assign values to columns by
 * position. The output helpers either write tab-separated files or draw box-character tables, with
 * each column as wide as its widest cell. Every method is static and independent: it shares no
 * state and works only on the table, list or file path it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;

namespace PribeVio
{
    public static class DataUtility
    {
        /// <summary>
        /// Select applies a DataTable filter expression; an empty string returns every row. The
        /// matching rows are grouped by their groupField value, and the groups are counted, so the
        /// result is the number of distinct values and not the number of rows. Example: matching
        /// rows with groupField values A, A, B give 2.
        /// </summary>
        public static int GetDataTableCount(DataTable dt, string groupField, string criteria)
        {
            int count = dt.Select(criteria)
                .GroupBy(x => x[groupField])
                .Count();

            return count;
        }

        /// <summary>
        /// Unlike the grouped overload, this counts every matching row, so the rows A, A, B give 3.
        /// </summary>
        public static int GetDataTableCount(DataTable dt, string criteria)
        {
            int count = dt.Select(criteria).Count();

            return count;
        }

        /// <summary>
        /// Each cell's text is parsed as Int32 when numType is exactly "int" and as float for any
        /// other numType. Cells that fail to parse are skipped silently; DBNull becomes an empty
        /// string and is skipped too. The result is a boxed int or a boxed float, so the caller
        /// must cast it back to the type that numType selected. Example: "3", "x", "4" with "int"
        /// give 7.
        /// </summary>
        public static object GetDataTableSum(DataTable dt, string colName, string numType)
        {
            int intSum = 0;
            int val;
            float floatSum = 0.0F;
            float vel;
            string temp = "";
            // IndexOf returns -1 for a name that is not in the table, and the first row's
            // ItemArray lookup then throws IndexOutOfRangeException.
            int colIndex = dt.Columns.IndexOf(colName);

            foreach (DataRow row in dt.Rows)
            {
                temp = row.ItemArray[colIndex].ToString();
                if (numType == "int")
                {
                    if (Int32.TryParse(temp, out val))
                    {
                        intSum = intSum + val;
                    }
                }
                else
                {
                    if (float.TryParse(temp, out vel))
                    {
                        floatSum = floatSum + vel;
                    }
                }
            }

            // The return type is chosen by the same numType test used in the loop, so a boxed int
            // is returned only for "int".
            if (numType == "int")
            {
                return intSum;
            }

            return floatSum;
        }

        /// <summary>
        /// Same summation as the name-based overload, but the column is given by position; colIndex
        /// must be from 0 to Columns.Count - 1.
        /// </summary>
        public static object GetDataTableSum(DataTable dt, int colIndex, string numType)
        {
            int intSum = 0;
            int val;
            float floatSum = 0.0F;
            float vel;
            string temp = "";

            foreach (DataRow row in dt.Rows)
            {
                temp = row.ItemArray[colIndex].ToString();
                if (numType == "int")
                {
                    if (Int32.TryParse(temp, out val))
                    {
                        intSum = intSum + val;
                    }
                }
                else
                {
                    if (float.TryParse(temp, out vel))
                    {
                        floatSum = floatSum + vel;
                    }
                }
            }

            if (numType == "int")
            {
                return intSum;
            }

            return floatSum;
        }

        /// <summary>
        /// Sums every int-parseable cell from startColumn through the last column, in rows whose
        /// string field equals value exactly (case-sensitive). Example: with startColumn 1, a
        /// matching row ("S1", "2", "3", "n/a") adds 5. Field&lt;string&gt; throws
        /// InvalidCastException if the field column does not hold strings.
        /// </summary>
        public static int GetDataTableSum(DataTable dt, string field, string value, int startColumn)
        {
            int sum = 0;
            int val;
            string temp = "";

            foreach (DataRow row in dt.Rows)
            {
                if (row.Field<string>(field) == value)
                {
                    for (int i = startColumn; i < row.ItemArray.Length; i++)
                    {
                        temp = row.ItemArray[i].ToString();
                        if (Int32.TryParse(temp, out val))
                        {
                            sum = sum + val;
                        }
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Re-runs the Select for each column and always reads the first matching row, so this is
        /// the int total of one row's columns from startCol onward. If no row matches,
        /// FirstOrDefault is null and the call throws NullReferenceException. Field&lt;int&gt;
        /// needs every summed cell to hold a non-null int.
        /// </summary>
        public static int GetColumnSums(DataTable dt, string criteria, int startCol)
        {
            int count = 0;
            for (int i = startCol; i < dt.Columns.Count; i++)
            {
                count = count + dt.Select(criteria).FirstOrDefault().Field<int>(i);
            }
            return count;
        }

        /// <summary>
        /// Reads a FASTA file and its quality file in lockstep, one line from each, so both must
        /// have the same line layout. A row holds the header, the sequence lines each followed by
        /// Environment.NewLine, a literal "+" comment, and the quality text passed through
        /// Converters.ConvertFaQualToFastqQuality.
        /// </summary>
        public static DataTable ParseFastaAndQualToDataTable(string fastaFile, string qualFile, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("sequence", typeof(string));
            dt.Columns.Add("comment", typeof(string));
            dt.Columns.Add("qual", typeof(string));

            // FileMode.Open requires both files to exist; otherwise the constructor throws
            // FileNotFoundException.
            System.IO.FileStream inFS = new System.IO.FileStream(fastaFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inBS = new System.IO.BufferedStream(inFS);
            System.IO.StreamReader inSR = new System.IO.StreamReader(inBS);

            System.IO.FileStream inQualFS = new System.IO.FileStream(qualFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inQualBS = new System.IO.BufferedStream(inQualFS);
            System.IO.StreamReader inQualSR = new System.IO.StreamReader(inQualBS);

            string fastaLine = null;
            string qualLine = null;
            string previousHeader = null;
            bool IsFirstRecord = true;

            StringBuilder sbFASTA = new StringBuilder();
            StringBuilder sbQual = new StringBuilder();

            while (!inSR.EndOfStream)
            {
                fastaLine = inSR.ReadLine();
                if (fastaLine != null)
                {
                    // A quality line is read only after a FASTA line, which keeps both readers on
                    // the same line number. If the quality file ends first, each remaining FASTA
                    // line is read and ignored.
                    qualLine = inQualSR.ReadLine();
                    if (qualLine != null)
                    {
                        fastaLine = fastaLine.TrimEnd('\t', '\r', '\n');
                        qualLine = qualLine.TrimEnd('\t', '\r', '\n');
                        // A line counts as a header only when it starts with '>' and the quality
                        // file has the identical line. Headers that differ between the files are
                        // appended to the body as ordinary lines.
                        if (fastaLine.StartsWith(">") && fastaLine == qualLine)
                        {
                            // this is a sequence header line
                            // add last sequence to data table before processing this new header
                            if (!IsFirstRecord)
                            {
                                DataRow dr = dt.NewRow();
                                // Values are in column order: header, sequence, comment, qual.
                                dr.ItemArray = new object[] { previousHeader, sbFASTA.ToString(), "+", Converters.ConvertFaQualToFastqQuality(sbQual.ToString()) };
                                dt.Rows.Add(dr);

                                // clear sequence string builder
                                sbFASTA.Clear();
                                sbQual.Clear();

                                // save current header to previous header
                                previousHeader = fastaLine;
                            }
                            else
                            {
                                previousHeader = fastaLine;
                            }

                        }
                        else
                        {
                            // Each appended line keeps a trailing newline, so a stored sequence of
                            // two lines ends with a line break.
                            sbFASTA.Append(fastaLine + Environment.NewLine);
                            sbQual.Append(qualLine + Environment.NewLine);
                            IsFirstRecord = false;
                        }
                    }
                }
            }

            // add last sequence to data table
            DataRow lastDR = dt.NewRow();
            // This final write-out always runs, so an empty file still produces one row with a
            // null header and empty sequence and quality text.
            lastDR.ItemArray = new object[] { previousHeader, sbFASTA.ToString(), "+", Converters.ConvertFaQualToFastqQuality(sbQual.ToString()) };
            dt.Rows.Add(lastDR);

            // get rid fasta and qual last record
            sbFASTA.Clear();
            sbQual.Clear();

            // Closing a reader also closes the stream beneath it, so the later Close calls find
            // streams that are already closed and do nothing.
            inSR.Close();
            inQualSR.Close();
            inBS.Close();
            inQualBS.Close();
            inFS.Close();
            inQualFS.Close();

            return dt;

        }

        /// <summary>
        /// FASTA-only version of the same scheme: a header starts a record, the following lines
        /// accumulate with newlines, and the next header or the end of the file writes out the row.
        /// </summary>
        public static DataTable ParseFastaToDataTable(string fastaFile, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("sequence", typeof(string));

            System.IO.FileStream inFS = new System.IO.FileStream(fastaFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inBS = new System.IO.BufferedStream(inFS);
            System.IO.StreamReader inSR = new System.IO.StreamReader(inBS);

            string fastaLine = null;
            string previousHeader = null;
            bool IsFirstRecord = true;

            StringBuilder sbFASTA = new StringBuilder();

            while (!inSR.EndOfStream)
            {
                fastaLine = inSR.ReadLine();
                if (fastaLine != null)
                {
                    fastaLine = fastaLine.TrimEnd('\t', '\r', '\n');
                    // Any line starting with '>' is a header here; no second file has to agree.
                    if (fastaLine.StartsWith(">"))
                    {
                        // this is a sequence header line
                        // add last sequence to data table before processing this new header
                        if (!IsFirstRecord)
                        {
                            // Writes out the record collected under previousHeader before the new
                            // header replaces it.
                            DataRow dr = dt.NewRow();
                            dr.ItemArray = new object[] { previousHeader, sbFASTA.ToString() };
                            dt.Rows.Add(dr);

                            // clear sequence string builder
                            sbFASTA.Clear();

                            // save current header to previous header
                            previousHeader = fastaLine;
                        }
                        else
                        {
                            previousHeader = fastaLine;
                        }

                    }
                    else
                    {
                        // IsFirstRecord turns false only here, so headers before the first body
                        // line replace one another without producing rows.
                        sbFASTA.Append(fastaLine + Environment.NewLine);
                        IsFirstRecord = false;
                    }
                }
            }

            // add last sequence to data table
            DataRow lastDR = dt.NewRow();

            // Runs even for an empty file, producing one row with a null header and an empty
            // sequence.
            lastDR.ItemArray = new object[] { previousHeader, sbFASTA.ToString() };
            dt.Rows.Add(lastDR);

            // get rid fasta and qual last record
            sbFASTA.Clear();

            inSR.Close();
            inBS.Close();
            inFS.Close();

            return dt;

        }

        /// <summary>
        /// Quality-file version of the FASTA scheme. The quality text is stored exactly as read,
        /// with a newline after each line, and no conversion is applied.
        /// </summary>
        public static DataTable ParseQualToDataTable(string qualFile, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("qual", typeof(string));

            System.IO.FileStream inQualFS = new System.IO.FileStream(qualFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inQualBS = new System.IO.BufferedStream(inQualFS);
            System.IO.StreamReader inQualSR = new System.IO.StreamReader(inQualBS);

            string qualLine = null;
            string previousHeader = null;
            bool IsFirstRecord = true;

            StringBuilder sbQual = new StringBuilder();

            while (!inQualSR.EndOfStream)
            {
                qualLine = inQualSR.ReadLine();
                if (qualLine != null)
                {
                    qualLine = qualLine.TrimEnd('\t', '\r', '\n');
                    if (qualLine.StartsWith(">"))
                    {
                        // this is a sequence header line
                        // add last sequence to data table before processing this new header
                        if (!IsFirstRecord)
                        {
                            DataRow dr = dt.NewRow();
                            dr.ItemArray = new object[] { previousHeader, sbQual.ToString() };
                            dt.Rows.Add(dr);

                            // clear sequence string builder
                            sbQual.Clear();

                            // save current header to previous header
                            previousHeader = qualLine;
                        }
                        else
                        {
                            previousHeader = qualLine;
                        }

                    }
                    else
                    {
                        // Quality values spread over several lines are joined with
                        // Environment.NewLine between and after them.
                        sbQual.Append(qualLine + Environment.NewLine);
                        IsFirstRecord = false;
                    }
                }
            }

            // add last sequence to data table
            DataRow lastDR = dt.NewRow();

            // Writes out the last record; an empty file still yields one row with a null header.
            lastDR.ItemArray = new object[] { previousHeader, sbQual.ToString() };
            dt.Rows.Add(lastDR);

            // get rid fasta and qual last record
            sbQual.Clear();

            inQualSR.Close();
            inQualBS.Close();
            inQualFS.Close();

            return dt;

        }

        /// <summary>
        /// Each record is a line starting with '@', followed by exactly three lines: sequence,
        /// comment, quality. Lines outside a record that do not start with '@' are skipped. All
        /// four lines are read in one pass, so a quality line that begins with '@' is never taken
        /// for a header.
        /// </summary>
        public static DataTable ParseFastQToDataTable(string fastqFile, string tableName)
        {
            System.IO.FileStream inFastqFS = new System.IO.FileStream(fastqFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inFastqBS = new System.IO.BufferedStream(inFastqFS);
            System.IO.StreamReader inFastqSR = new System.IO.StreamReader(inFastqBS);

            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("seq", typeof(string));
            dt.Columns.Add("comment", typeof(string));
            dt.Columns.Add("qual", typeof(string));

            while (!inFastqSR.EndOfStream)
            {
                string line = inFastqSR.ReadLine();
                // EndOfStream was checked just before, so the line here is never null.
                if (line.StartsWith("@"))
                {
                    DataRow dr = dt.NewRow();
                    // Replace removes every '@' in the line, not only the first: "@r1@x" becomes
                    // "r1x".
                    string header = line.Replace("@", "");
                    string seq = inFastqSR.ReadLine();
                    string comment = inFastqSR.ReadLine();
                    string qual = inFastqSR.ReadLine();
                    dr.ItemArray = new object[] { header, seq, comment, qual };
                    dt.Rows.Add(dr);
                }
            }


            inFastqSR.Close();
            inFastqBS.Close();
            inFastqFS.Close();

            return dt;

        }        

        /// <summary>
        /// Reads FASTQ file into a DataTable
        /// </summary>
        /// <param name="dt">DataTable that will have FASTQ records appended</param>
        /// <param name="fastqFile">FASTQ file containing records</param>
        /// <param name="MinNtSize">Used to fill mIsOutlier column.  If sequence length less than MinNtSize then mIsOutlier = true</param>
        public static void ParseFastQToDataTable(ref DataTable dt, string fastqFile, int MinNtSize)
        {
            // The table passed in must already have six columns in this order: header, full header
            // text, sequence, comment, quality, and a bool flag. Rows are appended and the
            // existing rows are kept.
            System.IO.FileStream inFastqFS = new System.IO.FileStream(fastqFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inFastqBS = new System.IO.BufferedStream(inFastqFS);
            System.IO.StreamReader inFastqSR = new System.IO.StreamReader(inFastqBS);

            bool mIsOutlier = false;

            while (!inFastqSR.EndOfStream)
            {
                string line = inFastqSR.ReadLine();
                if (line.StartsWith("@"))
                {
                    DataRow dr = dt.NewRow();
                    // The header text without any '@' is kept whole for the second column.
                    string comment = line.Replace("@", "");
                    string seq = inFastqSR.ReadLine();
                    string comment2 = inFastqSR.ReadLine();
                    string qual = inFastqSR.ReadLine();

                    // The flag is reset for every record. Example: with MinNtSize 50, a 42-base
                    // read is flagged and a 50-base read is not.
                    if (seq.Length < MinNtSize)
                    {
                        mIsOutlier = true;
                    }
                    else { mIsOutlier = false; }

                    string trimcomment = comment.TrimStart(new char[] { '@' });
                    // The short header is the text before the first ':'. Example: "abc:7:12" gives
                    // "abc"; text with no ':' is kept whole.
                    string header = trimcomment.Split(':')[0];

                    // Setting ItemArray throws ArgumentException if the array holds more values
                    // than dt has columns, so the caller's schema must match this order.
                    dr.ItemArray = new object[] { header, comment, seq, comment2, qual, mIsOutlier };
                    dt.Rows.Add(dr);
                }
            }


            inFastqSR.Close();
            inFastqBS.Close();
            inFastqFS.Close();

        }

        /// <summary>
        /// The columns come from fields and are all string-typed. Each non-empty line is split on
        /// tabs and assigned by position: extra values throw IndexOutOfRangeException, and missing
        /// ones leave DBNull. The finished table is added to DS, which throws
        /// DuplicateNameException if DS already has a table of that name.
        /// </summary>
        public static void ParseTabFileToDataSet(ref DataSet DS, string TabFile, string tablename, List<string> fields)
        {
            DataTable dt = new DataTable(tablename);
            foreach (string fieldName in fields)
            {
                dt.Columns.Add(fieldName);
            }

            using (var reader = new StreamReader(TabFile))
            {
                while (!reader.EndOfStream)
                {
                    // Trailing tabs are trimmed first, so empty values at the end of a line are
                    // dropped, and a line made only of tabs is skipped as empty.
                    string line = reader.ReadLine().TrimEnd(new Char[] { '\t' });
                    if (!string.IsNullOrEmpty(line))
                    {
                        List<string> items = line.Split(new Char[] { '\t' }).ToList();
                        int cnt = 0;

                        DataRow dr = dt.NewRow();
                        foreach (string item in items)
                        {
                            dr[cnt] = item;
                            cnt++;
                        }
                        dt.Rows.Add(dr);
                    }
                }
                // The reader is closed here, so the Dispose at the end of the using block does
                // nothing more.
                reader.Close();
                reader.Dispose();

                DS.Tables.Add(dt);
            }
        }

        /// <summary>
        /// The first line supplies the column names; every later non-empty line becomes a string
        /// row, filled by position. An empty file makes ReadLine return null, and the Replace calls
        /// then throw NullReferenceException.
        /// </summary>
        public static DataTable ParseAnalysisTabFileToDataTable(string TabFile, string tablename)
        {
            DataTable dt = new DataTable(tablename);
            using (var reader = new StreamReader(TabFile))
            {
                string headerLine = reader.ReadLine();
                // "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" and not "<". The two
                // renames replace text anywhere inside the header line, not only whole column
                // names.
                headerLine = headerLine.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&amp;", "&")
                                        .Replace("16rRNA", "Taxonomy").Replace("classs", "class");
                string headerList = headerLine.TrimEnd(new Char[] { '\t' });

                foreach (string header in headerList.Split(new Char[] { '\t' }))
                {
                    // Header names must be unique; a repeated name makes Columns.Add throw
                    // DuplicateNameException.
                    dt.Columns.Add(header);
                }

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine().TrimEnd(new Char[] { '\t' });
                    // Lines that contain "no hits found" anywhere, in any letter case, are left
                    // out of the table.
                    if (!string.IsNullOrEmpty(line) && !line.ToLower().Contains("no hits found"))
                    {
                        List<string> items = line.Split(new Char[] { '\t' }).ToList();
                        int cnt = 0;

                        DataRow dr = dt.NewRow();
                        foreach (string item in items)
                        {
                            dr[cnt] = item;
                            cnt++;
                        }
                        dt.Rows.Add(dr);
                    }
                }
                reader.Close();
                reader.Dispose();

                return dt;
            }
        }

        /// <summary>
        /// The first loop pass only builds the columns. With useHeader, those columns come from the
        /// file's first line, and that line is consumed. Otherwise they come from fields, and
        /// nothing is read, so the file's first line is parsed as data on the next pass. An empty
        /// file never enters the loop and returns a table with no columns, even when fields is
        /// given.
        /// </summary>
        public static DataTable ParseTabFileToDataTable(string TabFile, string tablename, 
                                                        List<string> fields, bool useHeader)
        {
            DataTable dt = new DataTable(tablename);
            bool firstLine = false;

            using (var reader = new StreamReader(TabFile))
            {
                while (!reader.EndOfStream)
                {
                    // parse header line unless user specifies use our field names not header line
                    if(!firstLine)
                    {
                        if (useHeader)
                        {
                            // The header line has its trailing tabs trimmed, so trailing empty
                            // names do not become columns.
                            string headerLine = reader.ReadLine();
                            string headerList = headerLine.TrimEnd(new Char[] { '\t' });
                            
                            foreach (string header in headerList.Split(new Char[] { '\t' }))
                            {
                                dt.Columns.Add(header);
                            }                            
                        }
                        else
                        {
                            foreach (string fieldName in fields)
                            {
                                dt.Columns.Add(fieldName);
                            }
                        }

                        firstLine = true;
                    }
                    else
                    {
                        // Each data line is split on tabs and filled by position; a line with more
                        // values than columns throws IndexOutOfRangeException.
                        string line = reader.ReadLine().TrimEnd(new Char[] { '\t' });
                        if (!string.IsNullOrEmpty(line))
                        {
                            List<string> items = line.Split(new Char[] { '\t' }).ToList();
                            int cnt = 0;

                            DataRow dr = dt.NewRow();
                            foreach (string item in items)
                            {
                                dr[cnt] = item;
                                cnt++;
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
                reader.Close();
                reader.Dispose();

                return dt;
            }
        }

        /// <summary>
        /// Reads a Tab delimited file with header row, and appends rows to a DataTable if header count matches the DataTable
        /// </summary>
        /// <param name="dt">DataTable is appended by reference</param>
        /// <param name="TabFile">Tab delimited data file</param>
        public static void AppendTabFileToDataTable(ref DataTable dt, string TabFile)
        {
            // The file is opened twice. The first pass reads only the header line and compares its
            // value count with dt's column count. The second pass appends the data rows. Column
            // names are not compared, only their number.
            bool firstLine = false;

            // Test that number of columns match
            using (var reader = new StreamReader(TabFile))
            {
                // An empty file makes ReadLine return null, so TrimEnd throws
                // NullReferenceException.
                string line = reader.ReadLine().TrimEnd(new Char[] { '\t' });
                string[] splitLine = line.Split(new Char[] {'\t'});
                if(splitLine.Length != dt.Columns.Count)                
                {
                    // On a count mismatch the method returns, and dt is left unchanged; the using
                    // block still disposes the reader.
                    return;
                }

                reader.Close();
            }

            using (var reader = new StreamReader(TabFile))
            {
                while (!reader.EndOfStream)
                {
                    // skip header line
                    if (!firstLine)
                    {
                        // The header line was already checked in the first pass and is skipped
                        // here.
                        reader.ReadLine();
                        firstLine = true;
                    }
                    else
                    {
                        string line = reader.ReadLine().TrimEnd(new Char[] { '\t' });
                        if (!string.IsNullOrEmpty(line))
                        {
                            List<string> items = line.Split(new Char[] { '\t' }).ToList();
                            int cnt = 0;

                            DataRow dr = dt.NewRow();
                            foreach (string item in items)
                            {
                                // Decimal columns are parsed with AllowLeadingSign, AllowDecimalPoint
                                // and AllowExponent, under the current culture. "-1.5E-3" parses,
                                // but thousands separators or an empty cell throw
                                // FormatException. Other columns take the raw text, and DataRow
                                // converts it to the column type.
                                if (dt.Columns[cnt].DataType == typeof(decimal))
                                {
                                    dr[cnt] = decimal.Parse(item, System.Globalization.NumberStyles.AllowLeadingSign |
                                                                 System.Globalization.NumberStyles.AllowDecimalPoint |
                                                                 System.Globalization.NumberStyles.AllowExponent);
                                }
                                else
                                {
                                    dr[cnt] = item;
                                }
                                cnt++;
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
                reader.Close();
                reader.Dispose();
            }
        }

        /// <summary>
        /// Works like the tab parser, with the caller's delimiter, and trims whitespace around each
        /// data value; header names are not trimmed. Quotes are not treated specially, so a
        /// delimiter inside quotes still splits the field. As there, with useHeader false the
        /// file's first line is read as data.
        /// </summary>
        public static DataTable ParseDelimitedFileToDataTable(string DataFile, string tablename, char delimiter,
                                                              List<string> fields, bool useHeader)
        {
            DataTable dt = new DataTable(tablename);
            bool firstLine = false;

            using (var reader = new StreamReader(DataFile))
            {
                while (!reader.EndOfStream)
                {
                    // parse header line unless user specifies use our field names not header line
                    if (!firstLine)
                    {
                        if (useHeader)
                        {
                            string headerLine = reader.ReadLine();
                            string headerList = headerLine.TrimEnd(new Char[] { delimiter});

                            foreach (string header in headerList.Split(new Char[] { delimiter}))
                            {
                                dt.Columns.Add(header);
                            }
                        }
                        else
                        {
                            foreach (string fieldName in fields)
                            {
                                dt.Columns.Add(fieldName);
                            }
                        }

                        firstLine = true;
                    }
                    else
                    {
                        // Only trailing delimiters are trimmed before splitting, so "a,b,,"
                        // becomes two values.
                        string line = reader.ReadLine().TrimEnd(new Char[] { delimiter });
                        if (!string.IsNullOrEmpty(line))
                        {
                            List<string> items = line.Split(new Char[] { delimiter }).ToList();
                            int cnt = 0;

                            DataRow dr = dt.NewRow();
                            foreach (string item in items)
                            {
                                dr[cnt] = item.Trim();
                                cnt++;
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
                reader.Close();
                reader.Dispose();

                return dt;
            }
        }

        /// <summary>
        /// Reads the same four-line records as the basic FASTQ parser and adds seqdef, made of the
        /// first three '/'-separated parts of the header. Example: "m1/42/0_100/x" gives
        /// "m1/42/0_100". A header with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        public static DataTable ParsePacBioFastQToDataTable(string fastqFile, string tableName)
        {
            System.IO.FileStream inFastqFS = new System.IO.FileStream(fastqFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BufferedStream inFastqBS = new System.IO.BufferedStream(inFastqFS);
            System.IO.StreamReader inFastqSR = new System.IO.StreamReader(inFastqBS);

            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("seq", typeof(string));
            dt.Columns.Add("comment", typeof(string));
            dt.Columns.Add("qual", typeof(string));
            dt.Columns.Add("seqdef", typeof(string));
            dt.Columns.Add("hasBarcode", typeof(bool));
            dt.Columns.Add("barcode", typeof(string));

            while (!inFastqSR.EndOfStream)
            {
                string line = inFastqSR.ReadLine();
                if (line.StartsWith("@"))
                {
                    DataRow dr = dt.NewRow();
                    string header = line.Replace("@", "");
                    string seq = inFastqSR.ReadLine();
                    string comment = inFastqSR.ReadLine();
                    string qual = inFastqSR.ReadLine();
                    string[] lineParts = header.Split('/');
                    string seqdef = string.Format("{0}/{1}/{2}", lineParts[0], lineParts[1], lineParts[2]);

                    // The hasBarcode and barcode columns are left null (DBNull) in every row.
                    dr.ItemArray = new object[] { header, seq, comment, qual, seqdef, null, null };
                    dt.Rows.Add(dr);
                }
            }


            inFastqSR.Close();
            inFastqBS.Close();
            inFastqFS.Close();

            return dt;

        }

        /// <summary>
        /// Each list in values becomes one row of string columns named by fields. Null or empty
        /// items are skipped without moving the column index, so later values shift left: ["a", "",
        /// "c"] puts "c" in the second column. A row with more non-empty items than columns throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void ParseValueListToDataSet(ref DataSet DS, string tablename, List<string> fields, List<string>[] values)
        {
            DataTable dt = new DataTable(tablename);
            foreach (string fieldName in fields)
            {
                dt.Columns.Add(fieldName);
            }

            for (int i = 0; i < values.Length; i++) // take each record
            {
                int cnt = 0;
                DataRow dr = dt.NewRow();
                List<string> items = values[i];
                foreach(string item in items) // set col value in row
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        dr[cnt] = item;
                        cnt++;
                    }
                }

                dt.Rows.Add(dr);
            }

            // When DS already has a table with this name, the newly built table is discarded and
            // DS is not changed.
            if (!DS.Tables.Contains(dt.TableName))
            {
                DS.Tables.Add(dt);
            }

        }        

        /// <summary>
        /// Two passes. The first sets each column's width to the longest of its name and its cells'
        /// ToString text. The second draws the top border, the header row, a separator, and the
        /// data rows with a separator between each pair, then the bottom border. The bottom border
        /// has no trailing newline. With no rows, the header separator is followed directly by the
        /// bottom border.
        /// </summary>
        public static StringBuilder CreateTextboxTable(DataTable dtCounts)
        {
            StringBuilder sb = new StringBuilder();
            
            int cnt = 0;
            int[] col_widths = new int[dtCounts.Columns.Count];

            for (int i = 0; i < dtCounts.Columns.Count; i++)
            {
                col_widths[i] = dtCounts.Columns[i].ColumnName.Length;
            }

            foreach (DataRow dr in dtCounts.Rows)
            {
                for (int i = 0; i < dtCounts.Columns.Count; i++)
                {
                    if (col_widths[i] < dr[i].ToString().Length)
                    {
                        col_widths[i] = dr[i].ToString().Length;
                    }
                }
            }

            sb.Append('┌');
            for (int i = 0; i < col_widths.Length; i++)
            {
                // Each border segment is width + 2 dashes, which matches the leading space plus
                // the cell text padded to width + 1.
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┬'); }
            }
            sb.Append('┐' + Environment.NewLine);

            sb.Append('│');
            foreach (DataColumn col in dtCounts.Columns)
            {
                // cnt moves through col_widths in step with the column loop, so each header name
                // is padded to its own column's width.
                sb.Append(String.Format(" {0}", col.ColumnName.PadRight(col_widths[cnt++] + 1, ' ')));
                sb.Append('│');
            }
            sb.Append(Environment.NewLine);

            sb.Append('├');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┼'); }
                else { sb.Append('┤'); }
            }
            sb.Append(Environment.NewLine);

            int rowCnt = 0;
            foreach (DataRow item in dtCounts.Rows)
            {
                rowCnt++;
                sb.Append('│');
                for (int i = 0; i < col_widths.Length; i++)
                {
                    // Example: width 6 and cell "ab" give " ab     " (eight characters), which
                    // lines up with the eight dashes above.
                    sb.Append(String.Format(" {0}", item[i].ToString().PadRight(col_widths[i] + 1, ' ')));
                    sb.Append('│');
                }
                sb.Append(Environment.NewLine);

                // A separator is drawn only between rows, so the last row is followed directly by
                // the bottom border.
                if (rowCnt < dtCounts.Rows.Count)
                {
                    sb.Append('├');
                    for (int i = 0; i < col_widths.Length; i++)
                    {
                        sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                        if (i < col_widths.Length - 1) { sb.Append('┼'); }
                        else { sb.Append('┤'); }
                    }
                    sb.Append(Environment.NewLine);
                }
            }

            sb.Append('└');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┴'); }
            }
            sb.Append('┘');

            return sb;
        }

        /// <summary>
        /// Every inner list is drawn as a plain row; no header row is set apart. The column count
        /// is taken from the first list, so an empty outer list throws ArgumentOutOfRangeException.
        /// A longer inner list throws while widths are measured, and a shorter one while rows are
        /// drawn.
        /// </summary>
        public static StringBuilder CreateTextboxTable(List<List<string>> stringListColl)
        {
            StringBuilder sb = new StringBuilder();
            int[] col_widths = new int[stringListColl[0].Count];

            foreach (List<string> item in stringListColl)
            {
                for (int i = 0; i < item.Count; i++)
                {
                    if (col_widths[i] < item[i].ToString().Length)
                    {
                        col_widths[i] = item[i].ToString().Length;
                    }
                }
            }

            sb.Append('┌');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┬'); }
            }
            sb.Append('┐' + Environment.NewLine);

            int rowCnt = 0;
            foreach (List<string> item in stringListColl)
            {
                rowCnt++;
                sb.Append('│');
                for (int i = 0; i < col_widths.Length; i++)
                {
                    // A null item throws NullReferenceException at PadRight, since no null check
                    // is made.
                    sb.Append(String.Format(" {0}", item[i].PadRight(col_widths[i] + 1, ' ')));
                    sb.Append('│');
                }
                sb.Append(Environment.NewLine);

                if (rowCnt < stringListColl.Count)
                {
                    sb.Append('├');
                    for (int i = 0; i < col_widths.Length; i++)
                    {
                        sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                        if (i < col_widths.Length - 1) { sb.Append('┼'); }
                        else { sb.Append('┤'); }
                    }
                    sb.Append(Environment.NewLine);
                }
            }

            sb.Append('└');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┴'); }
            }
            sb.Append('┘');

            return sb;
        }

        /// <summary>
        /// Same layout as the list version, with string arrays as rows; the first array fixes the
        /// column count, and every array must have exactly that many items.
        /// </summary>
        public static StringBuilder CreateTextboxTable(List<string[]> stringArrayList)
        {
            StringBuilder sb = new StringBuilder();
            int[] col_widths = new int[stringArrayList[0].Length];

            foreach (string[] item in stringArrayList)
            {
                for (int i = 0; i < item.Length; i++)
                {
                    if (col_widths[i] < item[i].ToString().Length)
                    {
                        col_widths[i] = item[i].ToString().Length;
                    }
                }
            }

            sb.Append('┌');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┬'); }
            }
            sb.Append('┐' + Environment.NewLine);

            int rowCnt = 0;
            foreach (string[] item in stringArrayList)
            {
                rowCnt++;
                sb.Append('│');
                for (int i = 0; i < col_widths.Length; i++)
                {
                    sb.Append(String.Format(" {0}", item[i].PadRight(col_widths[i] + 1, ' ')));
                    sb.Append('│');
                }
                sb.Append(Environment.NewLine);

                if (rowCnt < stringArrayList.Count)
                {
                    sb.Append('├');
                    for (int i = 0; i < col_widths.Length; i++)
                    {
                        sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                        if (i < col_widths.Length - 1) { sb.Append('┼'); }
                        else { sb.Append('┤'); }
                    }
                    sb.Append(Environment.NewLine);
                }
            }

            sb.Append('└');
            for (int i = 0; i < col_widths.Length; i++)
            {
                sb.Append(String.Format("{0}", new String('─', col_widths[i] + 2)));
                if (i < col_widths.Length - 1) { sb.Append('┴'); }
            }
            sb.Append('┘');

            return sb;
        }

        /// <summary>
        /// Groups the rows by the field's boxed value, which compares strings case-sensitively and
        /// numbers by value. DBNull cells group together, so two empty cells count as a duplicate.
        /// </summary>
        public static bool CheckDataTableForDuplicates(DataTable dt, string fieldName)
        {
            bool hasDuplicates = false;
            var duplicates =
                from g in dt.AsEnumerable().GroupBy(g => g[fieldName])
                where g.Count() > 1
                select g.Key;

            if (duplicates.Count() > 0)
            {
                hasDuplicates = true;
            }

            return hasDuplicates;

        }

        /// <summary>
        /// Returns a new table with the same schema, named fieldName + "_Duplicates", holding every
        /// row whose field value occurs more than once. Rows are grouped by value, in the order
        /// each value first appears.
        /// </summary>
        public static DataTable GetListOfDuplicatesInDataTable(DataTable dt, string fieldName)
        {
            // Clone copies only the schema, so the result starts empty and the source table is not
            // touched.
            DataTable dt2 = dt.Clone();
            dt2.TableName = fieldName + "_Duplicates";

            var duplicates =
                from g in dt.AsEnumerable().GroupBy(g => g[fieldName])
                where g.Count() > 1
                select g.Key;

            string criteria = "";
            DataRow[] foundRows;
            DataRow newRow;
            foreach (var dupOutcome in duplicates)
            {
                // Get all duplicates into row array and add back to duplicates DataTable
                criteria = string.Format("[{0}] = '{1}'", fieldName, dupOutcome.ToString().Replace("'", "''"));
                foundRows = dt.Select(criteria);
                foreach (DataRow drfound in foundRows)
                {
                    newRow = dt2.NewRow();
                    // A DataRow can belong to only one table, so the values are copied into a new
                    // row of dt2 instead of adding drfound itself.
                    newRow.ItemArray = drfound.ItemArray;
                    dt2.Rows.Add(newRow);
                }
            }

            return dt2;
        }

        /// <summary>
        /// Writes a header line of column names, then one line per row, all tab-separated. DBNull
        /// writes as empty text, other values use ToString under the current culture, and tabs or
        /// newlines inside values are written as they are. A table with no columns leaves
        /// headerLine null, so TrimEnd throws NullReferenceException.
        /// </summary>
        public static void WriteDataTableToTSV(DataTable dt, string filename)
        {
            StreamWriter output;
            // StreamWriter creates or overwrites the file, using UTF-8 without a byte-order mark.
            output = new StreamWriter(filename);

            string headerLine = null;
            foreach (DataColumn col in dt.Columns)
            {
                headerLine = headerLine + col.ColumnName + "\t";
            }
            output.WriteLine(headerLine.TrimEnd(new Char[] { '\t' }));

            foreach (DataRow row in dt.Rows)
            {
                output.WriteLine(string.Join("\t", row.ItemArray));
            }

            output.Close();
        }

        /// <summary>
        /// Same output, but columns whose names appear in excludedFields are left out. Names are
        /// matched exactly, letter case included. If every column is excluded, headerLine stays
        /// null and TrimEnd throws NullReferenceException.
        /// </summary>
        public static void WriteDataTableToTSV(DataTable dt, string filename, List<string> excludedFields)
        {
            StreamWriter output;
            output = new StreamWriter(filename);

            string headerLine = null;
            foreach (DataColumn col in dt.Columns)
            {
                if (!excludedFields.Contains(col.ColumnName))
                {
                    headerLine = headerLine + col.ColumnName + "\t";
                }
            }
            output.WriteLine(headerLine.TrimEnd(new Char[] { '\t' }));
            // headerLine is reused as the buffer for each data line and must be cleared before the
            // first row.
            headerLine = null;

            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    if (!excludedFields.Contains(col.ColumnName))
                    {
                        headerLine = headerLine + row[col.ColumnName] + "\t";
                    }
                }
                // TrimEnd removes every trailing tab, so empty values at the end of the kept
                // columns leave no separators in that line.
                output.WriteLine(headerLine.TrimEnd(new Char[] { '\t' }));
                headerLine = null;
            }

            output.Close();
        }

        /// <summary>
        /// Turns source rows into columns. The first output column is named Key, and the others are
        /// named after each source row's first value. Each source column after the first becomes
        /// one output row, headed by that column's name. Example: columns Sample, A, B and rows
        /// (s1, 1, 2), (s2, 3, 4) give columns Key, s1, s2 and rows (A, 1, 3), (B, 2, 4). All
        /// output columns are strings, and the table has no name.
        /// </summary>
        public static DataTable TransposeDataTable(DataTable dtSource, string Key)
        {
            DataTable dt = new DataTable();

            // The <= bound creates Rows.Count + 1 columns: one for the key and one per source row,
            // each under its final name, so no placeholder name can clash with a row's value. A
            // row's first value that repeats another or equals Key throws DuplicateNameException.
            for (int j = 0; j <= dtSource.Rows.Count; j++)
            {
                dt.Columns.Add(j == 0 ? Key : dtSource.Rows[j - 1].ItemArray[0].ToString());
            }

            for (int i = 1; i < dtSource.Columns.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dr[0] = dtSource.Columns[i].ToString();

                for (int j = 1; j <= dtSource.Rows.Count; j++)
                {
                    // Output column j holds source row j - 1, because column 0 holds the source
                    // column's name.
                    dr[j] = dtSource.Rows[j - 1][i];
                }

                dt.Rows.Add(dr);
            }

            return dt;
        }
    }
}
