/*
 * Expands a base string containing ambiguity codes into every concrete sequence it can stand for.
 * The constructor fills one list of Replacer entries per code. BuildReplacementSequences finds the
 * non-ACGT positions with GetBadChars, then for each position rewrites every partial result once
 * per allowed base through ReplaceBadChars. The number of results is therefore the product of the
 * option counts; for example, "ARN" gives 2×4 = 8 strings.
 */
using System;
using System.Collections.Generic;

using System.Linq;

namespace PribeVio
{
    public class SequenceCleanup
    {
        /// <summary>
        /// Each list holds the bases a code expands to, in the order ReplaceBadChars emits them.
        /// GetReplacements hands out these same lists, so a change to one changes every later
        /// expansion.
        /// </summary>
        public List<Replacer> R; // one of A, G
        public List<Replacer> Y; // one of C, T
        public List<Replacer> K; // one of G, T
        public List<Replacer> M; // one of A, C
        public List<Replacer> S; // one of C, G
        public List<Replacer> W; // one of A, T
        public List<Replacer> B; // one of C, G, T
        public List<Replacer> D; // one of A, G, T
        public List<Replacer> H; // one of A, C, T
        public List<Replacer> V; // one of A, C, G
        public List<Replacer> N; // one of A, C, G, T

        /// <summary>
        /// One option: Code is the ambiguity letter and Replaces is the single base written in its
        /// place.
        /// </summary>
        public struct Replacer
        {
            public string Code;
            public string Replaces;
        }
        public SequenceCleanup()
        {
            // Replacer is a struct, so each Add stores a copy. The one variable can therefore be
            // reassigned after each Add without changing entries already stored.
            Replacer replacer = new Replacer();

            R = new List<Replacer>();
            replacer.Code = "R";
            replacer.Replaces = "A";
            R.Add(replacer);
            replacer.Replaces = "G";
            R.Add(replacer);

            Y = new List<Replacer>();
            replacer.Code = "Y";
            replacer.Replaces = "C";
            Y.Add(replacer);
            replacer.Replaces = "T";
            Y.Add(replacer);

            K = new List<Replacer>();
            replacer.Code = "K";
            replacer.Replaces = "G";
            K.Add(replacer);
            replacer.Replaces = "T";
            K.Add(replacer);

            M = new List<Replacer>();
            replacer.Code = "M";
            replacer.Replaces = "A";
            M.Add(replacer);
            replacer.Replaces = "C";
            M.Add(replacer);

            S = new List<Replacer>();
            replacer.Code = "S";
            replacer.Replaces = "C";
            S.Add(replacer);
            replacer.Replaces = "G";
            S.Add(replacer);

            W = new List<Replacer>();
            replacer.Code = "W";
            replacer.Replaces = "A";
            W.Add(replacer);
            replacer.Replaces = "T";
            W.Add(replacer);


            // one of C, G, T
            B = new List<Replacer>();
            replacer.Code = "B";
            replacer.Replaces = "C";
            B.Add(replacer);
            replacer.Replaces = "G";
            B.Add(replacer);
            replacer.Replaces = "T";
            B.Add(replacer);


            // one of A, G, T
            D = new List<Replacer>();
            replacer.Code = "D";
            replacer.Replaces = "A";
            D.Add(replacer);
            replacer.Replaces = "G";
            D.Add(replacer);
            replacer.Replaces = "T";
            D.Add(replacer);


            // one of A, C, T
            H = new List<Replacer>();
            replacer.Code = "H";
            replacer.Replaces = "A";
            H.Add(replacer);
            replacer.Replaces = "C";
            H.Add(replacer);
            replacer.Replaces = "T";
            H.Add(replacer);

            // one of A, C, G
            V = new List<Replacer>();
            replacer.Code = "V";
            replacer.Replaces = "A";
            V.Add(replacer);
            replacer.Replaces = "C";
            V.Add(replacer);
            replacer.Replaces = "G";
            V.Add(replacer);

            // one of A, C, G, T
            N = new List<Replacer>();
            replacer.Code = "N";
            replacer.Replaces = "A";
            N.Add(replacer);
            replacer.Replaces = "C";
            N.Add(replacer);
            replacer.Replaces = "G";
            N.Add(replacer);
            replacer.Replaces = "T";
            N.Add(replacer);
        }

