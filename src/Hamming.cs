/*
 * Scores how alike two sequences are by comparing the characters at each position.
 */
using System;
using System.Linq;

namespace PribeVio
{
    public static class Hamming
    {
        /// <summary>
        /// Returns the percentage of string1's length that matches, not a mismatch count. Example:
        /// "ACGT" against "ACGA" has 1 mismatch, 1/4*100 = 25, so the result is 75. Zip stops at
        /// the shorter string, so extra positions are never counted as mismatches.
        /// </summary>
        public static float HammingDistance(string string1, string string2)
        {
            Func<string, string, Int32> hamming = (s1, s2) =>
                    s1.Zip(s2, (l, r) => l == r ? 0 : 1).Sum();

            string[] words = new string[] { string1 };
            // The mismatch count can never exceed string1's length, so the one group always passes
            // this threshold and ham[0] exists.
            int hammingThreshold = string1.Length;
            var hamGroup = from w in words
                           group w by hamming(w, string2) into h
                           where h.Key <= hammingThreshold
                           orderby h.Key descending
                           select h;
            var ham = hamGroup.ToArray();
            float result = ((float)ham[0].Key / string1.Length) * 100;

            return 100 - result;
        }
        
        public static float HammingPercentage(string source, string target)
        {
            // HammingDistance is already the match percentage, so the mismatch percentage is
            // what is left of 100.
            return 100 - HammingDistance(source, target);
        }
        public static float MatchingPercentage(string source, string target)
        {
            return 100 - HammingPercentage(source, target);
        }
    }
}
