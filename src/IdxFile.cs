/*
 * Opens an index file for appending, either plain or gzip-compressed, and exposes the writer; call
 * one SetFS overload before writing.
 */
using System.Linq;
using System.IO;
using System.IO.Compression;
namespace PribeVio
{
    public class IdxFile
    {
        public FileStream fsIdx;
        public GZipStream comp;
        public StreamWriter sw;

        public IdxFile()
        {
        }

        public void SetFS(string filePath)
        {
            fsIdx = File.Open(filePath, FileMode.Append);
            sw = new StreamWriter(fsIdx);
        }
        /// <summary>
        /// Each call appends a new gzip member after any existing content.
        /// </summary>
        public void SetFS(string filePath, bool Compress)
        {
            fsIdx = File.Open(filePath, FileMode.Append);
            comp = new GZipStream(fsIdx, CompressionMode.Compress);
            
            sw = new StreamWriter(comp);
        }
        /// <summary>
        /// Disposing sw first flushes the writer chain, including the compressed footer, into
        /// fsIdx.
        /// </summary>
        public void Dispose()
        {
            sw.Dispose();
            fsIdx.Dispose();
        }
    }
}
