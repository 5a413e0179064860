/*
 * Windows Forms dialogs that pick a file or folder, checks that a file exists and holds data, and
 * recursive searches that return their match through a ref parameter. Each search does nothing
 * when the ref argument is already set. It checks the current folder's entries and goes into
 * subfolders only when nothing matched, passing the same ref down. Once a match is stored, later
 * recursive calls stop at their null check. The dialog helpers return null when the user cancels.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PribeVio
{
    public static class FileIO
    {
        #region File Functions

        /// <summary>
        /// Returns a FileInfo for the file chosen in a file dialog.
        /// </summary>
        /// <param name="fileType"> The file type you want to query.</param>
        /// <param name="fileExtList">The file extension(s).</param>
        /// <param name="initDir">The initial directory.</param>
        /// <param name="CheckForExisting"> If the file should exist for the dialog or not.</param>
        public static FileInfo GetFileFromDialog(string fileType, List<string> fileExtList, string initDir, bool CheckForExisting)
        {
            string filePath = null;

            // Builds the pairs the dialog filter expects, a description and then a pattern,
            // separated by '|'. Example: fileType "Sequence" with {"fastq","gz"} gives "Sequence
            // (*.fastq)|*.fastq|(*.gz)|*.gz" once the trailing '|' is trimmed. The extensions are
            // given without a leading dot.
            string fileExt = fileType + " ";
            foreach (string file in fileExtList)
            {
                fileExt += string.Format("(*.{0})|*.{0}|", file);
            }
            fileExt = fileExt.TrimEnd('|');
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = fileExt;
            // When CheckForExisting is false the user may type a new name, so the returned
            // FileInfo can point at a file that does not exist.
            fileDialog.CheckFileExists = CheckForExisting;
            fileDialog.InitialDirectory = initDir;
            // Windows Forms dialogs must be shown from a single-threaded apartment UI thread.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
            }
            fileDialog.Dispose();


            // Cancel leaves filePath null, so the caller gets null rather than a FileInfo.
            if (string.IsNullOrEmpty(filePath))
                return null;
            else
                return new FileInfo(filePath);
        }

        /// <summary>
        /// Gets the folder from dialog box.
        /// </summary>
        /// <param name="initDir">The initialise dir.</param>
        /// <returns>FolderPath.</returns>
        public static DirectoryInfo GetFolderFromDialog(string initDir)
        {
            string folderPath = null;

            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.SelectedPath = initDir;
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                folderPath = folderDialog.SelectedPath;
            }
            folderDialog.Dispose();

            // Cancel leaves folderPath null, so the caller gets null rather than a DirectoryInfo.
            if (string.IsNullOrEmpty(folderPath))
                return null;
            else
                return new DirectoryInfo(folderPath);
        }
        /// <summary>
        /// Returns true only when the file exists and has at least one byte. The &amp;&amp; reads
        /// Length only after Exists is true, so a missing file gives false instead of throwing.
        /// </summary>
        public static bool FileHasData(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists && fi.Length > 0)
            {
                return true;
            }
            return false;
        }
        public static bool FileHasData(FileInfo file)
        {
            if (file.Exists && file.Length > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Directory Functions
        /// <summary>
        /// Find the intended directory, given a starting directory.
        /// </summary>
        /// <param name="diStartDir">The directory.</param>
        /// <param name="DirName">Name of the directory into which to descend.</param>
        public static void FindDirectory(DirectoryInfo diStartDir, string DirName, ref DirectoryInfo di)
        {
            // Because di is passed by ref, once any recursive call fills it, every later sibling
            // call returns at this check. The first match in search order therefore wins.
            if (di == null)
            {
                // Immediate children are checked before any deeper level. With both Start/Target
                // and Start/A/Target present, Start/Target is the one found.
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
                        FindDirectory(subDir, DirName, ref di);
                    }
                }
            }

        }
        /// <summary>
        /// With useWildcard, a leading '*' means a suffix match, a trailing '*' a prefix match, and
        /// a '*' in the middle means both; a name without '*' must match exactly.
        /// </summary>
        public static void FindDirectory(DirectoryInfo diStartDir, string DirName, bool useWildcard, ref DirectoryInfo di)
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
                            FindDirectory(subDi, DirName, useWildcard, ref di);
                        }
                        return;
                    }
                }
                else
                {
                    // Without a wildcard, each child that does not match is searched at once
                    // before the next sibling is checked. A matching child returns right away.
                    foreach (DirectoryInfo Dir in diStartDir.GetDirectories())
                    {
                        if (Dir.Name == DirName)
                        {
                            di = Dir;
                            return;
                        }
                        if (di == null)
                        {
                            FindDirectory(Dir, DirName, useWildcard, ref di);
                        }
                    }
                }
            }
            return;
        }
        #endregion

        #region File Searching

        /// <summary>
        /// Replace the existing fi with a new file that exists, by searching the directories inside (diStartDir)
        /// </summary>
        /// <param name="diStartDir">The start directory.</param>
        /// <param name="fileName">Filename.</param>
        /// <param name="fi">The fi which should be null, anything else will be ignored.</param>
        public static void FindFile(DirectoryInfo diStartDir, string fileName, ref FileInfo fi)
        {
            // GetFiles treats fileName as a search pattern, so the exact Name comparison keeps
            // pattern matches from counting. Subfolders are searched only when this folder has no
            // match. A non-null fi is left as it is.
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
                        FindFile(subDi, fileName, ref fi);
                    }
                }
            }

        }
        /// <summary>
        /// With useWildcard, the operating system's pattern filter runs first, and then the '*'
        /// position decides the check. Example: "sample*.gz" needs a name that starts with "sample"
        /// and ends with ".gz". When there are several '*' characters, only the first two pieces of
        /// the split are compared.
        /// </summary>
        public static void FindFile(DirectoryInfo diStartDir, string fileName, bool useWildcard, ref FileInfo fi)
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
                            FindFile(subDi, fileName, useWildcard, ref fi);
                        }
                        return;
                    }
                }
                else
                {
                    // Without a wildcard, only an exact name counts, and useWildcard is passed on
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
                            FindFile(subDi, fileName, useWildcard, ref fi);
                        }
                    }
                }
            }

        }
        #endregion
    }
}
