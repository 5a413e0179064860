/*
 * Shared test helpers: a fresh temporary folder per test and small text files in it. The tests
 * change process-wide settings (GlobalValues, Barcode.sampleList), so they run one at a time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeVio.Tests
{
    internal static class TestFiles
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pribevio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }
}
