/*
 * Starts external programs in two ways. One writes a command line to the program's standard input
 * and returns its standard output as lines; the other passes arguments directly and waits for the
 * program to exit. Public fields set before a call control the ProcessStartInfo flags each run
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PribeVio
{
    public class ShellProcess
    {
        /// <summary>
        /// Defaults to false. It must stay false while any stream is redirected, or Start throws
        /// InvalidOperationException.
        /// </summary>
        public bool UseShellExecute;
        public bool RedirectStandardInput = true;
        public bool RedirectStandardOutput = true;
        public bool RedirectStandardError = true;
        public bool CreateNoWindow = true;
        public bool AutoFlushInput = true;
        public ProcessWindowStyle WindowStyle = ProcessWindowStyle.Hidden;

        public ShellProcess()
        { }

        public List<string> RunProcess(string app, string args)
        {
            List<string> lstRet = new List<string>();

            Process _process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo(app);
            processStartInfo.UseShellExecute = UseShellExecute;
            processStartInfo.RedirectStandardInput = RedirectStandardInput;
            processStartInfo.RedirectStandardOutput = RedirectStandardOutput;
            processStartInfo.RedirectStandardError = RedirectStandardError;
            processStartInfo.CreateNoWindow = CreateNoWindow;
            _process.StartInfo = processStartInfo;
            _process.Start();
            // Standard error is drained in the background, so a program that writes much to it
            // cannot block while its output is read below.
            if (processStartInfo.RedirectStandardError)
            {
                _process.BeginErrorReadLine();
            }
            System.IO.StreamWriter processStreamWriter = _process.StandardInput;
            System.IO.StreamReader processStreamReader = _process.StandardOutput;
            processStreamWriter.AutoFlush = AutoFlushInput;
            // args is written to standard input as one line instead of being passed as arguments,
            // so the started program must read its command from input.
            processStreamWriter.WriteLine(args);
            // Closing input sends end of stream, which lets the program finish its input so that
            // ReadToEnd can return.
            processStreamWriter.Close();
            string strRet = processStreamReader.ReadToEnd();
            // Splitting on '\n' alone leaves '\r' at the end of lines from programs that write
            // CRLF, and a trailing newline yields an empty last item.
            lstRet = strRet.Split(new char[] { '\n' }).ToList();
            return lstRet;
        }

        public bool RunProcess(string appPath, string args, string workingDirectory)
        {
            bool success = false;
            try
            {
                Process process = new Process();

                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    Arguments = args,
                    FileName = appPath,
                    WorkingDirectory = workingDirectory,
                    CreateNoWindow = CreateNoWindow,
                    RedirectStandardOutput = RedirectStandardOutput,
                    UseShellExecute = UseShellExecute,
                    WindowStyle = WindowStyle
                };
                process.StartInfo = startInfo;
                process.Start();
                // Redirected output is drained in the background, so the program cannot block on
                // a full pipe.
                if (startInfo.RedirectStandardOutput)
                {
                    process.BeginOutputReadLine();
                }
                // WaitForExit blocks until the program ends. true means only that it started and
                // exited, whatever its exit code; any exception, such as a missing file, leaves
                // false.
                process.WaitForExit();
                process.Dispose();
                success = true;

            }
            catch (Exception)
            {

            }
            return success;
        }
    }
}
