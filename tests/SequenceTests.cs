/*
 * Jobs 9 and 10: sequence files to Sequence objects, header fields by machine type, and reads
 * assigned to samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test, which puts the process-wide machine type back to
    /// Illumina after tests that change it.
    /// </summary>
    public class SequenceTests : IDisposable
    {
        /// <summary>
        /// The tests expect the text before the space as the definition, 50 as the Y coordinate, 0
        /// as the control bits and ACGT as the index sequence.
        /// </summary>
        private const string IlluminaHeader = "M1:7:FC:1:1101:12:50 1:N:0:ACGT";
        private readonly string dir = TestFiles.NewDir();

        public void Dispose()
        {
            GlobalValues.MachineType = "Illumina";
        }

        [Fact]
        public void ReadDataFileSplitsSampleHeaderFiles()
        {
            // Each record header here is a sample name, a double colon and then the read header,
            // with no '>' marker.
            string path = TestFiles.Write(dir, "pr.fasta", "s2::" + IlluminaHeader + "\nTTGAAC\ns1::" + IlluminaHeader + "\nACGTAA\n");
            List<Barcode> barcodes = BarcodeTests.ReadSheet(dir);
            var reader = new Sequence();

            // With true, SeqHeader keeps the sample prefix, while SeqDef holds only the part of
            // the read header before the space.
            List<Sequence> seqs = reader.ReadDataFile(path, true);

            Assert.Equal(2, seqs.Count);
            Assert.Equal("M1:7:FC:1:1101:12:50", seqs[0].SeqDef);
            Assert.Equal("s2::" + IlluminaHeader, seqs[0].SeqHeader);
            Assert.Equal("TTGAAC", seqs[0].SeqData);
            // Assignment is a separate step: the sample name comes from the header prefix, and the
            // barcode equals the first four bases, TTGA of TTGAAC.
            reader.GetFastASeqBarcodes(seqs[0], barcodes, true);
            Assert.Equal("s2", seqs[0].SampleName);
            Assert.Equal("TTGA", seqs[0].Barcode);
        }

        [Fact]
        public void ReadDataFileKeepsTheBasesOfEachRecord()
        {
            string path = TestFiles.Write(dir, "reads.fasta", ">" + IlluminaHeader + "\nACGTAA\n>" + IlluminaHeader + "\nTTGAAC\n");
            List<Barcode> barcodes = BarcodeTests.ReadSheet(dir);

            // The overload that takes the barcode list keeps the '>' in SeqDef and marks each
            // record as read R1.
            List<Sequence> seqs = new Sequence().ReadDataFile(path, barcodes);

            Assert.Equal(2, seqs.Count);
            Assert.Equal(">M1:7:FC:1:1101:12:50", seqs[0].SeqDef);
            Assert.Equal("R1", seqs[0].Read);
            Assert.Equal("TTGAAC", seqs[1].SeqData);
        }

        [Fact]
        public void ReadFastqDataFileKeepsBasesAndQualities()
        {
            // The file holds the reverse complement of barcode plus linker, so the sample is found
            // only after the bases are turned back.
            string read = RevAndComp.ReverseAndComplement("TTGA" + BarcodeTests.Linker);
            string qual = "ABCDEFGHIJKLMNOPQRSTUVW";
            string path = TestFiles.Write(dir, "reads.fastq", "@" + IlluminaHeader + "\n" + read + "\n+\n" + qual + "\n");
            List<Barcode> barcodes = BarcodeTests.ReadSheet(dir);
            var reader = new Sequence();

            Sequence seq = reader.ReadFastqDataFile(path)[0];
            Assert.Equal(read, seq.SeqData);
            Assert.Equal(qual, seq.SeqQuality);
            // A file that another program holds open is still read.
            using (File.OpenRead(path))
            {
                Assert.Single(reader.ReadFastqDataFile(path));
            }

            // Found on the reverse complement, which then replaces the bases; qualities reverse.
            reader.GetFastQSeqBarcodes(seq, barcodes);
            Assert.Equal("s2", seq.SampleName);
            Assert.Equal("TTGA" + BarcodeTests.Linker, seq.SeqData);
            // Reversing A to W gives W to A, so each quality still sits at the same place as its
            // base after the bases are reversed.
            Assert.Equal("WVUTSRQPONMLKJIHGFEDCBA", seq.SeqQuality);
        }

        /// <summary>
        /// Only the Illumina header with a space loses the text after it. The merged, 454, PacBio
        /// and IonTorrent headers come back whole, '@' included.
        /// </summary>
        [Theory]
        [InlineData("Illumina", "@M1:7:FC:1:1101:12:50 1:N:0:ACGT", "@M1:7:FC:1:1101:12:50")]
        [InlineData("IlluminaMerge", "@M1:7:FC:1:1101:12:50", "@M1:7:FC:1:1101:12:50")]
        [InlineData("454", "@GXL5 1 100 200 250", "@GXL5 1 100 200 250")]
        [InlineData("PacBio", "@movie/42/0_100", "@movie/42/0_100")]
        [InlineData("IonTorrent", "@RUN1:12:34", "@RUN1:12:34")]
        public void HeaderFieldsFollowTheMachineType(string machine, string header, string definition)
        {
            // The reader depends on this global value, so it is set before the file is read.
            // Dispose restores it afterwards.
            GlobalValues.MachineType = machine;
            string path = TestFiles.Write(dir, "reads.fastq", header + "\nACGT\n+\nIIII\n");

            Assert.Equal(definition, new Sequence().ReadFastqDataFile(path)[0].SeqDef);
        }

        [Fact]
        public void GetSeqIDTakesTheSamplePrefix()
        {
            var reader = new Sequence();
            // Everything before the double colon, a space included, is the sample name. The rest
            // is split into the Illumina fields.
            Sequence.SeqID id = reader.GetSeqID("s 1::" + IlluminaHeader);
            Assert.Equal("s 1", id.SampleName);
            Assert.Equal("50", id.IllumYCoord);
            Assert.Equal("ACGT", id.IllumIdxSeq);

            GlobalValues.MachineType = "PacBio";
            // Under PacBio with true, the part after the prefix is split on slashes, and the
            // middle field 42 becomes the hole number.
            id = reader.GetSeqID("s1::movie/42/0_100", true);
            Assert.Equal("s1", id.SampleName);
            Assert.Equal("42", id.PacBioHoleNumber);
            // The one-argument form accepts a header without a prefix and leaves SampleName null.
            Assert.Null(reader.GetSeqID("movie/42/0_100").SampleName);
            // The sample-file overload needs the prefix.
            Assert.Throws<IndexOutOfRangeException>(() => reader.GetSeqID("movie/42/0_100", true));
            // Too few fields for the layout throw.
            GlobalValues.MachineType = "454";
            // "GXL5 1" has two space-separated fields, fewer than the five of the 454 header
            // above.
            Assert.Throws<IndexOutOfRangeException>(() => reader.GetSeqID("GXL5 1"));
        }

        [Fact]
        public void StaticMakeSeqPicksTheLayoutByTokenCount()
        {
            // The layout comes from the header itself: the PacBio and IonTorrent cases below are
            // parsed while the machine type is still Illumina.
            Sequence seq = Sequence.MakeSeq(IlluminaHeader, "R2");
            Assert.Equal("M1:7:FC:1:1101:12:50", seq.SeqDef);
            Assert.Equal("R2", seq.Read);
            Assert.Equal("0", seq.seqID.IllumCtrlBits);

            seq = Sequence.MakeSeq("movie/42/0_100", "R1");
            Assert.Equal("movie", seq.seqID.PacBioMovieName);
            Assert.Equal("movie/42/0_100", seq.SeqDef);

            seq = Sequence.MakeSeq("RUN1:12:34", "R1");
            Assert.Equal("12", seq.seqID.IonTRowCoord);
            Assert.Equal("34", seq.seqID.IonTColCoord);

            // Two colon fields fit no layout, so a Sequence still comes back, but with a null
            // SeqDef instead of an exception.
            Assert.Null(Sequence.MakeSeq("a:b", "R1").SeqDef);
        }

        [Fact]
        public void MakeSeqAssignsTheSampleByBarcodePrefix()
        {
            List<Barcode> barcodes = BarcodeTests.ReadSheet(dir);
            var reader = new Sequence();
            Sequence seq = new Sequence();

            // The instance MakeSeq fills in the Sequence it is given and returns that same object.
            // It takes the sample from the barcode that begins the bases and stores the quality as
            // given.
            Assert.Same(seq, reader.MakeSeq(seq, "TTGACC", "IIIIII", barcodes));
            Assert.Equal("s2", seq.SampleName);
            Assert.Equal("IIIIII", seq.SeqQuality);

            // A leading N is tried as A, C, G and T.
            Sequence ambiguous = reader.MakeSeq(new Sequence(), "NCGTCC", "IIIIII", barcodes);
            // Of the expansions ACGT, CCGT, GCGT and TCGT, the one that matches, ACGT, becomes the
            // barcode.
            Assert.Equal("ACGT", ambiguous.Barcode);
            // When no barcode begins the bases, the sample stays null.
            Assert.Null(reader.MakeSeq(new Sequence(), "CCCCCC", "IIIIII", barcodes).SampleName);
        }
    }
}
