/*
 * Matches sequencing reads to samples by barcode and writes each sample's reads to its own files.
 * ReadBarcodeFile loads the sample sheet into Barcode objects and builds primer variant lists on
 * the first one. SetBCData then opens one set of writers per sample, and CloseOutputStreams must
 * later be called with the same list and output format. CheckSequenceForBarcode drives the
 * matching: it retries reads that start with N using each base, and BarcodeTest picks single or
 * double barcode mode. Both the forward and the reverse searches end in TestForPrimer, which
 * checks the bases after the barcode against the primer variants. Converters maps quality values
 * between numeric text and single characters offset by 33.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.IO.Compression;

namespace PribeVio
{
    public class Barcode
    {
        private string _SampleID;
        private string _BarcodeSequence;
        private string _LinkerPrimerSequence;
        private string _BarcodeName;
        private string _ReversePrimer;
        private string _ProjectName;
        private string _Description;
        /// <summary>
        /// Per-sample output streams owned by this Barcode; SetBCData opens them and
        /// CloseOutputStreams closes them.
        /// </summary>
        private FileStream _R1OutFS;
        /// <summary>
        /// Opened only in fasta mode, for the .qual file, and stays null for fastq output.
        /// </summary>
        private FileStream _R2OutFS;

        private GZipStream _R1comp;
        private GZipStream _R2comp;

        private StreamWriter _R1OutSW;
        private StreamWriter _R2OutSW;

        /// <summary>
        /// Filled only from spreadsheet sheets that have a ReverseBarcode column; text sheets leave
        /// both reverse fields null.
        /// </summary>
        public string ReverseBarcode;
        public string ReverseBarcodeName;
        /// <summary>
        /// SetBCData reads this from the instance it is called on, not from each listed Barcode, to
        /// choose the _S1_L001_R1_001 file name form for all samples.
        /// </summary>
        public bool casavaFormat;

        /// <summary>
        /// Static, so one sample list is shared by every Barcode; it must be filled before
        /// BarcodeTest(string) runs, which reads sampleList[0] and so throws on an empty list.
        /// </summary>
        public static List<Sample> sampleList;
        /// <summary>
        /// When true, a read counts as barcoded only if both the forward and reverse barcodes are
        /// found; when false, only the forward barcode is sought and revBarcode comes back empty.
        /// </summary>
        public bool doublebarcoded;

        /// <summary>
        /// Result of one read's search: hasBarcode is true only when every required barcode was
        /// found, and a barcode string is empty when it was not found.
        /// </summary>
        public struct ReturnData
        {
            public bool hasBarcode;
            public string fwdBarcode;
            public string revBarcode;
        }

        /// <summary>
        /// Primer variants compared by TestForPrimer; ReadBarcodeFile fills them only on the first
        /// Barcode of the list it returns, so the matching methods must run on that instance.
        /// </summary>
        public List<string> linkerPrimerList;
        public List<string> reversePrimerList;

        public ReturnData returnData;

        public string SampleId { 
            get { return _SampleID; }
            set { _SampleID = value; }
        }

        public string BarcodeSequence {
            get { return _BarcodeSequence; }
            set { _BarcodeSequence = value; }
        }

        public string LinkerPrimerSequence
        {
            get { return _LinkerPrimerSequence; }
            set { _LinkerPrimerSequence = value; }
        }

        public string BarcodeName {
            get { return _BarcodeName; }
            set { _BarcodeName = value; }
        }

        public string ReversePrimer
        {
            get { return _ReversePrimer; }
            set { _ReversePrimer = value; }
        }

        public string ProjectName {
            get { return _ProjectName; }
            set { _ProjectName = value; }
        }

        public string Description {
            get { return _Description; }
            set { _Description = value; }
        }

        public FileStream R1OutFS
        {
            get { return _R1OutFS; }
            set { _R1OutFS = value; }
        }

        public FileStream R2OutFS
        {
            get { return _R2OutFS; }
            set { _R2OutFS = value; }
        }

        public GZipStream R1Comp
        {
            get { return _R1comp; }
            set { _R1comp = value; }
        }
        public GZipStream R2Comp
        {
            get { return _R2comp; }
            set { _R2comp = value; }
        }

        public StreamWriter R1OutSW {
            get { return _R1OutSW; }
            set { _R1OutSW = value; }
        }

        public StreamWriter R2OutSW {
            get { return _R2OutSW; }
            set { _R2OutSW = value; }
        }
       

        public Barcode()
        {

        }

        /// <summary>
        /// Fills dt from a .txt file, tab-separated and parsed under the name Metadata, or from an
        /// .xlsx sheet; the extension check is case-sensitive, so any other extension, including
        /// .TXT, leaves dt as passed in.
        /// </summary>
        static public void ReadBarcodeFile(string barcodeFile, ref DataTable dt)
        {
            try
            {
                FileInfo fi = new FileInfo(barcodeFile);
                String ext = fi.Extension;
                if (ext == ".txt")
                {
                    dt = DataUtility.ParseTabFileToDataTable(barcodeFile, @"Metadata", null, true);
                }
                else if (ext == ".xlsx")
                {
                    Spreadsheet.ParseSpreadsheetToDatatable(barcodeFile, ref dt);
                }

            }
            catch (Exception err)
            {
                String msg = err.Message;

                // Rethrowing with throw; keeps the original stack trace, so callers see the
                // parser's exception unchanged.
                throw;
            }
        }

        /// <summary>
        /// Builds one Barcode per sample row; .txt files are read by field position, and any other
        /// extension is handed to the spreadsheet parser and read by column name.
        /// </summary>
        static public List<Barcode>ReadBarcodeFile(string barcodeFile)
        {
            List<Barcode> lstBarcode = new List<Barcode>();

            try
            {
                FileInfo fi = new FileInfo(barcodeFile);

                String ext = fi.Extension;

                if (ext == ".txt")
                {
                    using (FileStream fs = File.Open(barcodeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            String line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Any line containing BarcodeSequence is treated as a header and
                                // skipped, wherever it appears in the file.
                                if (!line.Contains("BarcodeSequence"))
                                {
                                    // Fields are fixed by position: SampleID, barcode, linker
                                    // primer, barcode name, reverse primer, project, description.
                                    // A line with fewer than seven fields, including a blank line,
                                    // throws IndexOutOfRangeException.
                                    string[] pcs = line.Split(new char[] { '\t' });
                                    Barcode bc = new Barcode();
                                    bc.SampleId = pcs[0];
                                    bc.BarcodeSequence = pcs[1];
                                    bc.LinkerPrimerSequence = pcs[2];
                                    bc.BarcodeName = pcs[3];
                                    bc.ReversePrimer = pcs[4];
                                    bc.ProjectName = pcs[5];
                                    bc.Description = pcs[6];
                                    lstBarcode.Add(bc);
                                }
                            }
                        }
                    }
                }
                else
                {
                    DataTable dt = null;
                    Spreadsheet.ParseSpreadsheetToDatatable(barcodeFile, ref dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        Barcode bc = new Barcode();
                        // Column names must match exactly, including the leading # on #SampleID;
                        // DataRow.Field throws ArgumentException for a missing column.
                        bc.SampleId = dr.Field<String>("#SampleID");
                        bc.BarcodeSequence = dr.Field<String>("BarcodeSequence");
                        bc.LinkerPrimerSequence = dr.Field<String>("LinkerPrimerSequence");
                        bc.BarcodeName = dr.Field<String>("BarcodeName");
                        bc.ReversePrimer = dr.Field<String>("ReversePrimer");
                        bc.ProjectName = dr.Field<String>("ProjectName");
                        bc.Description = dr.Field<String>("Description");

                        // The reverse barcode columns are optional, but only ReverseBarcode is
                        // checked, so a sheet with that column and no ReverseBarcodeName throws.
                        if (dt.Columns.Contains("ReverseBarcode"))
                        {
                            bc.ReverseBarcode = dr.Field<String>("ReverseBarcode");
                            bc.ReverseBarcodeName = dr.Field<String>("ReverseBarcodeName");
                        }
                        lstBarcode.Add(bc);
                    }
                    dt.Dispose();
                }
                // Primer variants come only from the first row's primers, so all samples are
                // treated as sharing one linker primer and one reverse primer; an empty sheet
                // throws here at lstBarcode[0].
                SequenceCleanup nuc = new SequenceCleanup();
                lstBarcode[0].linkerPrimerList = nuc.BuildReplacementSequences(lstBarcode[0].LinkerPrimerSequence);
                lstBarcode[0].reversePrimerList = nuc.BuildReplacementSequences(lstBarcode[0].ReversePrimer);
            }
            catch (Exception err)
            {
                String m = err.Message;
                throw;
            }
            return lstBarcode;
        }

        /// <summary>
        /// For each sample, opens fresh output files named OutputPath + SampleId + suffix;
        /// OutputPath is joined as is, so it needs its trailing directory separator.
        /// </summary>
        public void SetBCData(ref List<Barcode> lstBarcode, string OutputPath)
        {
            try
            {
                String R1 = null;
                String R2 = null;

                foreach (Barcode bc in lstBarcode)
                {
                    // The comparison is exact, so any value other than "fasta" selects fastq
                    // output.
                    if (GlobalValues.outputFormat == "fasta")
                    {
                        R1 = OutputPath + bc.SampleId + ".fasta";
                        R2 = OutputPath + bc.SampleId + ".qual";
                        FileInfo fileInfoR1 = new FileInfo(R1);
                        FileInfo fileInfoR2 = new FileInfo(R2);

                        // Deleting first and then opening in Append mode makes every run start
                        // each file empty instead of adding to an earlier run's output.
                        if (fileInfoR1.Exists)
                        {
                            fileInfoR1.Delete();
                        }
                        if (fileInfoR2.Exists)
                        {
                            fileInfoR2.Delete();
                        }

                        bc.R1OutFS = File.Open(R1, FileMode.Append);
                        bc.R2OutFS = File.Open(R2, FileMode.Append);
                        bc.R1OutSW = new StreamWriter(bc.R1OutFS);
                        bc.R2OutSW = new StreamWriter(bc.R2OutFS);
                        // Forces "\n" line endings instead of the Windows default "\r\n".
                        bc.R1OutSW.NewLine = "\n";
                        bc.R2OutSW.NewLine = "\n";
                    }
                    else
                    {
                        // output will be fastq format
                        if (casavaFormat)
                        {
                            R1 = OutputPath + bc.SampleId + "_S1_L001_R1_001.fastq";
                            
                        }
                        else
                        {
                            R1 = OutputPath + bc.SampleId + ".fastq";
                            
                        }
                        FileInfo fileInfoR1 = new FileInfo(R1);

                        if (fileInfoR1.Exists)
                        {
                            fileInfoR1.Delete();
                        }

                        // Fastq mode writes one file per sample, so the R2 streams stay null.
                        bc.R1OutFS = File.Open(R1, FileMode.Append);
                        bc.R1OutSW = new StreamWriter(bc.R1OutFS);
                        bc.R1OutSW.NewLine = "\n";
                    }
                    
                }
            }
            catch (Exception)
            {
                // The files already opened for earlier samples are closed before the error is
                // passed on, so none is left open.
                foreach (Barcode bc in lstBarcode)
                {
                    if (bc.R1OutFS != null)
                    {
                        bc.R1OutFS.Close();
                    }
                    if (bc.R2OutFS != null)
                    {
                        bc.R2OutFS.Close();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Must follow SetBCData with GlobalValues.outputFormat unchanged. Fasta mode tolerates a
        /// missing .qual writer, but every listed Barcode needs an open R1 writer, or the call
        /// throws NullReferenceException.
        /// </summary>
        public void CloseOutputStreams(List<Barcode> BarcodeList)
        {
            foreach (Barcode bc in BarcodeList)
            {
                if (GlobalValues.outputFormat == "fasta")
                {
                    // Closing the StreamWriter flushes buffered text and closes the FileStream
                    // beneath it.
                    bc.R1OutSW.Close();
                    bc.R1OutFS.Close();
                    if (bc.R2OutSW != null)
                    {
                        bc.R2OutSW.Close();
                        bc.R2OutFS.Close();
                    }
                }
                else
                {
                    bc.R1OutSW.Close();
                    bc.R1OutFS.Close();
                }
                
            }

        }

        /// <summary>
        /// returned structure is used for finding barcode for sequence 
        ///sequence may have N for first character
        /// in that  case, we replace first character being A,C,G,T and then re-test
        /// </summary>
        public ReturnData CheckSequenceForBarcode(string sequence)
        {
            // The replacement bases are tried in the order A, C, G, T, and the first that matches
            // wins; if none matches, the result is the failed T attempt. For example, NACGTTG is
            // tested as AACGTTG, then CACGTTG, and so on.
            ReturnData rd = new ReturnData();

            if (sequence.StartsWith("N"))
            {
                char[] rep = { 'A','C','G','T' };
                foreach(char c in rep)
                {
                    string newseq = String.Concat(c.ToString(), sequence.Substring(1));

                    rd = BarcodeTest(newseq);
                    if (rd.hasBarcode)
                    {
                        break;
                    }
                }
            }
            else
            {
                rd = BarcodeTest(sequence);
            }
            return rd;           
        }
        /// <summary>
        /// Uses the same N retry as the overload above, but matches against the rows of dtMetadata
        /// instead of the static sampleList.
        /// </summary>
        public ReturnData CheckSequenceForBarcode(string sequence, DataTable dtMetadata, List<string>linkerprimers, List<string>reverseprimers)
        {
            ReturnData rd = new ReturnData();

            if (sequence.StartsWith("N"))
            {
                char[] rep = { 'A', 'C', 'G', 'T' };
                foreach (char c in rep)
                {
                    string newseq = String.Concat(c.ToString(), sequence.Substring(1));

                    rd = BarcodeTest(newseq, dtMetadata, linkerprimers, reverseprimers);
                    if (rd.hasBarcode)
                    {
                        break;
                    }
                }
            }
            else
            {
                rd = BarcodeTest(sequence, dtMetadata, linkerprimers, reverseprimers);
            }
            return rd;
        }



        /// <summary>
        ///  tests single or double barcode of sequence fragment 
        /// </summary>
        ///<remarks>
        ///if double barcode...see if forward barcode matches if yes, test reverse of original sequence
        /// see if reverse barcode matches
        ///  determine if there is a primer
        /// </remarks>
        private ReturnData BarcodeTest(string sequence)
        {
            // Both barcode searches run in double mode, and hasBarcode needs both results
            // non-empty; single mode needs only the forward barcode.
            int i1 = sampleList[0].fwdBarcode.Length;
            ReturnData rd = new ReturnData();
            rd.hasBarcode = false;

            if (doublebarcoded)
            {
                int i2 = sampleList[0].revBarcode.Length;
                rd.fwdBarcode = TestForForwardBarcode(sequence);
                rd.revBarcode = TestForReverseBarcode(sequence, rd.fwdBarcode);
                if (!String.IsNullOrEmpty(rd.fwdBarcode))
                {
                    if (!String.IsNullOrEmpty(rd.revBarcode))
                    {
                        rd.hasBarcode = true;
                        
                    }
                }
               
            }
            else
            {
                string fwdbc = TestForForwardBarcode(sequence);

                rd.fwdBarcode = fwdbc;
                rd.revBarcode = "";
                if (!String.IsNullOrEmpty(rd.fwdBarcode))
                {
                    rd.hasBarcode = true;
                }
            }

            return rd;
        }

        /// <summary>
        /// Makes the same decision as BarcodeTest(string), taking samples from dt's BarcodeSequence
        /// and ReverseBarcode columns; an empty dt throws at Rows[0].
        /// </summary>
        private ReturnData BarcodeTest(string sequence, DataTable dt, List<string> linkerprimers, List<string> reverseprimers)
        {
            int i1 = dt.Rows[0].Field<string>("BarcodeSequence").Length;
           
            ReturnData rd = new ReturnData();
            rd.hasBarcode = false;

            if (doublebarcoded)
            {
                int i2 = dt.Rows[0].Field<string>("ReverseBarcode").Length;
                rd.fwdBarcode = TestForForwardBarcode(sequence, dt,linkerprimers, reverseprimers);
                rd.revBarcode = TestForReverseBarcode(sequence, rd.fwdBarcode, dt,linkerprimers, reverseprimers);
                if (!String.IsNullOrEmpty(rd.fwdBarcode))
                {
                    if (!String.IsNullOrEmpty(rd.revBarcode))
                    {
                        rd.hasBarcode = true;

                    }
                }

            }
            else
            {
                string fwdbc = TestForForwardBarcode(sequence,dt,linkerprimers, reverseprimers);

                rd.fwdBarcode = fwdbc;
                rd.revBarcode = "";
                if (!String.IsNullOrEmpty(rd.fwdBarcode))
                {
                    rd.hasBarcode = true;
                }
            }

            return rd;
        }

        /// <summary>
        /// Walks sampleList in order and stops at the first sample whose forward barcode is a
        /// prefix of the read, so that sample alone decides. Its barcode is returned only if the
        /// bases after it pass TestForPrimer with linkerPrimerList, otherwise "". For example,
        /// barcode ACGT and read ACGTGTGCCA send GTGCCA to the primer test.
        /// </summary>
        private string TestForForwardBarcode(string sequence)
        {
            bool testseq = false;
            string barcode = "";
            foreach (Sample s in sampleList)
            {
                if (sequence.StartsWith(s.fwdBarcode))
                {
                        testseq = TestForPrimer(sequence.Substring(s.fwdBarcode.Length), linkerPrimerList);
                        if (!testseq)
                        {
                            break;
                        }
                       
                   
                        barcode = s.fwdBarcode;
                        break;
                    
                }

            }
            // This also covers reads that match no barcode, where testseq was never set.
            if (!testseq)
            {
                barcode = "";
            }

            return barcode;
        }
        /// <summary>
        /// Works like the overload above over dt's BarcodeSequence column; barcode holds each row's
        /// value as the loop goes, so the reset below is what turns a miss into "".
        /// </summary>
        private string TestForForwardBarcode(string sequence, DataTable dt, List<string> linkerprimers, List<string> reverseprimers)
        {
            bool testseq = false;
            string barcode = "";
            
            foreach (DataRow dr in dt.Rows)
            {
                barcode = dr.Field<string>("BarcodeSequence");

                if (sequence.StartsWith(barcode))
                {
                    testseq = TestForPrimer(sequence.Substring(barcode.Length), linkerprimers);
                    break;


                }

            }
            if (!testseq)
            {
                barcode = "";
            }

            return barcode;
        }

        /// <summary>
        /// Looks for the reverse barcode at the start of the string that
        /// RevAndComp.ReverseAndComplement makes from the read, trying only the samples whose
        /// forward barcode equals fbarcode.
        /// </summary>
        private string TestForReverseBarcode(string sequence, string fbarcode)
        {
            bool testpass = false;
            string barcode = "";

            // Trailing \n and then \r are removed first, so line-end characters are not carried
            // into the transformed string.
            string seq = sequence.TrimEnd('\n');
            string seqrevcomp = RevAndComp.ReverseAndComplement(seq.TrimEnd('\r'));

            List<Sample> lst = new List<Sample>();

            // use only sample list with correct forward 
            foreach (Sample s in sampleList)
            {
                if (s.fwdBarcode == fbarcode)
                {
                    lst.Add(s);
                }
            }

            
            foreach (Sample s in lst)
            {
                barcode = s.revBarcode;
                int diff;

                // If the barcode is not at position 0, positions 1 to 5 of the same reverse
                // complement are tried, so a barcode starting there is still found.
                if (seqrevcomp.StartsWith(barcode))
                {
                    testpass = TestForPrimer(seqrevcomp.Substring(barcode.Length), reversePrimerList);
                   
                }
                else
                {
                    for(diff = 1; diff <= 5 && !testpass; diff++)
                    {
                        if (seqrevcomp.Substring(diff).StartsWith(barcode))
                        {
                            testpass = TestForPrimer(seqrevcomp.Substring(diff + barcode.Length), reversePrimerList);
                        }
                    }
                }
                // The first candidate that passes its primer check is the answer.
                if (testpass)
                {
                    break;
                }
            }
            // Returns "" when no candidate passed its primer check.
            if (!testpass)
            {
                barcode = "";
            }

            return barcode;
        }
        /// <summary>
        /// Runs the same search as the overload above, building the candidate Sample records from
        /// dt's BarcodeSequence, ReverseBarcode and #SampleID columns.
        /// </summary>
        private string TestForReverseBarcode(string sequence, string fbarcode, DataTable dt, List<string> linkerprimers, List<string> reverseprimers)
        {
            bool testpass = false;
            string barcode = "";

            string seq = sequence.TrimEnd('\n');
            string seqrevcomp = RevAndComp.ReverseAndComplement(seq.TrimEnd('\r'));


            List<Sample> lst = new List<Sample>();

            // use only sample list with correct forward 
            foreach (DataRow dr in dt.Rows)
            {
                String forbarcode = dr.Field<string>("BarcodeSequence");

                if (forbarcode == fbarcode)
                {
                    lst.Add(new Sample
                    {
                        fwdBarcode = dr.Field<string>("BarcodeSequence"),
                     revBarcode = dr.Field<string>("ReverseBarcode"),
                        SampleID = dr.Field<string>("#SampleID")
                    });

                }
            }

            
            foreach (Sample s in lst)
            {
                barcode = s.revBarcode;

                if (seqrevcomp.StartsWith(barcode))
                {

                    testpass = TestForPrimer(seqrevcomp.Substring(barcode.Length), reverseprimers);

                }
                else
                {
                    for (int diff = 1; diff <= 5 && !testpass; diff++)
                    {
                        if (seqrevcomp.Substring(diff).StartsWith(barcode))
                        {

                            testpass = TestForPrimer(seqrevcomp.Substring(diff + barcode.Length), reverseprimers);
                        }
                    }
                }
                if (testpass)
                {
                    break;
                }
            }
            if (!testpass)
            {
                barcode = "";
            }

            return barcode;
        }


        /// <summary>
        /// Compares the first n bases of sequence with each variant, where n is the first variant's
        /// length, so all variants are assumed equally long. Sequence must be strictly longer than
        /// n, so a read that ends right after the primer fails.
        /// </summary>
        private bool  TestForPrimer(string sequence,List<String> primerList)
        {
            bool isMatch = false;
            
            if (sequence.Length > primerList[0].Length)
            {
                String subseq = sequence.Substring(0, primerList[0].Length);
                int difference = 0;
                foreach (String p in primerList)
                {
                    if (subseq == p)
                    {
                        isMatch = true;
                        break;
                    }
                    // A variant counts if its positional mismatch count is at most
                    // GlobalValues.primerDiffThreshold. For example, with a threshold of 1,
                    // GTGCTAGC against GTGCCAGC has one difference and matches; the exact-match
                    // check above only short-cuts the zero case.
                    difference = ArrayDifference.ArrayDiffCount(subseq, p);
                    if (difference <= GlobalValues.primerDiffThreshold)
                    {
                        isMatch = true;
                        break;
                    }
                }
                
            }
            return isMatch;
        }

        /// <summary>
        /// Applies the same test as TestForPrimer but returns the read's own prefix, keeping any
        /// mismatched bases, rather than the list entry; returns null if the read is too short or
        /// no variant is close enough.
        /// </summary>
        static public string GetPrimerFromSequence(String sequence,List<String> primerList)
        {
            string primer= null;

            if(sequence.Length > primerList[0].Length)
            {
                string testPrimer = sequence.Substring(0, primerList[0].Length);
                int dist = 0;

                foreach(string s in primerList)
                {
                    if (testPrimer == s)
                    {
                        primer= testPrimer;
                        break;
                    }
                    dist = ArrayDifference.ArrayDiffCount(testPrimer, s);

                    if (dist <= GlobalValues.primerDiffThreshold)
                    {
                        primer = testPrimer;
                        break;
                    }
                }
            }

            return primer;
        }
        /// <summary>
        /// One forward and reverse barcode pair with its sample; the reverse search filters these
        /// by fwdBarcode.
        /// </summary>
        public struct Sample
        {
            public string SampleID;
            public string fwdBarcode;
            public string revBarcode;
        }

    }

    public static class Converters
    {
        /// <summary>
        /// Subtracts 33 from the character code and appends a space separator; for example, 'I'
        /// (73) gives "40 ".
        /// </summary>
        public static String ConvertToQual(char ch)
        {
            
            var st = new StringBuilder();
            var x = Convert.ToInt32(ch);
            var y = x - 33;
            
            st.Append(y);
            st.Append(" ");

            return st.ToString();
        }

        public static char ConvertFromQual(String score)
        {
            char ch = '\x00';
            // A "\r\n" token maps to '\0' rather than to a score; any other non-numeric text makes
            // Convert.ToInt32 throw FormatException.
            if (score != "\r\n")
            {
                int x = Convert.ToInt32(score);
                // Adds the 33 offset back, so "40" gives 'I'.
                int y = x + 33;
                 ch = (char)y;
            }

            return ch;
        }

        public static string ConvertFaQualToFastqQuality(String qual)
        {
            var st = new StringBuilder();

            // Values are separated by any white space, line breaks included; the empty tokens
            // that repeated or trailing separators yield are skipped, so "40 30\n20 10 \n"
            // becomes "I?5+".
            foreach (string s in qual.Split((char[])null))
            {
                if (!String.IsNullOrEmpty(s))
                {
                    char ch = ConvertFromQual(s);

                    st.Append(ch.ToString());
                }
            }
            
            return st.ToString();
        }

        public static string ConvertFastqQualityToFaQual(String quality)
        {
            var st = new StringBuilder();
            // Reverses the conversion above, and the output keeps a trailing space; for example,
            // "I?" gives "40 30 ".
            foreach (char ch in quality.ToCharArray())
            {
                st.Append(ConvertToQual(ch));
            }
            return st.ToString();
        }
    }
}
