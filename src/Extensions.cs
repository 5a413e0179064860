/*
 * Extension helpers for progress-reporting enumeration, file and folder searches, tab page
 * visibility, string trimming and filtering, and line counting. The progress wrappers yield each
 * item and then report a percentage through a callback. The first overload works out the item
 * count and hands over to the second. The tab helpers remove a page, or put it back at a position
 * by moving the pages that follow it to the end. The file and directory searches walk a folder
 * tree depth-first: they check the current folder's entries and go into subfolders only when
 * nothing matched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;


namespace PribeVio
{
    public static class Extensions
    {
        #region Enumerable Sequences

        /// <summary>
        /// This method is not an iterator, so a null sequence throws as soon as it is called rather
        /// than on first enumeration. A sequence that is not already an ICollection is copied into
        /// a List, which enumerates it fully once so the count is known before any item is yielded.
        /// An empty sequence never calls reportProgress.
        /// </summary>
        public static IEnumerable<T> WithProgressReporting<T>(this IEnumerable<T> sequence, Action<int> reportProgress)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            var collection = sequence as ICollection<T>;
            if (collection == null) collection = new List<T>(sequence);

            var count = collection.Count;
            return WithProgressReporting(collection, count, reportProgress);
        }

        /// <summary>
        /// This is an iterator, so nothing runs, not even the null check, until the caller starts
        /// enumerating. Control comes back after a yield only when the consumer asks for the next
        /// item, so each report follows the consumer's work on that item.
        /// </summary>
        public static IEnumerable<T> WithProgressReporting<T>(this IEnumerable<T> sequence, long itemCount, Action<int> reportProgress)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            int completed = 0;
            foreach (var item in sequence)
            {
                yield return item;
                completed++;
                // With itemCount 3, the first item gives 1/3*100 = 33.33, which the cast truncates
                // to 33. The last item reaches 100 only when itemCount equals the real number of
                // items.
                reportProgress((int)((double)completed / itemCount * 100));
            }
        }

        #endregion

        #region Files and Directories

        /// <summary>
        /// Only the direct children of dir are checked; subfolders are not searched.
        /// FileInfo.Extension includes the leading dot, and Enumerable.Contains compares exactly
        /// with case. So pass ".gz", not "gz" or ".GZ". The filter is lazy and runs as the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<FileInfo> GetFilesByExtensions(this DirectoryInfo
            dir, params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");
            IEnumerable<FileInfo> files = dir.EnumerateFiles();
            return from f in files where extensions.Contains(f.Extension) select f;
        }

        #endregion

        #region Windows Forms

        public static void HideTabPage(this TabControl tabCtrl, TabPage tabPage)
        {
            // Removing a page that is not in the control does nothing, so repeated calls are
            // harmless.
            if (!tabCtrl.TabPages.Contains(tabPage)) 
                return;
            tabCtrl.TabPages.Remove(tabPage);

        }
        /// <summary>
        /// The page is appended, and then the page that held index and every later page are moved
        /// behind it, so the pages after it keep their order. Example: pages A,B,C with index 1. X
        /// is appended and B is moved to the end, giving A,C,X,B. Then C is moved, giving A,X,B,C.
        /// </summary>
        public static void ShowTabPage(this TabControl tabCtrl, TabPage tabPage, int index)
        {
            if (tabCtrl.TabPages.Contains(tabPage)) 
                return;
            // An empty control has no position to match, so the page is appended whatever index
            // is.
            if (tabCtrl.TabPages.Count == 0)
            {
                tabCtrl.TabPages.Add(tabPage);
                return;
            }
            int i = 0;
            // A copy is enumerated, since the pages are moved while the loop runs.
            foreach (TabPage t in tabCtrl.TabPages.Cast<TabPage>().ToList())
            {
                if (i == index)
                {
                    tabCtrl.TabPages.Add(tabPage);
                    tabCtrl.TabPages.Remove(t);
                    tabCtrl.TabPages.Add(t);
                }
                else if (i > index)
                {
                    tabCtrl.TabPages.Remove(t);
                    tabCtrl.TabPages.Add(t);
                }
                i++;
            }
            // An index at or past the page count is never reached above, so the page goes last.
            if (!tabCtrl.TabPages.Contains(tabPage))
            {
                tabCtrl.TabPages.Add(tabPage);
            }
        }

        #endregion

        #region String Handling

        /// <summary>
        /// Replacements run in array order on the running result, so a later value can match text
        /// that an earlier replacement produced. Example: "a-b_c" with {"-","_"} and "." gives
        /// "a.b.c". A null array throws ArgumentException, and string.Replace rejects an empty
        /// entry in the array.
        /// </summary>
        public static string ReplaceByContent(this string str, string[] existingValues, string replacementValue)
        {
            string strReplaced = str;
            if (existingValues == null)
                throw new ArgumentException("oldValues");
            foreach (string s in existingValues)
            {
                strReplaced = strReplaced.Replace(s, replacementValue);
            }
            return strReplaced;
        }

        /// <summary>
        /// Returns true only for text that Int32.TryParse accepts. "1.5", values beyond the Int32
        /// range and null all return false.
        /// </summary>
        public static bool IsNumeric(this string str)
        {
            bool isNumeric;
            int retNum;
            isNumeric = Int32.TryParse(str, out retNum);
            return isNumeric;
        }

        /// <summary>
        /// Removes one leading occurrence only, unlike the char-array TrimStart, which strips
        /// repeats. "abab".TrimStart("ab") gives "ab".
        /// </summary>
        public static string TrimStart(this string str, string trimString)
        {
            if (str.StartsWith(trimString))
                str = str.Substring(trimString.Length);
            return str;
        }
        /// <summary>
        /// Removes one trailing occurrence only. "x.gz.gz".TrimEnd(".gz") gives "x.gz".
        /// </summary>
        public static string TrimEnd(this string str, string trimString)
        {
            if (str.EndsWith(trimString))
                str = str.Substring(0, str.Length - trimString.Length);
            return str;
        }
        /// <summary>
        /// Keeps the digits (character codes 48 to 57) and dots in their order, so "v1.2b3" becomes
        /// "1.23". The result is null, not an empty string, when no character qualifies, because
        /// str starts as null and grows only on a match.
        /// </summary>
        public static string TrimNonNumeric(this string val)
        {
            string str = null;
            char[] c = val.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == '.' || (c[i] >= 48 && c[i] < 58))
                    str += c[i];
            }
            return str;
        }
        #endregion

        #region Files

        /// <summary>
        /// Reads every line to the end of the file. A last line without a newline still counts, and
        /// an empty file gives 0. The reader, the buffer and then the file stream are closed in
        /// that order.
        /// </summary>
        public static long GetLineCount(this FileInfo fi)
        {
            long i = 0;
            FileStream fs = new FileStream(fi.FullName,

                             FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BufferedStream bs = new BufferedStream(fs);
            StreamReader sr = new StreamReader(bs);

            while (!sr.EndOfStream)
            {

                sr.ReadLine();
                i++;
            }
            sr.Close();
            bs.Close();
            fs.Close();

            return i;
        }
        /// <summary>
        /// GetFiles treats fileName as a search pattern, so the exact Name comparison keeps pattern
        /// matches from counting. Subfolders are searched only when the current folder has no exact
        /// match. A non-null fi skips the search entirely. The match, or else fi as given, is
        /// returned, and once a subfolder returns a match the later ones return it unchanged.
        /// </summary>
        public static FileInfo FindFile(this FileInfo fi, DirectoryInfo diStartDir, string fileName)
        {
            if (fi == null)
            {
                foreach (FileInfo file in diStartDir.GetFiles(fileName))
                {
                    if (file.Name == fileName)
                    {
                        fi = file;
                        break;
                    }
                }
                if (fi == null)
                {
                    foreach (DirectoryInfo subDi in diStartDir.GetDirectories())
                    {
                        fi = FindFile(fi, subDi, fileName);
                    }
                }
            }
            return fi;
        }
        /// <summary>
        /// With useWildcard, a leading '*' means a suffix match, a trailing '*' a prefix match, and
        /// a '*' in the middle both. Example: "R1*.gz" needs a name that starts with "R1" and ends
        /// with ".gz". A lone "*" matches the first file, because trimming leaves an empty suffix.
        /// The match is returned as in the exact-name overload.
        /// </summary>
        public static FileInfo FindFile(this FileInfo fi, DirectoryInfo diStartDir, string fileName, bool useWildcard)
        {
            if (fi == null)
            {
                if (useWildcard)
                {
                    foreach (FileInfo file in diStartDir.GetFiles(fileName))
                    {
                        if (fileName.StartsWith("*"))
                        {
                            if (file.Name.EndsWith(fileName.TrimStart('*')))
                            {
                                fi = file;
                                break;
                            }
                        }
                        else if (fileName.EndsWith("*"))
                        {
                            if (file.Name.StartsWith(fileName.TrimEnd('*')))
                            {
                                fi = file;
                                break;
                            }
                        }
                        else if (fileName.Contains("*"))
                        {
                            // When there are several '*' characters, only the text before the
                            // first one and the text between the first two are compared.
                            string[] parts = fileName.Split('*');
                            if (file.Name.StartsWith(parts[0]) && file.Name.EndsWith(parts[1]))
                            {
                                fi = file;
                                break;
                            }
                        }
                        else
                        {
                            if (file.Name == fileName)
                            {
                                fi = file;
                                break;
                            }
                        }
                    }
                    if (fi == null)
                    {
                        foreach (DirectoryInfo subDi in diStartDir.GetDirectories())
                        {
                            fi = FindFile(fi, subDi, fileName, useWildcard);
                        }
                        return fi;
                    }
                }
                else
                {
                    // This branch works like the exact-name overload, but it passes useWildcard on
                    // to the recursive calls.
                    foreach (FileInfo file in diStartDir.GetFiles(fileName))
                    {
                        if (file.Name == fileName)
                        {
                            fi = file;
                            break;
                        }
                    }
                    if (fi == null)
                    {
                        foreach (DirectoryInfo subDi in diStartDir.GetDirectories())
                        {
                            fi = FindFile(fi, subDi, fileName, useWildcard);
                        }
                    }
                }
            }
            return fi;
        }


        #endregion

        #region Directory

        /// <summary>
        /// Looks for an exact name among the immediate subfolders of diStartDir. Only when none
        /// matches does it go into each subfolder in turn. The match, or else di as given, is
        /// returned.
        /// </summary>
        public static DirectoryInfo FindDirectory(this DirectoryInfo di, DirectoryInfo diStartDir, string DirName)
        {
            if (di == null)
            {
                foreach (DirectoryInfo Dir in diStartDir.GetDirectories())
                {
                    if (Dir.Name == DirName)
                    {
                        di = Dir;
                        break;
                    }
                }
                if (di == null)
                {
                    foreach (DirectoryInfo subDir in diStartDir.GetDirectories())
                    {
                        di = FindDirectory(di, subDir, DirName);
                    }
                }
            }
            return di;
        }
        /// <summary>
        /// The wildcard branch applies the same prefix, suffix and middle '*' rules as the wildcard
        /// FindFile, and the match is returned as in the exact-name overload.
        /// </summary>
        public static DirectoryInfo FindDirectory(this DirectoryInfo di, DirectoryInfo diStartDir, string DirName, bool useWildcard)
        {
            if (di == null)
            {
                if (useWildcard)
                {
                    foreach (DirectoryInfo Dir in diStartDir.GetDirectories())
                    {
                        if (DirName.StartsWith("*"))
                        {
                            if (Dir.Name.EndsWith(DirName.TrimStart('*')))
                            {
                                di = Dir;
                                break;
                            }
                        }
                        else if (DirName.EndsWith("*"))
                        {
                            if (Dir.Name.StartsWith(DirName.TrimEnd('*')))
                            {
                                di = Dir;
                                break;
                            }
                        }
                        else if (DirName.Contains("*"))
                        {
                            string[] parts = DirName.Split('*');
                            if (Dir.Name.StartsWith(parts[0]) && Dir.Name.EndsWith(parts[1]))
                            {
                                di = Dir;
                                break;
                            }
                        }
                        else
                        {
                            if (Dir.Name == DirName)
                            {
                                di = Dir;
                                break;
                            }
                        }
                    }
                    if (di == null)
                    {
                        foreach (DirectoryInfo subDi in diStartDir.GetDirectories())
                        {
                            di = FindDirectory(di, subDi, DirName, useWildcard);
                        }
                        return di;
                    }
                }
                else
                {
                    // Without a wildcard, each child that does not match is searched at once
                    // before the next sibling is checked. A matching child ends this level at
                    // once.
                    foreach (DirectoryInfo Dir in diStartDir.GetDirectories())
                    {
                        if (Dir.Name == DirName)
                        {
                            di = Dir;
                            return di;
                        }
                        if (di == null)
                        {
                            di = FindDirectory(di, Dir, DirName, useWildcard);
                        }
                    }
                }
            }
            return di;
        }

        #endregion
    }

}
