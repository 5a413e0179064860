/*
 * Decompresses a gzip file that may hold several members one after another, writing the text to a
 * file named by removing ".gz". ReadGZFile loads the whole file and splits it wherever the file's
 * first ten bytes appear again, the modification time aside. ReadCompressedFile then parses each
 * piece's header, strips the eight-byte footer and inflates the body with DeflateStream. It
 * appends the result as ASCII to one writer and sets GlobalValues.Progress after each piece. The
 * header and extra-field values sit in public fields that each member overwrites. The CRC-32
 * helpers build their lookup table the first time they are used.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PribeVio
{
    public class GZip
    {
        /// <summary>
        /// This must be set before ReadCompressedFile, which reads this path and also derives the
        /// output path from it.
        /// </summary>
        public string strGzFile { get; set; }

        /// <summary>
        /// Each gzip member ends with a four-byte CRC-32 and a four-byte uncompressed length.
        /// </summary>
        private const int footerOffset = 8;

        string strFilename = string.Empty;
        string strComment = string.Empty;
        long datalength;
        uint CRCTestValue;
        /// <summary>
        /// FileDataLength adds up the footer lengths of all members in one run.
        /// </summary>
        uint FileDataLength;

        byte[] CompressedDataStream;

        long[] crc_table = new long[256];

        public string ReadCompressedFile()
        {
            // Every ".gz" in the path is removed, in any letter case, so "reads.fastq.gz" becomes
            // "reads.fastq", and an existing file there is overwritten. outputPath is copied here
            // because the file-name parsing below appends to strFilename.
            strFilename = Regex.Replace(strGzFile, @"\.gz", "", RegexOptions.IgnoreCase);
            string outputPath = strFilename;
            // A path without ".gz" would name the input itself, which the writer would empty.
            if (strFilename == strGzFile)
            {
                throw new ArgumentException("The path has no .gz to remove: " + strGzFile);
            }

            // The input is read before the output is opened, so a failed read leaves nothing open.
            var gzList = ReadGZFile();
            StreamWriter outFile = new StreamWriter(strFilename);
            outFile.NewLine = "\n";
            FileDataLength = 0;
            int total = 0;
            foreach (var gzbuf in gzList)
            {
                long outLen = gzbuf.Length;

                header = new Header();
                byte[] tmpByte = new byte[2];
                int startPos = 0;
               
                // Set before each member is processed. With 4 members, the values are 25, 50, 75
                // and 100.
                GlobalValues.Progress = (int)(((float)(++total) / gzList.Count) * 100);
                try
                {
                    // try to do the header
                    Stream ms = new MemoryStream(gzbuf);
                    BinaryReader reader = new BinaryReader(ms);

                    // The fixed header is ten bytes: a two-byte ID, the method, the flags, a
                    // four-byte time, XFL and OS. startPos counts every header byte read so the
                    // body length can be derived later.
                    reader.Read(tmpByte, 0, 2);
                    startPos += 2;
                    header.ID = tmpByte;

                    header.Comp = reader.ReadByte();
                    startPos++;
                    header.Flags = reader.ReadByte();
                    startPos++;

                    // skip the modification time
                    tmpByte = new byte[4];
                    reader.Read(tmpByte, 0, 4);
                    startPos += 4;
                    header.Timestamp = tmpByte;

                    // skip the extra flags
                    header.XFL = reader.ReadByte();
                    startPos++;
                    // skip the operating system type
                    header.OS = reader.ReadByte();
                    startPos++;

                    // get all the flags from the header
                    header = GetFlags(header);

                    // Reads a two-byte total, then one subfield made of two id bytes, a two-byte
                    // length and that many data bytes.
                    if (header.FExtra)
                    {
                        fextra = new FExtra();
                        tmpByte = new byte[2];
                        reader.Read(tmpByte, 0, 2);
                        startPos += 2;
                        short si = BitConverter.ToInt16(tmpByte, 0);
                        fextra.ST1 = (byte)reader.Read(); startPos++;
                        fextra.ST2 = (byte)reader.Read(); startPos++;
                        tmpByte = new byte[2];
                        reader.Read(tmpByte, 0, 2);
                        startPos += 2;
                        fextra.Len = BitConverter.ToInt16(tmpByte, 0);
                        tmpByte = new byte[fextra.Len];
                        reader.Read(tmpByte, 0, fextra.Len);
                        startPos += fextra.Len;
                        fextra.data = tmpByte;
                    }

                    // The name ends at a zero byte. PeekChar returns 0 there, which stops the
                    // loop, and the following Read consumes the terminator.
                    if (header.FName)
                    {
                        int nextChar = reader.PeekChar();
                        while (nextChar > 0)
                        {
                            strFilename += (char)reader.Read();
                            startPos++;
                            nextChar = reader.PeekChar();
                        }
                        reader.Read();
                        startPos++;
                    }

                    if (header.FComment)
                    {
                        int nextChar = reader.PeekChar();
                        while (nextChar > 0)
                        {
                            strComment += (char)reader.Read();
                            startPos++;
                            nextChar = reader.PeekChar();
                        }
                        reader.Read();
                        startPos++;
                    }

                    // The two-byte header CRC comes last and is skipped.
                    if (header.FCRC)
                    {
                        reader.ReadBytes(2);
                        startPos += 2;
                    }

                    // What is left after the header is the compressed body plus the eight-byte
                    // footer.
                    datalength = outLen - startPos;
                    CompressedDataStream = new byte[datalength];

                    tmpByte = new byte[4096];
                    // The member is copied in 4096-byte chunks. The last ReadBytes returns fewer
                    // bytes, and CopyTo writes only what was read.
                    for (long i = 0; i < datalength; i += 4096)
                    {
                        tmpByte = reader.ReadBytes(4096);
                        tmpByte.CopyTo(CompressedDataStream, i);
                    }
                    reader.Close();


                    //Now get the CRC and the file length from the footer
                    byte[] data = new byte[datalength - footerOffset];
                    Array.Copy(CompressedDataStream, data, data.Length);
                    byte[] footer = new byte[footerOffset];
                    Array.Copy(CompressedDataStream, datalength - footerOffset, footer, 0, footerOffset);
                    byte[] crcFT = new byte[4];
                    byte[] lenFT = new byte[4];
                    Array.Copy(footer, 0, crcFT, 0, 4);
                    Array.Copy(footer, 4, lenFT, 0, 4);
                    
                    try
                    {
                        // BitConverter reads in the machine's byte order, which matches gzip's
                        // little-endian fields on little-endian hardware.
                        CRCTestValue = (uint)BitConverter.ToInt32(crcFT, 0);
                        FileDataLength += (uint)BitConverter.ToInt32(lenFT, 0);
                    }
                    catch (Exception footerex)
                    {
                        string footerMsg = footerex.Message;

                    }


               
                    // wrap the data in a stream so we can decompress it
                    Stream data2 = new MemoryStream(data);

                    // decompress the data
                    DeflateStream stream = new DeflateStream(data2, CompressionMode.Decompress, true);
                    // read the result
                    tmpByte = new byte[512];
                    int l;
                    // Each 512-byte chunk is turned into ASCII text, and trailing NULs are
                    // trimmed. The buffer is cleared after every write so a short final read does
                    // not repeat bytes left over from the previous chunk.
                    while ((l = stream.Read(tmpByte, 0, tmpByte.Length)) > 0)
                    {
                        string f = Encoding.ASCII.GetString(tmpByte);
                        outFile.Write(f.TrimEnd('\0'));
                        Array.Clear(tmpByte, 0, tmpByte.Length);
                    }
                }
                catch (Exception exc)
                {
                    string excmsg = exc.Message;
                    // A member that cannot be read ends the call with its error, so a partial
                    // output is never returned as complete.
                    outFile.Close();
                    throw;
                }
              
            }
          outFile.Close();
            return outputPath;
        }

        /// <summary>
        /// Header is a struct, so the flags are set on a copy and returned; the caller must assign
        /// the result.
        /// </summary>
        private Header GetFlags(Header header)
        {
            byte flag = header.Flags;
            header.FText = CheckBit(flag, 0);		// file is Ascii text
            header.FCRC = CheckBit(flag, 1);		// has a CRC16 section
            header.FExtra = CheckBit(flag, 2);		// has extra flags
            header.FName = CheckBit(flag, 3);		// has a file name
            header.FComment = CheckBit(flag, 4);	// has a comment
            return header;
        }

        /// <summary>
        /// Example: flags 0x08 tested at position 3 gives 8 &amp; 8 = 8, so the result is true.
        /// </summary>
        private bool CheckBit(byte b, int pos)
        {
            if ((b & (1 << pos)) != 0)
                return true;
            return false;
        }
        public struct Header
        {
            public byte[] ID;             // 2 bytes
            public byte Comp;			// integer value
            public byte Flags;			// integer value
            public byte[] Timestamp;      // 4 bytes
            public byte XFL;				// integer value
            public byte OS;				// integer value

            // inherited entries
            public bool FText;			// interpreted as Ascii text
            public bool FName;			// file name follows header
            public bool FCRC;			// crc follows header
            public bool FExtra;			// additional information between 10 byte header and compressed data
            public bool FComment;		// comment field follows header
        }
        public struct FExtra
        {
            public byte ST1;				// byte following 10 byte header
            public byte ST2;				// byte following 10 byte header
            public short Len;				// length of additional data between 10 byte header and compressed data
            public byte[] data;			// additional information between 10 byte header and compressed data
        }

        public Header header;
        public FExtra fextra;

        /// <summary>
        /// The first ten bytes of the file act as the member signature. A ten-byte window slides
        /// over the rest of the file, and each time it equals the signature, the bytes before the
        /// window become one member and the window starts the next. A later member is split off
        /// when its header matches the first one byte for byte, apart from the modification time.
        /// </summary>
        private List<byte[]> ReadGZFile()
        {
            FileInfo fi = new FileInfo(strGzFile);
            byte[] hdr = GetHeader();
            List<byte[]> bArray = new List<byte[]>();
            List<byte> outb = new List<byte>();
            byte[] gzb = new byte[fi.Length];
            FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BufferedStream bs = new BufferedStream(fs);
            BinaryReader br = new BinaryReader(bs);

            byte[] buf = new byte[4096];
            for (long i = 0; i < fi.Length; i += 4096)
            {
                buf = br.ReadBytes(4096);
                buf.CopyTo(gzb, i);
            }

            br.Close();
            bs.Close();
            fs.Close();

            byte[] hBuff = new byte[10];

            byte b = 0x00;
            for (int i = 0; i < 10; i++)
            {
                outb.Add(gzb[i]);
            }
            // The scan starts at byte 10 so the first header never matches itself.
            for (long j = 10; j < gzb.Length; j++)
            {

                b = gzb[j];
                outb.Add(b);
                hBuff = AddToHeaderBuffer(hBuff, b);

                // Bytes 4 to 7 hold each member's own modification time and are not compared.
                if (hBuff[0] == hdr[0] && hBuff[1] == hdr[1] && hBuff[2] == hdr[2] && hBuff[3] == hdr[3]
                    && hBuff[8] == hdr[8] && hBuff[9] == hdr[9])
                {
                    // The last ten bytes of outb are the header just matched, so they are left out
                    // of this member and carried into the next one.
                    byte[] arr = new byte[outb.Count - 10];
                    int x = 0;
                    for (x = 0; x < outb.Count - 10; x++)
                    {
                        arr[x] = outb[x];
                    }
                    byte[] tmpTenHdr = new byte[10];
                    int jj = 0;
                    for (int i = outb.Count - 10; i < outb.Count; i++)
                    {
                        tmpTenHdr[jj++] = outb[i];
                    }
                    bArray.Add(arr);
                    outb.Clear();
                    for (int i = 0; i < 10; i++)
                    {
                        outb.Add(tmpTenHdr[i]);
                    }
                }
                b = 0x00;
            }


            // The bytes after the last signature match form the final member.
            bArray.Add(outb.ToArray());
            return bArray;
        }

        /// <summary>
        /// Shifts the window left by one byte and appends the new byte, so [h0..h9] plus x becomes
        /// [h1..h9,x].
        /// </summary>
        private byte[] AddToHeaderBuffer(byte[] hBuff, byte byt)
        {
            byte[] buff = new byte[10];
            for (int i = 1; i < 10; i++)
            {
                buff[i - 1] = hBuff[i];
            }
            buff[9] = byt;
            return buff;
        }
        private byte[] GetHeader()
        {
            byte[] headerBuffer = new byte[10];
            FileStream fs = new FileStream(strGzFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BufferedStream bs = new BufferedStream(fs);
            BinaryReader br = new BinaryReader(bs);
            br.Read(headerBuffer, 0, 10);
            header.ID = headerBuffer;
            br.Close();
            bs.Close();
            fs.Close();
            return headerBuffer;
        }
        /// <summary>
        /// Builds the 256-entry CRC-32 table once; crc_table_computed keeps later calls from
        /// rebuilding it.
        /// </summary>
        void make_crc_table()
        {
            for (int n = 0; n < 256; n++)
            {
                long c = n;
                for (int k = 0; k < 8; k++)
                {
                    if ((c & 1) == 1)
                    {
                        c = 0xedb88320 ^ (c >> 1);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }
                crc_table[n] = c;
            }
            crc_table_computed = 1;
        }

        int crc_table_computed = 0;

        /// <summary>
        /// The value is inverted with 0xffffffff before and after the table loop. crcCheck starts
        /// from 0, which gives the plain CRC-32 of the buffer.
        /// </summary>
        long update_crc(long crc, byte[] buf, int len)
        {
            long c = crc ^ 0xffffffff;

            if (crc_table_computed == 0)
                make_crc_table();
            for (int n = 0; n < len; n++)
            {
                c = crc_table[(c ^ buf[n]) & 0xff] ^ (c >> 8);
            }
            return c ^ 0xffffffff;
        }
        long crcCheck(byte[] buf, int len)
        {
            return update_crc(0, buf, len);
        }
    }
}
