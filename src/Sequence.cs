/*
 * Turns sequence files into lists of Sequence objects and ties each read to a sample. The readers
 * walk a file record by record, two lines per record for FastA-style files and four for fastq.
 * Each header line goes through GetSeqID, whose field layout is chosen by
 * GlobalValues.MachineType, and a short definition string is rebuilt from the parsed fields. The
 * barcode methods then fill Barcode and SampleName, either from a "sample::" prefix on the header
 * or by matching the start of the read, and in fastq also its reverse complement.
 * GlobalValues.MachineType must be set before any of these calls, since every parse and format
 * step switches on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PribeVio
{
    /// <summary>
    /// Holds one read: its header, definition, bases, qualities and the barcode and sample it was
    /// matched to. The instance methods that read files build and return new Sequence objects
    /// rather than filling this one, so any instance, even an empty one, can act as the reader.
    /// </summary>
    public class Sequence
    {
        /// <summary>
        /// Parsed header fields, one group per machine type. Only the group picked by
        /// GlobalValues.MachineType at parse time is filled; the others stay null. SampleName holds
        /// the text before a "::" separator when the header carried one.
        /// </summary>
        public struct SeqID
        {
            //Illumina
            public string IllumInstName;
            public string IllumRunID;
            public string IllumFlowCellID;
            public string IllumFlowCellLane;
            public string IllumTileNumber;
            public string IllumXCoord;
            public string IllumYCoord;
            public string IllumPrMem;
            public string IllumFiltered;
            public string IllumCtrlBits;
            public string IllumIdxSeq;

            //454
            public string _454SeqID;
            public string _454Rank;
            public string _454xCoord;
            public string _454yCoord;
            public string _454length;

            //PacBio
            public string PacBioMovieName;
            public string PacBioHoleNumber;
            public string PacBioStart;

            //Ion Torrent
            public string IonTRunID;
            public string IonTRowCoord;
            public string IonTColCoord;

            //Pr file specific stuff
            public string SampleName;
        }

        private SeqID _seqID;
        private string _Read;
        private string _SeqDef;
        private string _SeqHeader;
        private string _SeqData;
        private string _SeqComment;
        private string _SeqQuality;
        private bool _hasBarcode;
        private string _Barcode;
        private string _BCQuality;
        private string _SampleName;
        private Barcode _BC;
        public SeqID seqID { get { return _seqID; } set { _seqID = value; } }
        public string Read { get { return _Read; } set { _Read = value; } }
        public string SeqDef { get { return _SeqDef; } set { _SeqDef = value; } }
        public string Barcode { get { return _Barcode; } set { _Barcode = value; } }
        public string BCQuality { get { return _BCQuality; } set { _BCQuality = value; } }
        public string SampleName { get { return _SampleName; } set { _SampleName = value; } }
        public string SeqHeader { get { return _SeqHeader; } set { _SeqHeader = value; } }
        public string SeqData { get { return _SeqData; } set { _SeqData = value; } }
        public string SeqComment { get { return _SeqComment; } set { _SeqComment = value; } }
        public string SeqQuality { get { return _SeqQuality; } set { _SeqQuality = value; } }
        public bool hasBarcode { get { return _hasBarcode; } set { _hasBarcode = value; } }
        public Barcode BC { get { return _BC; } set { _BC = value; } }

        public Sequence()
        {

        }

        //this function is for the Fasta format used in that which tell which sample a sequence belongs to
        public List<Sequence> ReadDataFile(string filename, bool PRFile)
        {
            //file format for PR files is:
            //sample:seqheader(contains barcode in it). newline
            //sequence
            List<Sequence> lstSequences = new List<Sequence>();
            // Each record is taken as exactly two lines, header then bases. If the file ends right
            // after a header, ReadLine returns null and that last Sequence gets null SeqData. The
            // file is opened for reading only and shared, so a read-only file or one open in
            // another program can be read.
            try
            {
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BufferedStream bs = new BufferedStream(fs))
                using (StreamReader sr = new StreamReader(bs))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        Sequence seq = new Sequence();
                        SeqID seqid = new SeqID();
                        // For PR files the header must contain "::", because the two-argument
                        // GetSeqID parses only the part after it. The plain overload treats a
                        // "sample::" prefix as optional and strips it.
                        if (PRFile)
                        {
                            seqid = GetSeqID(line, PRFile);
                        }
                        else
                        {
                            seqid = GetSeqID(line);
                        }
                        // SeqDef is rebuilt from the parsed fields, not copied from the header, so
                        // it keeps only the identifying coordinates. An eleven-field header, for
                        // example, becomes seven colon-joined fields. Only SeqDef, Read, SeqHeader
                        // and SeqData are set on the new Sequence.
                        seq.SeqDef = FormatSequence(seqid);
                        // Every record from this reader is labelled as a first read.
                        seq.Read = "R1";
                        // SeqHeader keeps the full original line, including any "sample::" prefix;
                        // GetFastASeqBarcodes splits that prefix off later when PRFile is true.
                        seq.SeqHeader = line;
                        seq.SeqData = sr.ReadLine();

                        lstSequences.Add(seq);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string err = ex.Message;
                // A bare throw rethrows the original exception with its stack trace. By this point
                // the using blocks have already closed the file.
                throw;
            }

            return lstSequences;
        }


        /// <summary>
        /// Joins the fields of the current machine type's group into a definition string. The
        /// seven-field layout uses colons, the five-field layout spaces, the three-field
        /// movie/hole/start layout slashes, and the run/row/column layout colons. For example,
        /// fields M1, 7, FC, 1, 1101, 12, 50 give "M1:7:FC:1:1101:12:50". Any other MachineType
        /// value, including the merge variant that GetSeqID accepts, returns null.
        /// </summary>
        private string FormatSequence(SeqID smpl)
        {
            string ret = null;
            switch (GlobalValues.MachineType)
            {
                case "Illumina":
                    ret = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                        smpl.IllumInstName, smpl.IllumRunID, smpl.IllumFlowCellID,
                        smpl.IllumFlowCellLane, smpl.IllumTileNumber, smpl.IllumXCoord, smpl.IllumYCoord);
                    break;
                case "454":
                    ret = string.Format("{0} {1} {2} {3} {4}", smpl._454SeqID,
                        smpl._454Rank, smpl._454xCoord, smpl._454yCoord, smpl._454length);
                    break;
                case "PacBio":
                    ret = string.Format("{0}/{1}/{2}", smpl.PacBioMovieName, smpl.PacBioHoleNumber,
                        smpl.PacBioStart);
                    break;
                case "IonTorrent":
                    ret = string.Format("{0}:{1}:{2}", smpl.IonTRunID,
                        smpl.IonTRowCoord, smpl.IonTColCoord);
                    break;
            }
            return ret;
        }


        //this function is for the fasta format when the sample has already been separated
        public List<Sequence> ReadDataFile(string FastAFilename, List<Barcode> BarcodeList)
        {
            // Builds one Sequence per header line. The line after each header is kept as its bases,
            // so the loop lands on the next header. No barcode matching is done here.
            List<Sequence> lstSequences = new List<Sequence>();
            try
            {
                //we only need the data for FastA files with this function. No need for Fasta.qual files
                FileStream fs = File.Open(FastAFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BufferedStream bs = new BufferedStream(fs);
                StreamReader sr = new StreamReader(bs);
                string line;
                // ReadLine returns null at the end of the stream, which ends the loop. A header
                // with nothing after it still yields a Sequence.
                while ((line = sr.ReadLine()) != null)
                {
                    Sequence seq = new Sequence();
                    SeqID seqid = GetSeqID(line);

                    string definition = null;
                    // This switch repeats the formatting in FormatSequence inline; a change to one
                    // layout has to be made in both places, and in ReadFastqDataFile.
                    switch (GlobalValues.MachineType)
                    {
                        case "Illumina":
                            definition = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                                seqid.IllumInstName, seqid.IllumRunID, seqid.IllumFlowCellID,
                                seqid.IllumFlowCellLane, seqid.IllumTileNumber, seqid.IllumXCoord, seqid.IllumYCoord);
                            break;
                        case "454":
                            definition = string.Format("{0} {1} {2} {3} {4}", seqid._454SeqID,
                                seqid._454Rank, seqid._454xCoord, seqid._454yCoord, seqid._454length);
                            break;
                        case "PacBio":
                            definition = string.Format("{0}/{1}/{2}", seqid.PacBioMovieName, seqid.PacBioHoleNumber,
                                seqid.PacBioStart);
                            break;
                        case "IonTorrent":
                            definition = string.Format("{0}:{1}:{2}", seqid.IonTRunID,
                                seqid.IonTRowCoord, seqid.IonTColCoord);
                            break;
                    }
                    seq.SeqDef = definition;
                    seq.Read = "R1";
                    seq.SeqHeader = line;

                    //form the sequence
                    seq.SeqData = sr.ReadLine();
                    lstSequences.Add(seq);
                }
                // Closing the reader also closes the streams beneath it, so the two later Close
                // calls find them already closed.
                sr.Close();
                bs.Close();
                fs.Close();

            }
            catch (System.Exception ex)
            {
                string err = ex.Message;
                throw;
            }

            return lstSequences;
        }


        //this function is for the fastq format
        public List<Sequence> ReadFastqDataFile(string filename)
        {
            //file format for fastq files is:
            //@sample.fastq::instrument:run:flowcell:lane:tile:x:y read:filtered:control:index newline
            //sequence newline
            //+ newline
            //qualities newline
            List<Sequence> lstSequences = new List<Sequence>();
            try
            {
                // A fastq record spans four lines: a header, the bases, a "+" separator and the
                // qualities. Only the header is parsed here; the bases and qualities are kept as
                // read.
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BufferedStream bs = new BufferedStream(fs))
                using (StreamReader sr = new StreamReader(bs))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        Sequence seq = new Sequence();
                        SeqID seqid = GetSeqID(line);
                        string definition = null;
                        switch (GlobalValues.MachineType)
                        {
                            // The merge variant shares the seven-field definition, because
                            // GetSeqID fills only those seven fields for it.
                            case "IlluminaMerge":
                            case "Illumina":
                                definition = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                                    seqid.IllumInstName, seqid.IllumRunID, seqid.IllumFlowCellID,
                                    seqid.IllumFlowCellLane, seqid.IllumTileNumber, seqid.IllumXCoord, seqid.IllumYCoord);
                                break;
                            case "454":
                                definition = string.Format("{0} {1} {2} {3} {4}", seqid._454SeqID,
                                    seqid._454Rank, seqid._454xCoord, seqid._454yCoord, seqid._454length);
                                break;
                            case "PacBio":
                                definition = string.Format("{0}/{1}/{2}", seqid.PacBioMovieName, seqid.PacBioHoleNumber,
                                    seqid.PacBioStart);
                                break;
                            case "IonTorrent":
                                definition = string.Format("{0}:{1}:{2}", seqid.IonTRunID,
                                    seqid.IonTRowCoord, seqid.IonTColCoord);
                                break;
                        }
                        seq.SeqDef = definition;
                        seq.Read = "R1";
                        seq.SeqHeader = line;
                        //form the sequence
                        seq.SeqData = sr.ReadLine();
                        // These read the separator and keep the quality line. In a truncated last
                        // record they return nulls, and the next ReadLine at the loop head ends
                        // the loop.
                        line = sr.ReadLine();
                        seq.SeqQuality = sr.ReadLine();
                        lstSequences.Add(seq);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string err = ex.Message;
                throw;
            }

            return lstSequences;
        }

        /// <summary>
        /// This creates a Sequence object based on an SequenceID
        /// </summary>
        /// <param name="line"></param>
        /// <param name="Read"></param>
        /// <returns></returns>
        public static Sequence MakeSeq(string line, string Read)
        {
            // Picks a layout by counting tokens after colons become spaces, not by reading
            // MachineType. One token means a slash-separated id, three a run:row:column id, and
            // eleven a full header with read, filter, control and index fields. Any other count
            // leaves SeqDef null and the SeqID empty.
            string Trimmedline = null;
            string strDef = null;
            Sequence seq = new Sequence();
            SeqID seqid = new SeqID();
            Trimmedline = line.Replace(':', ' ');
            string[] strDelimiters = Trimmedline.Split(' ');
            if (strDelimiters.Length == 1)//which will be pacbio
            {
                // With a single token the line is split on '/', so it needs at least one slash or
                // reading index 1 throws. For example, "movie/42/0_100" gives name "movie" and
                // hole "42". PacBioStart stays unset and SeqDef is the whole line.
                strDelimiters = line.Split('/');
                seqid.PacBioMovieName = strDelimiters[0];
                seqid.PacBioHoleNumber = strDelimiters[1];
                strDef = line;
            }
            else if (strDelimiters.Length == 3)//which will be ion_torrent
            {
                seqid.IonTRunID = strDelimiters[0];
                // The second token is the row and the third the column, as in GetSeqID.
                seqid.IonTRowCoord = strDelimiters[1];
                seqid.IonTColCoord = strDelimiters[2];
                strDef = string.Format("{0}:{1}:{2}", strDelimiters[0], strDelimiters[1], strDelimiters[2]);
            }
            else if (strDelimiters.Length == 11)//which will be illumina
            {
                seqid.IllumInstName = strDelimiters[0];
                seqid.IllumRunID = strDelimiters[1];
                seqid.IllumFlowCellID = strDelimiters[2];
                seqid.IllumFlowCellLane = strDelimiters[3];
                seqid.IllumTileNumber = strDelimiters[4];
                seqid.IllumXCoord = strDelimiters[5];
                seqid.IllumYCoord = strDelimiters[6];
                seqid.IllumPrMem = strDelimiters[7];
                seqid.IllumFiltered = strDelimiters[8];
                seqid.IllumCtrlBits = strDelimiters[9];
                seqid.IllumIdxSeq = strDelimiters[10];
                // SeqDef keeps only the first seven tokens. For example, "M1:7:FC:1:1101:12:50
                // 1:N:0:ACGT" splits into eleven tokens and becomes "M1:7:FC:1:1101:12:50".
                strDef = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}", strDelimiters[0],
                    strDelimiters[1], strDelimiters[2], strDelimiters[3],
                    strDelimiters[4], strDelimiters[5], strDelimiters[6]);
            }

            seq.SeqDef = strDef;
            seq.seqID = seqid;
            seq.SeqHeader = line;
            seq.Read = Read;

            return seq;
        }

        public Sequence MakeSeq(Sequence seq, string sequenceline, string qualityline, List<Barcode> lstBarcode)
        {
            //populate the next line of sequence
            // The caller's Sequence is modified in place as well as returned.
            seq.SeqData = sequenceline;
            seq.SeqQuality = qualityline;

            // Barcode assignment here always uses the prefix-matching path, with PRFile false.
            GetFastASeqBarcodes(seq, lstBarcode, false);

            return seq;
        }




        private void GetFastASeqBarcodes(List<Sequence> lstSeq, List<Sequence> lstQual, List<Barcode> lstBarcode)
        {
            // Tags each read with the first barcode, in list order, that its bases start with.
            // When one barcode is a prefix of another, list order decides which one wins. Reads
            // with no match keep their earlier Barcode and SampleName.
            foreach (Sequence seq in lstSeq)
            {
                foreach (Barcode barcode in lstBarcode)
                {
                    if (seq.SeqData.StartsWith(barcode.BarcodeSequence))
                    {
                        seq.Barcode = barcode.BarcodeSequence;
                        seq.SampleName = barcode.SampleId;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// this function populates the Barcode and SampleName for the sequence in the case of a FastA formatted file 
        /// </summary>
        /// <param name="seq"></param>
        /// <param name="lstBarcode"></param>
        public void GetFastASeqBarcodes(Sequence seq, List<Barcode> lstBarcode, bool PRFile)
        {
            if (PRFile)
            {
                // A PR header carries the sample before "::", for example "s1::M1:7:..." gives
                // "s1", so the barcode is looked up by sample id rather than by sequence. First
                // throws InvalidOperationException when no barcode has that SampleId.
                seq.SampleName = seq.SeqHeader.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                seq.Barcode = lstBarcode.Where(x => x.SampleId == seq.SampleName).First().BarcodeSequence;
            }
            else
            {
                // Barcodes are tried in list order, and a direct prefix match ends the search.
                bool found = false;
                foreach (Barcode barcode in lstBarcode)
                {
                    if (seq.SeqData.StartsWith(barcode.BarcodeSequence))
                    {
                        seq.Barcode = barcode.BarcodeSequence;
                        seq.SampleName = barcode.SampleId;
                        break;
                    }
                    //if the first base is ambiguous, there are four possible bases, so 
                    //shift them on and test to see if they match any of the barcodes
                    else if (seq.SeqData.StartsWith("N"))
                    {
                        foreach (char c in new char[] { 'A', 'C', 'G', 'T' })
                        {
                            // Only the first base is replaced, so "NNACG" tried with 'G' becomes
                            // "GNACG". The first barcode that matches ends the whole search.
                            string tmpData = c + seq.SeqData.Substring(1);
                            if (tmpData.StartsWith(barcode.BarcodeSequence))
                            {
                                seq.Barcode = barcode.BarcodeSequence;
                                seq.SampleName = barcode.SampleId;
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// this function populates the Barcode and SampleName for the sequence in the case of a Fastq formatted file 
        /// </summary>
        /// <param name="seq"></param>
        /// <param name="lstBarcode"></param>
        public void GetFastQSeqBarcodes(Sequence seq, List<Barcode> lstBarcode)
        {
            // For each barcode in turn, the read is tested forward first and then as its reverse
            // complement. The first hit in either orientation stops the search.
            foreach (Barcode barcode in lstBarcode)
            {
                if (seq.SeqData.StartsWith(barcode.BarcodeSequence))
                {
                    seq.Barcode = barcode.BarcodeSequence;
                    seq.SampleName = barcode.SampleId;
                    break;
                }
                else
                {
                    // The reverse complement is recomputed for every barcode tried, so the cost
                    // grows with the number of barcodes times the read length.
                    string tmpseq = RevAndComp.ReverseAndComplement(seq.SeqData);
                    if (tmpseq.StartsWith(barcode.BarcodeSequence))
                    {
                        seq.Barcode = barcode.BarcodeSequence;
                        seq.SampleName = barcode.SampleId;
                        // On a reverse hit the stored read is replaced by its reverse complement,
                        // and the qualities go through RevAndComp.ReverseString. Later steps then
                        // see the read in barcode orientation.
                        seq.SeqData = tmpseq;
                        seq.SeqQuality = RevAndComp.ReverseString(seq.SeqQuality);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Strips an optional "name::" prefix, turns colons and slashes into spaces, and assigns
        /// tokens by position for the current MachineType. If the chosen layout needs more tokens
        /// than the line has, IndexOutOfRangeException is thrown. An unknown MachineType returns an
        /// empty SeqID.
        /// </summary>
        public SeqID GetSeqID(string line)
        {
            //FlowCell lane:tile number:X position:Y position Exp. A1B1:1101:12:50
            string Trimmedline = null;
            string sampleName = null;
            SeqID seqid = new SeqID();
            //pull off any sample name before we do anything else to the line
            //file names may have spaces and thus screw this function up
            if(line.Contains("::"))
            {
                // The prefix is split off before the space split because a sample name may contain
                // spaces. For example, "s 1::M1:7:FC:1:1101:12:50 1:N:0:ACGT" gives sample "s 1".
                // Replace removes every copy of "s 1::" in the line, not only the first.
                sampleName = line.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                line = line.Replace(sampleName + "::", "");
            }

            // Slashes count as separators too, so "movie/42/0_100" yields three tokens. Two
            // separators in a row produce an empty token, which shifts every later position.
            Trimmedline = line.Replace(':', ' ').Replace("/", " ");
            string[] Delimeters = Trimmedline.Split(' ');

            switch(GlobalValues.MachineType)
            {
                // The merge variant reads only the first seven tokens and leaves SampleName unset,
                // so a header without the four trailing fields still parses.
                case "IlluminaMerge":
                    seqid.IllumInstName = Delimeters[0];
                    seqid.IllumRunID = Delimeters[1];
                    seqid.IllumFlowCellID = Delimeters[2];
                    seqid.IllumFlowCellLane = Delimeters[3];
                    seqid.IllumTileNumber = Delimeters[4];
                    seqid.IllumXCoord = Delimeters[5];
                    seqid.IllumYCoord = Delimeters[6];
                    break;
                case "Illumina":
                    seqid.IllumInstName = Delimeters[0];
                    seqid.IllumRunID = Delimeters[1];
                    seqid.IllumFlowCellID = Delimeters[2];
                    seqid.IllumFlowCellLane = Delimeters[3];
                    seqid.IllumTileNumber = Delimeters[4];
                    seqid.IllumXCoord = Delimeters[5];
                    seqid.IllumYCoord = Delimeters[6];
                    seqid.IllumPrMem = Delimeters[7];
                    seqid.IllumFiltered = Delimeters[8];
                    seqid.IllumCtrlBits = Delimeters[9];
                    seqid.IllumIdxSeq = Delimeters[10];
                    seqid.SampleName = sampleName;
                    break;
                case "454":
                    seqid._454SeqID = Delimeters[0];
                    seqid._454Rank = Delimeters[1];
                    seqid._454xCoord = Delimeters[2];
                    seqid._454yCoord = Delimeters[3];
                    seqid._454length = Delimeters[4];
                    seqid.SampleName = sampleName;
                    break;
                case "PacBio":
                    seqid.PacBioMovieName = Delimeters[0];
                    seqid.PacBioHoleNumber = Delimeters[1];
                    seqid.PacBioStart = Delimeters[2];

                    seqid.SampleName = sampleName;
                    break;
                case "IonTorrent":
                    seqid.IonTRunID = Delimeters[0];
                    seqid.IonTRowCoord = Delimeters[1];
                    seqid.IonTColCoord = Delimeters[2];
                    seqid.SampleName = sampleName;
                    break;
            }
            return seqid;
        }

        public SeqID GetSeqID(string line, bool prFile)
        {
            //FlowCell lane:tile number:X position:Y position Exp. A1B1:1101:12:50
            string Trimmedline = null;
            SeqID seqid = new SeqID();
            //when this function is called for a pr file, these lines will always have the sample name prepended
            //like this: sample1::Line

            string[] tmpdelimeters = line.Split(new string[] { "::" }, StringSplitOptions.None);
            // The line must contain "::". The text before the first one becomes SampleName, and
            // only the part after it is parsed. A header without "::" throws
            // IndexOutOfRangeException at index 1.
            seqid.SampleName = tmpdelimeters[0];

            Trimmedline = tmpdelimeters[1].Replace(':', ' ').Replace("/", " ");

            string[] Delimeters = Trimmedline.Split(' ');

            // MachineType values without a case here, the merge variant among them, return a SeqID
            // holding only SampleName.
            switch (GlobalValues.MachineType)
            {
                case "Illumina":
                    seqid.IllumInstName = Delimeters[0];
                    seqid.IllumRunID = Delimeters[1];
                    seqid.IllumFlowCellID = Delimeters[2];
                    seqid.IllumFlowCellLane = Delimeters[3];
                    seqid.IllumTileNumber = Delimeters[4];
                    seqid.IllumXCoord = Delimeters[5];
                    seqid.IllumYCoord = Delimeters[6];
                    seqid.IllumPrMem = Delimeters[7];
                    seqid.IllumFiltered = Delimeters[8];
                    seqid.IllumCtrlBits = Delimeters[9];
                    seqid.IllumIdxSeq = Delimeters[10];
                    break;
                case "454":
                    seqid._454SeqID = Delimeters[0];
                    seqid._454Rank = Delimeters[1];
                    seqid._454xCoord = Delimeters[2];
                    seqid._454yCoord = Delimeters[3];
                    seqid._454length = Delimeters[4];
                    break;
                case "PacBio":
                    seqid.PacBioMovieName = Delimeters[0];
                    seqid.PacBioHoleNumber = Delimeters[1];
                    seqid.PacBioStart = Delimeters[2];

                    break;
                case "IonTorrent":
                    seqid.IonTRunID = Delimeters[0];
                    seqid.IonTRowCoord = Delimeters[1];
                    seqid.IonTColCoord = Delimeters[2];
                    break;
            }
            return seqid;
        }
    }
}