        /// <summary>
        /// Works breadth-first: after the k-th ambiguous position, the backbone list holds every
        /// combination for the first k positions. Substitution keeps the string length, so the
        /// positions found up front stay valid. For example, "AN" becomes "AA", "AC", "AG" and
        /// "AT". A string with no codes returns a one-item list holding itself, and n N codes give
        /// 4^n strings.
        /// </summary>
        public List<string> BuildReplacementSequences(string sequence)
        {
            List<string> lstReplacedBackbones = new List<string>();
            List<string> lstReplaceableReturnStrings = new List<string>();
            List<string> replacedsequences = new List<string>();
            List<Tuple<string, int>> lstTuples = GetBadChars(sequence);
            lstReplacedBackbones.Add(sequence);
            foreach (Tuple<string, int> tpl in lstTuples)
            {
                lstReplaceableReturnStrings = new List<string>();
                foreach (string backbone in lstReplacedBackbones)
                {
                    lstReplaceableReturnStrings.AddRange(ReplaceBadChars(tpl, backbone));
                }
                // The backbone list is cleared and refilled from a list that is created fresh on
                // each pass, so the next pass reads only the newest combinations.
                lstReplacedBackbones.Clear();
                lstReplacedBackbones.AddRange(lstReplaceableReturnStrings);
            }
            return lstReplacedBackbones;
        }

        private List<Tuple<string, int>> GetBadChars(string sequence)
        {
            // collect every character that is not A, C, G or T together with its position
            char[] codes = { 'A', 'C', 'G', 'T' };
            char[] sequences = sequence.ToCharArray();
            List<Tuple<string, int>> lstBadSequences = new List<Tuple<string, int>>();
            for (int i = 0; i < sequence.Length; i++)
            {
                // Matching is case-sensitive, so lowercase bases are also collected; GetReplacements
                // keeps them as they are.
                if (!codes.Contains(sequences[i]))
                {
                    Tuple<string, int> tpl = Tuple.Create(sequences[i].ToString(), i);
                    lstBadSequences.Add(tpl);
                }
            }
            return lstBadSequences;
        }

        /// <summary>
        /// Returns the shared list itself, not a copy. A character with no case, such as a
        /// lowercase base or a dash, gets a new one-item list that keeps the character, so it
        /// passes through BuildReplacementSequences unchanged.
        /// </summary>
        private List<Replacer> GetReplacements(string nucleotide)
        {
            List<Replacer> lstNucleotide = new List<Replacer>();
            switch (nucleotide)
            {
                case "R":
                    lstNucleotide = R;
                    break;
                case "Y":
                    lstNucleotide = Y;
                    break;
                case "K":
                    lstNucleotide = K;
                    break;
                case "M":
                    lstNucleotide = M;
                    break;
                case "S":
                    lstNucleotide = S;
                    break;
                case "W":
                    lstNucleotide = W;
                    break;
                case "B":
                    lstNucleotide = B;
                    break;
                case "D":
                    lstNucleotide = D;
                    break;
                case "H":
                    lstNucleotide = H;
                    break;
                case "V":
                    lstNucleotide = V;
                    break;
                case "N":
                    lstNucleotide = N;
                    break;
                default:
                    lstNucleotide.Add(new Replacer { Code = nucleotide, Replaces = nucleotide });
                    break;
            }
            return lstNucleotide;
        }

        /// <summary>
        /// This function will replace one base with one of the possibilities
        /// e.g. if a base is A or G, build two backbones: one with A, one with G
        /// </summary>
        /// <param name="tpl"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private List<string> ReplaceBadChars(Tuple<string, int> tpl, string sequence)
        {
            List<string> returnString = new List<string>();
            List<Replacer> repls = GetReplacements(tpl.Item1);
            string tmpstr;

            foreach (Replacer repl in repls)
            {
                // Rebuilds the string around one index: the text before it, the chosen base, then
                // the text after it. For example, index 1 of "ARC" with G gives "AGC".
                tmpstr = sequence.Substring(0, tpl.Item2) + repl.Replaces + sequence.Substring((tpl.Item2 + 1));
                returnString.Add(tmpstr);
            }
            return returnString;
        }
    }
}
