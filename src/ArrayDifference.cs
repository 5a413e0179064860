/*
 * Counts position-by-position character differences between two strings and expresses them as
 * percentages of the first string's length.
 */
using System;

namespace PribeVio
{
    public static class ArrayDifference
    {
        /// <summary>
        /// determines the number of differences between two strings
        /// </summary>
        /// <returns>number of different characters</returns>
        public static int ArrayDiffCount(String string1, String string2)
        {
            int count = 0;

            char[] chararray1 = string1.ToCharArray();
            char[] chararray2 = string2.ToCharArray();

            // Only positions present in both strings are compared, so extra characters in the
            // longer string are not counted; "ACGT" against "ACG" gives 0.
            for (int i = 0; i < chararray1.Length && i < chararray2.Length; i++)
            {
                if (chararray1[i] != chararray2[i])
                {
                    count++;
                }
            }

            return count;

        }

        public static float ArrayPercentage(string source, string target)
        {
            // Divides by source's length, so 2 differences in 8 characters give 25; an empty
            // source gives 0/0, which is NaN for float.
            float p = ((float)ArrayDiffCount(source, target) / source.Length) * 100.0F;
            return p;
        }


        public static float MatchingPercentage(string source, string target)
        {
            // "inverse" of percentage
            float p = 100.0F - ArrayPercentage(source, target);

            return p;
        }
    }
}
