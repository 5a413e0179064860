/*
 * The library's start: splits a FASTQ file into one file per sample of a sample sheet and prints
 * how many reads each sample got.
 * Usage: Example.exe samples.txt reads.fastq outputFolder
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using PribeVio;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than three arguments the program prints the usage line and exits with
            // code 1; any arguments past the third are ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe samples.txt reads.fastq outputFolder");
                return 1;
            }
            // UTF8Encoding(false) writes no byte order mark, and UTF-8 output lets the box-drawing
            // characters of the count table at the end print as they are.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);

            List<Barcode> barcodes = Barcode.ReadBarcodeFile(args[0]);
            List<Sequence> reads = new Sequence().ReadFastqDataFile(args[1]);

            Directory.CreateDirectory(args[2]);
            // The folder is passed on with a trailing separator because SetBCData appends each
            // sample's file name straight onto it, as in output + "s1.fasta".
            string outputPath = Path.GetFullPath(args[2]) + Path.DirectorySeparatorChar;
            // This opens one writer per sample on the whole list. It must run after the folder
            // exists and before the loop writes to R1OutSW, and CloseOutputStreams further down
            // ends it.
            barcodes[0].SetBCData(ref barcodes, outputPath);

            DataTable counts = new DataTable("Counts");
            counts.Columns.Add("Sample");
            counts.Columns.Add("Reads", typeof(int));
            foreach (Barcode bc in barcodes)
            {
                counts.Rows.Add(bc.SampleId, 0);
            }
            // This extra row sits at index barcodes.Count, one past the sample rows, and counts
            // reads whose SampleName matches no sample.
            counts.Rows.Add("(no barcode)", 0);

            foreach (Sequence read in reads)
            {
                read.GetFastQSeqBarcodes(read, barcodes);
                int row = barcodes.FindIndex(b => b.SampleId == read.SampleName);
                if (row < 0)
                {
                    row = barcodes.Count;
                }
                else
                {
                    // Each read is written as the four FASTQ lines in order: header, bases, "+",
                    // then quality.
                    StreamWriter sw = barcodes[row].R1OutSW;
                    sw.WriteLine(read.SeqHeader);
                    sw.WriteLine(read.SeqData);
                    sw.WriteLine("+");
                    sw.WriteLine(read.SeqQuality);
                }
                // For example, two reads for s1 and one unmatched read leave s1 at 2 and "(no
                // barcode)" at 1.
                counts.Rows[row]["Reads"] = (int)counts.Rows[row]["Reads"] + 1;
            }
            // The writers buffer their output, so the files can be incomplete until they are
            // closed here.
            barcodes[0].CloseOutputStreams(barcodes);

            Console.WriteLine(DataUtility.CreateTextboxTable(counts));
            Console.WriteLine("Files written to " + outputPath);
            return 0;
        }
    }
}
