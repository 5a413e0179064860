/*
 * Jobs 5 to 7: sample sheets, barcode and primer search on reads, and per-sample output files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and calls Dispose after it, so static state
    /// changed by one test is reset before the next.
    /// </summary>
    public class BarcodeTests : IDisposable
    {
        internal const string Header = "#SampleID\tBarcodeSequence\tLinkerPrimerSequence\tBarcodeName\tReversePrimer\tProjectName\tDescription";
        /// <summary>
        /// Both primer columns hold IUPAC ambiguity letters (M, H, V, W), which ReadBarcodeFile
        /// expands into every concrete primer.
        /// </summary>
        internal const string Sheet = Header + "\n"
            + "s1\tACGT\tGTGCCAGCMGCCGCGGTAA\tBC1\tGGACTACHVGGGTWTCTAAT\tP\tfirst\n"
            + "s2\tTTGA\tGTGCCAGCMGCCGCGGTAA\tBC2\tGGACTACHVGGGTWTCTAAT\tP\tsecond\n";
        // One variant of each primer, and an insert between them.
        internal const string Linker = "GTGCCAGCAGCCGCGGTAA";
        /// <summary>
        /// This is the degenerate reverse primer with H, V and W each read as A.
        /// </summary>
        internal const string ReversePrimer = "GGACTACAAGGGTATCTAAT";
        internal const string Insert = "TACGGAGGGTGCAAGCGTTAATC";

        /// <summary>
        /// Each instance gets its own fresh folder, so files written by different tests do not
        /// collide.
        /// </summary>
        private readonly string dir = TestFiles.NewDir();

        public void Dispose()
        {
            // These three statics are shared by all Barcode objects; the threshold goes back to 2,
            // the value the primer tests below expect.
            Barcode.sampleList = null;
            GlobalValues.primerDiffThreshold = 2;
            GlobalValues.outputFormat = null;
        }

        internal static List<Barcode> ReadSheet(string dir)
        {
            return Barcode.ReadBarcodeFile(TestFiles.Write(dir, "sheet.txt", Sheet));
        }

        /// <summary>
        /// This builds the read a double-barcoded amplicon gives. The forward barcode, linker and
        /// insert come first, then the reverse complement of the reverse barcode plus reverse
        /// primer. With rev "AAAA" the read therefore ends in "TTTT".
        /// </summary>
        private static string DoubleRead(string fwd, string rev)
        {
            return fwd + Linker + Insert + RevAndComp.ReverseAndComplement(rev + ReversePrimer);
        }

        [Fact]
        public void ReadBarcodeFileTextGivesOneBarcodePerSample()
        {
            List<Barcode> barcodes = ReadSheet(dir);

            Assert.Equal(2, barcodes.Count);
            Assert.Equal("s2", barcodes[1].SampleId);
            Assert.Equal("TTGA", barcodes[1].BarcodeSequence);
            Assert.Equal("GGACTACHVGGGTWTCTAAT", barcodes[1].ReversePrimer);
            Assert.Equal("second", barcodes[1].Description);
            // Primer variants are built on the first Barcode only.
            Assert.Equal(new[] { "GTGCCAGCAGCCGCGGTAA", "GTGCCAGCCGCCGCGGTAA" }, barcodes[0].linkerPrimerList);
            // H has three choices, V three and W two, so 3 × 3 × 2 = 18 reverse variants; M has
            // two, which gives the two linker variants above.
            Assert.Equal(18, barcodes[0].reversePrimerList.Count);
            Assert.Null(barcodes[1].linkerPrimerList);
        }

        [Fact]
        public void ReadBarcodeFileWorkbookReadsColumnsByName()
        {
            // The workbook has a ReverseBarcode column, which the text sheet lacks, and its
            // columns are found by their header names rather than by position.
            List<Barcode> barcodes = Barcode.ReadBarcodeFile(TestFiles.Data("samples.xlsx"));

            Assert.Equal(2, barcodes.Count);
            Assert.Equal("s1", barcodes[0].SampleId);
            Assert.Equal("ACGT", barcodes[0].BarcodeSequence);
            Assert.Equal("BC2", barcodes[1].BarcodeName);
            Assert.Equal("AAAA", barcodes[0].ReverseBarcode);
            Assert.Equal(2, barcodes[0].linkerPrimerList.Count);
        }

        [Fact]
        public void ReadBarcodeFileErrorsAndOtherExtensions()
        {
            // A sheet without samples has no first Barcode to hold the primer variants.
            string empty = TestFiles.Write(dir, "empty.txt", Header + "\n");
            // A line with only two tab fields fails because the fields are read by position, up to
            // the description column.
            Assert.Throws<ArgumentOutOfRangeException>(() => Barcode.ReadBarcodeFile(empty));
            string shortLine = TestFiles.Write(dir, "short.txt", "s1\tACGT\n");
            Assert.Throws<IndexOutOfRangeException>(() => Barcode.ReadBarcodeFile(shortLine));

            // The table overload leaves the table alone for an extension it does not know.
            DataTable dt = new DataTable("Mine");
            // ".csv" is not one of the handled extensions, so the table keeps its name and
            // contents.
            Barcode.ReadBarcodeFile(TestFiles.Write(dir, "sheet.csv", Sheet), ref dt);
            Assert.Equal("Mine", dt.TableName);
        }

        [Fact]
        public void ReadBarcodeFileIntoTableKeepsTheHeaderColumns()
        {
            DataTable dt = null;
            // Given a null table, the overload creates one named "Metadata". Its columns keep the
            // header's names, including the leading "#".
            Barcode.ReadBarcodeFile(TestFiles.Write(dir, "sheet.txt", Sheet), ref dt);
            Assert.Equal("Metadata", dt.TableName);
            Assert.Equal(7, dt.Columns.Count);
            Assert.Equal("s2", dt.Rows[1]["#SampleID"]);

            // The same table is reused, and its row count is 2 after this read, not the 2 + 2 that
            // appending would give.
            Barcode.ReadBarcodeFile(TestFiles.Data("samples.xlsx"), ref dt);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("CCCC", dt.Rows[1]["ReverseBarcode"]);
        }

        [Fact]
        public void CheckSequenceForBarcodeFindsTheForwardBarcode()
        {
            Barcode matcher = ReadSheet(dir)[0];
            // CheckSequenceForBarcode looks barcodes up in this static list, not in the sheet, so
            // the list is filled by hand here.
            Barcode.sampleList = new List<Barcode.Sample>
            {
                new Barcode.Sample { SampleID = "s1", fwdBarcode = "ACGT", revBarcode = "AAAA" },
                new Barcode.Sample { SampleID = "s2", fwdBarcode = "TTGA", revBarcode = "CCCC" }
            };

            Barcode.ReturnData rd = matcher.CheckSequenceForBarcode("TTGA" + Linker + Insert);
            Assert.True(rd.hasBarcode);
            Assert.Equal("TTGA", rd.fwdBarcode);
            // A read that is not double-barcoded reports its reverse barcode as an empty string,
            // not null.
            Assert.Equal("", rd.revBarcode);

            // A leading N is retried as A, C, G and T.
            Assert.Equal("ACGT", matcher.CheckSequenceForBarcode("NCGT" + Linker + Insert).fwdBarcode);
            // A read that begins with four N bases matches no sample.
            Assert.False(matcher.CheckSequenceForBarcode("NNNN" + Linker + Insert).hasBarcode);
        }

        [Fact]
        public void PrimerMustBeWithinTheThresholdAndFollowedByBases()
        {
            Barcode matcher = ReadSheet(dir)[0];
            Barcode.sampleList = new List<Barcode.Sample> { new Barcode.Sample { SampleID = "s1", fwdBarcode = "ACGT", revBarcode = "AAAA" } };
            // This primer differs from Linker only in its last two bases (TAA against TTT).
            // Against the C variant of M it differs in three.
            string twoOff = "GTGCCAGCAGCCGCGGTTT";
            // Here the last three bases differ (TAA against CCC), which is one more mismatch than
            // the threshold of 2 allows.
            string threeOff = "GTGCCAGCAGCCGCGGCCC";

            Assert.True(matcher.CheckSequenceForBarcode("ACGT" + twoOff + Insert).hasBarcode);
            Assert.False(matcher.CheckSequenceForBarcode("ACGT" + threeOff + Insert).hasBarcode);
            // A primer passes while its mismatch count is at most the threshold, so lowering it to
            // 1 rejects the two-mismatch primer.
            GlobalValues.primerDiffThreshold = 1;
            Assert.False(matcher.CheckSequenceForBarcode("ACGT" + twoOff + Insert).hasBarcode);
            // A read that ends right after the primer fails.
            Assert.False(matcher.CheckSequenceForBarcode("ACGT" + Linker).hasBarcode);
        }

        [Fact]
        public void DoubleBarcodesReturnTheFirstReverseBarcodeThatPasses()
        {
            Barcode matcher = ReadSheet(dir)[0];
            // doublebarcoded is a field on this one Barcode, and only it switches on the
            // reverse-barcode search.
            matcher.doublebarcoded = true;
            Barcode.sampleList = new List<Barcode.Sample>
            {
                new Barcode.Sample { SampleID = "s1", fwdBarcode = "ACGT", revBarcode = "AAAA" },
                new Barcode.Sample { SampleID = "s2", fwdBarcode = "ACGT", revBarcode = "CCCC" }
            };

            Barcode.ReturnData rd = matcher.CheckSequenceForBarcode(DoubleRead("ACGT", "AAAA"));
            Assert.True(rd.hasBarcode);
            Assert.Equal("AAAA", rd.revBarcode);
            Assert.Equal("CCCC", matcher.CheckSequenceForBarcode(DoubleRead("ACGT", "CCCC")).revBarcode);
            // The reverse barcode may start up to five bases in.
            Assert.Equal("CCCC", matcher.CheckSequenceForBarcode(DoubleRead("ACGT", "CCCC") + "TTT").revBarcode);

            // No sample has reverse barcode GGGG. The forward barcode is still reported while
            // hasBarcode is false and revBarcode empty.
            rd = matcher.CheckSequenceForBarcode(DoubleRead("ACGT", "GGGG"));
            Assert.False(rd.hasBarcode);
            Assert.Equal("ACGT", rd.fwdBarcode);
            Assert.Equal("", rd.revBarcode);
        }

        [Fact]
        public void CheckSequenceForBarcodeOverATableUsesItsOwnPrimerLists()
        {
            // The sheet gains a ReverseBarcode column, the one the table overload reads reverse
            // barcodes from.
            string sheet = TestFiles.Write(dir, "double.txt", Header + "\tReverseBarcode\n"
                + "s1\tACGT\tGTGCCAGCMGCCGCGGTAA\tBC1\tGGACTACHVGGGTWTCTAAT\tP\tfirst\tAAAA\n"
                + "s2\tACGT\tGTGCCAGCMGCCGCGGTAA\tBC2\tGGACTACHVGGGTWTCTAAT\tP\tsecond\tCCCC\n");
            DataTable dt = null;
            Barcode.ReadBarcodeFile(sheet, ref dt);
            var cleanup = new SequenceCleanup();
            // These are the same primer variants ReadBarcodeFile stores on the first Barcode. They
            // are passed in here because a new Barcode() has no lists of its own.
            List<string> linkers = cleanup.BuildReplacementSequences("GTGCCAGCMGCCGCGGTAA");
            List<string> reverses = cleanup.BuildReplacementSequences("GGACTACHVGGGTWTCTAAT");

            Barcode single = new Barcode();
            // The table overload retries the leading N just as the static-list overload does.
            Barcode.ReturnData rd = single.CheckSequenceForBarcode("NCGT" + Linker + Insert, dt, linkers, reverses);
            Assert.True(rd.hasBarcode);
            Assert.Equal("ACGT", rd.fwdBarcode);

            Barcode dual = new Barcode { doublebarcoded = true };
            rd = dual.CheckSequenceForBarcode(DoubleRead("ACGT", "CCCC"), dt, linkers, reverses);
            Assert.True(rd.hasBarcode);
            Assert.Equal("CCCC", rd.revBarcode);
            Assert.Equal("AAAA", dual.CheckSequenceForBarcode(DoubleRead("ACGT", "AAAA"), dt, linkers, reverses).revBarcode);
            // TTTT is not a forward barcode in the table, so the double-barcoded search never
            // starts.
            Assert.False(dual.CheckSequenceForBarcode("TTTT" + Linker + Insert, dt, linkers, reverses).hasBarcode);
        }

        [Fact]
        public void GetPrimerFromSequenceReturnsTheReadsOwnPrefix()
        {
            List<string> linkers = ReadSheet(dir)[0].linkerPrimerList;
            // The read has T where the variants have A or C, one mismatch. The result is the
            // read's own bases, not the list entry they matched.
            Assert.Equal("GTGCCAGCTGCCGCGGTAA", Barcode.GetPrimerFromSequence("GTGCCAGCTGCCGCGGTAA" + Insert, linkers));
            // As with CheckSequenceForBarcode, a primer with no bases after it gives no match.
            Assert.Null(Barcode.GetPrimerFromSequence("GTGCCAGCTGCCGCGGTAA", linkers));
            // A read that does not start with a primer gives null.
            Assert.Null(Barcode.GetPrimerFromSequence(Insert + Insert, linkers));
        }

        [Fact]
        public void SetBCDataWritesFastaAndQualFiles()
        {
            List<Barcode> barcodes = ReadSheet(dir);
            string output = dir + Path.DirectorySeparatorChar;
            // This earlier content must not survive, since the writers replace the file rather
            // than append to it.
            File.WriteAllText(output + "s1.fasta", "earlier run");
            // "fasta" gives each sample a .fasta writer in R1OutSW and a .qual writer in R2OutSW.
            GlobalValues.outputFormat = "fasta";

            barcodes[0].SetBCData(ref barcodes, output);
            barcodes[0].R1OutSW.WriteLine(">r1");
            barcodes[0].R2OutSW.WriteLine("40 30");
            barcodes[0].CloseOutputStreams(barcodes);

            Assert.Equal(">r1\n", File.ReadAllText(output + "s1.fasta"));
            Assert.Equal("40 30\n", File.ReadAllText(output + "s1.qual"));
            // A sample that gets no reads still has an empty file.
            Assert.Equal("", File.ReadAllText(output + "s2.fasta"));
        }

        [Fact]
        public void SetBCDataWritesOneFastqFilePerSample()
        {
            List<Barcode> barcodes = ReadSheet(dir);
            string output = dir + Path.DirectorySeparatorChar;
            GlobalValues.outputFormat = "fastq";

            barcodes[0].SetBCData(ref barcodes, output);
            // In fastq mode there is no second writer, so R2OutSW stays null.
            Assert.Null(barcodes[1].R2OutSW);
            barcodes[1].R1OutSW.WriteLine("@r1");
            barcodes[0].CloseOutputStreams(barcodes);
            Assert.Equal("@r1\n", File.ReadAllText(output + "s2.fastq"));

            // The writers were closed above, and SetBCData can open them again. With casavaFormat
            // the first sample's file is named s1_S1_L001_R1_001.fastq.
            barcodes[0].casavaFormat = true;
            barcodes[0].SetBCData(ref barcodes, output);
            barcodes[0].CloseOutputStreams(barcodes);
            Assert.True(File.Exists(output + "s1_S1_L001_R1_001.fastq"));
        }
    }
}
