/*
 * Jobs 1 to 4 and 8: position-by-position and Hamming comparison, ambiguity-code expansion,
 * reverse complement and quality conversion.
 */
using System;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class SequenceToolsTests
    {
        [Fact]
        public void ArrayDifferenceCountsMismatchesAsPercentOfTheFirstString()
        {
            // The fourth and eighth letters differ, so 2 of 8 positions give 25 percent different
            // and 75 percent matching.
            Assert.Equal(2, ArrayDifference.ArrayDiffCount("ACGTACGT", "ACGAACGA"));
            Assert.Equal(25f, ArrayDifference.ArrayPercentage("ACGTACGT", "ACGAACGA"));
            Assert.Equal(75f, ArrayDifference.MatchingPercentage("ACGTACGT", "ACGAACGA"));
            // Only positions present in both strings are compared.
            Assert.Equal(0, ArrayDifference.ArrayDiffCount("ACGT", "ACG"));
        }

        [Fact]
        public void HammingGivesMatchAndMismatchPercentages()
        {
            // HammingDistance returns the matching share: 3 of 4 equal letters give 75.
            // HammingPercentage gives the 25 percent that differ.
            Assert.Equal(75f, Hamming.HammingDistance("ACGT", "ACGA"));
            Assert.Equal(25f, Hamming.HammingPercentage("ACGT", "ACGA"));
            Assert.Equal(75f, Hamming.MatchingPercentage("ACGT", "ACGA"));
        }

        [Fact]
        public void BuildReplacementSequencesExpandsEveryCode()
        {
            var cleanup = new SequenceCleanup();
            // A, R and N expand to 1, 2 and 4 letters, giving 1*2*4 = 8 sequences. The last
            // position varies fastest, from AAA first to AGT last.
            var expanded = cleanup.BuildReplacementSequences("ARN");
            Assert.Equal(8, expanded.Count);
            Assert.Equal("AAA", expanded[0]);
            Assert.Equal("AGT", expanded[7]);
            // A string with no codes comes back as its single entry.
            Assert.Equal(new[] { "ACGT" }, cleanup.BuildReplacementSequences("ACGT"));
            // A character that is no code, such as a lowercase base, is kept.
            Assert.Equal(new[] { "AcA", "AcC", "AcG", "AcT" }, cleanup.BuildReplacementSequences("AcN"));
        }

        [Fact]
        public void ReverseAndComplementKeepsOtherLetters()
        {
            // Each base is complemented and the order reversed, so AACG becomes CGTT. N keeps its
            // letter.
            Assert.Equal("CGTT", RevAndComp.ReverseAndComplement("AACG"));
            Assert.Equal("NCGTT", RevAndComp.ReverseAndComplement("AACGN"));
            Assert.Equal("?I", RevAndComp.ReverseString("I?"));
        }

        [Fact]
        public void ConvertersMapQualityBothWays()
        {
            // 'I' is character 73, and 73 - 33 = 40. Each value is followed by a space, so a pair
            // of values gives "40 30 ".
            Assert.Equal("40 ", Converters.ConvertToQual('I'));
            Assert.Equal('I', Converters.ConvertFromQual("40"));
            Assert.Equal("40 30 ", Converters.ConvertFastqQualityToFaQual("I?"));
            Assert.Equal("I?", Converters.ConvertFaQualToFastqQuality("40 30 "));
        }

        [Fact]
        public void ConvertFaQualToFastqQualityReadsValuesAcrossLines()
        {
            // Values may be separated by spaces or newlines. 20 and 10 map to '5' and '+', that is
            // 53 and 43.
            Assert.Equal("I?5+", Converters.ConvertFaQualToFastqQuality("40 30\n20 10 \n"));
            // Text that is not a number is not skipped; it throws FormatException.
            Assert.Throws<FormatException>(() => Converters.ConvertFromQual("x"));
        }
    }
}
