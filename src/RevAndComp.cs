/*
 * Reverses reads and their quality strings. ReverseAndComplement gives the strand a read came
 * from: the bases in reverse order with A and T, C and G swapped, and any other letter kept.
 */
using System;

namespace PribeVio
{
    public static class RevAndComp
    {
        public static string ReverseAndComplement(string sequence)
        {
            char[] chars = new char[sequence.Length];
            for (int i = 0; i < sequence.Length; i++)
            {
                char c = sequence[sequence.Length - 1 - i];
                switch (c)
                {
                    case 'A': c = 'T'; break;
                    case 'T': c = 'A'; break;
                    case 'C': c = 'G'; break;
                    case 'G': c = 'C'; break;
                }
                chars[i] = c;
            }
            return new string(chars);
        }

        public static string ReverseString(string sequence)
        {
            char[] chars = sequence.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
