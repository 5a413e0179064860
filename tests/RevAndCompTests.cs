/*
 * Reverse complement (job 4), as GetFastQSeqBarcodes uses it on a read that came off the other strand.
 */
using System.Collections.Generic;
using PribeVio;
using Xunit;

namespace PribeVio.Tests
{
    public class RevAndCompTests
    {
        [Fact]
        public void ReverseAndComplementKeepsOtherLetters()
        {
            Assert.Equal("CGTT", RevAndComp.ReverseAndComplement("AACG"));
            Assert.Equal("NCGTT", RevAndComp.ReverseAndComplement("AACGN"));
            Assert.Equal("?I", RevAndComp.ReverseString("I?"));
        }
    }
}
