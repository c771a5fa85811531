/*
 * Helpers for archives and compressed data: pulling one or every entry out of a zip file into a
 * folder, gzip packing of a string into bytes and unpacking of bytes back into text, inflating
 * zlib or raw deflate data carried in a string, and streaming bytes through a zlib ZOutputStream
 * into a file. Each public helper catches its own exceptions and reports failure by returning
 * false or null. UnZipFile hands back the message through err, and the others log it through
 * LogEx.TRACE. The private CopyStream and ReadAllBytesFromStream read until a read returns
 * nothing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using zlib;

namespace DALMEVIA.PCSuit
{
    static class ZipandUnZip
    {
        /// <summary>
        /// Extracts the entry whose name equals itemName, or every entry when itemName is null,
        /// under unZipDir. It returns true once any entry matched; otherwise it returns false with
        /// err set.
        /// </summary>
        internal static bool UnZipFile(string zipFilePath, string itemName, string unZipDir, out String err)
        {
            err = "";

            // Only the empty string is caught here; File.Exists below turns away a path that does
            // not exist.
            if (zipFilePath == string.Empty)
            {
                err = "Unzip file path couldn't be null!";
                return false;
            }

            if (!File.Exists(zipFilePath))
            {
                err = "Zip file not exist!";
                return false;
            }

            if (unZipDir == string.Empty)
            {
                // An empty target folder is named after the archive, e.g. "C:\data\pkg.zip"
                // becomes "C:\data\pkg".
                unZipDir = zipFilePath.Replace(Path.GetFileName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
            }
            // The trailing backslash makes baseDir end in a separator, so the StartsWith check
            // below cannot accept a sibling folder such as "C:\data\pkg2".
            if (!unZipDir.EndsWith("\\"))
            {
                unZipDir += "\\";
            }
            if (!Directory.Exists(unZipDir))
            {
                Directory.CreateDirectory(unZipDir);
            }

            bool isFind = false;

            try
            {
                string baseDir = Path.GetFullPath(unZipDir);
                using (FileStream fileStreamIn = File.OpenRead(zipFilePath))
                {
                    using (ZipInputStream zipInStream = new ZipInputStream(fileStreamIn))
                    {
                        ZipEntry zipEntry;
                        while ((zipEntry = zipInStream.GetNextEntry()) != null)
                        {
                            // Non-matching entries are passed over; the next GetNextEntry call
                            // moves past their data.
                            if (itemName != null && !zipEntry.Name.Equals(itemName))
                            {
                            }
                            else
                            {
                                // GetFullPath resolves ".." segments, so an entry "..\x.txt"
                                // becomes "C:\data\x.txt", fails the prefix test and throws. The
                                // catch then returns false, and entries already written stay on
                                // disk.
                                string destPath = Path.GetFullPath(Path.Combine(unZipDir, zipEntry.Name));
                                if (!destPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new InvalidDataException("Zip entry is outside the target directory: " + zipEntry.Name);
                                }

                                // A matching directory entry also counts as found.
                                isFind = true;
                                string dirName = Path.GetDirectoryName(zipEntry.Name);
                                string fileName = Path.GetFileName(zipEntry.Name);

                                // For "a/b.txt" the folder "a" is created first so File.Create can
                                // open the file. A top-level name has an empty directory part.
                                if (dirName.Length > 0)
                                {
                                    Directory.CreateDirectory(Path.Combine(unZipDir, dirName));
                                }

                                // A directory entry such as "a/" has no file name and only
                                // produces its folder.
                                if (fileName != String.Empty)
                                {
                                    using (FileStream fileStreamOut = File.Create(destPath))
                                    {
                                        byte[] buffer = new byte[2048];
                                        while (true)
                                        {
                                            // ZipInputStream returns only the current entry's data
                                            // and gives 0 at its end.
                                            int byteSize = zipInStream.Read(buffer, 0, buffer.Length);

                                            if (byteSize > 0)
                                                fileStreamOut.Write(buffer, 0, byteSize);
                                            else
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

            if (!isFind)
            {
                // With itemName null and an archive holding no entries, the message ends in an
                // empty name.
                err = "Couldn't find the specific file :" + itemName + "!";
            }
            return isFind;
        }

        /// <summary>
        /// Gunzips the length bytes starting at index and decodes the result as UTF-8. Any failure
        /// is logged and yields null.
        /// </summary>
        internal static string DecompressData(byte[] data, int index, int length)
        {
            try
            {
                string result;
                using (MemoryStream aInputStream = new MemoryStream(data, index, length))
                {
                    using (MemoryStream aOutputStream = new MemoryStream())
                    {
                        using (GZipStream aGZipStream = new GZipStream(aInputStream, CompressionMode.Decompress))
                        {
                            int readedLength;
                            byte[] buffer = new byte[2048];
                            while ((readedLength = aGZipStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                aOutputStream.Write(buffer, 0, readedLength);
                            }
                            // The text is decoded only after the loop has drained the gzip stream
                            // into aOutputStream.
                            result = UTF8Encoding.UTF8.GetString(aOutputStream.ToArray());
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[General]", "DecompressData error " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Encodes the string with Encoding.Default and gzips it in memory. It returns the
        /// compressed bytes, or null after logging an error.
        /// </summary>
        internal static byte[] CompressData(string data)
        {
            try
            {
                using (MemoryStream aOutputStream = new MemoryStream())
                {
                    byte[] b = Encoding.Default.GetBytes(data);
                    byte[] buffer = new byte[b.Length];
                    // The copy covers the whole of b, so buffer holds exactly the same bytes.
                    System.Buffer.BlockCopy(b, 0, buffer, 0, buffer.Length);

                    aOutputStream.Position = 0;
                    // leaveOpen true keeps aOutputStream usable after the gzip stream closes,
                    // which ToArray below needs.
                    using (GZipStream aGZipStream = new GZipStream(aOutputStream, CompressionMode.Compress, true))
                    {
                        aGZipStream.Write(buffer, 0, buffer.Length);

                        aGZipStream.Close();
                    }
                    // The output is taken once the gzip stream is closed and has written it all.
                    return aOutputStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[General]", "CompressData error " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns the string into bytes with Encoding.Default and inflates them with SharpZipLib's
        /// InflaterInputStream. The output is decoded with the same encoding, and any error gives
        /// null.
        /// </summary>
        internal static string UnzipSharpZipLib(string compressdata, string filename)
        {
            try
            {
                byte[] cstream = Encoding.Default.GetBytes(compressdata);
                string result;
                using (MemoryStream aOutputStream = new MemoryStream())
                {
                    using (Stream input = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(new MemoryStream(cstream)))
                    {
                        // The zlib data is inflated while it is copied out.
                        ZipandUnZip.CopyStream(input, aOutputStream);
                        byte[] buff = aOutputStream.ToArray();
                        result = Encoding.Default.GetString(buff);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[General]", "UnzipZLib error " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Decodes raw deflate data with DeflateStream, using the same string-to-byte conversion as
        /// UnzipSharpZipLib.
        /// </summary>
        internal static string UnzipDeflate(string compressdata, string filename)
        {
            try
            {
                byte[] cstream = Encoding.Default.GetBytes(compressdata);
                int length = cstream.Length;

                string result;
                using (MemoryStream aOutputStream = new MemoryStream(cstream))
                {
                    using (Stream aZipOutputStream = new DeflateStream(aOutputStream, CompressionMode.Decompress))
                    {
                        aOutputStream.Position = 0;

                        // The read loop can fill at most 16 times the input size; 100 input bytes
                        // give a 1600-byte buffer.
                        int totalBufferLength = length << 4; // length*16
                        byte[] buffer = new byte[totalBufferLength];

                        int totalCount = ReadAllBytesFromStream(aZipOutputStream, buffer);

                        // This logs whenever the output does not exactly fill the buffer, which
                        // includes every output shorter than it.
                        if (totalCount != totalBufferLength)
                        {
                            LogEx.TRACE("[General]", String.Format("UnzipZLib totalCount != bufferLength: {0} != {1}", totalCount, totalBufferLength));
                        }
                        // Only the bytes actually read are decoded, not the unused zero tail of
                        // the buffer.
                        result = Encoding.Default.GetString(buffer, 0, totalCount);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[General]", "UnzipZLib error " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads into buffer from its start until a read returns zero or less, and returns the
        /// total placed in buffer.
        /// </summary>
        private static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            // Use this method is used to read all bytes from a stream.
            int offset = 0;
            int totalCount = 0;
            while (true)
            {
                // The requested count shrinks as the buffer fills and is zero once it is full.
                int bytesRead = stream.Read(buffer, offset, buffer.Length - offset);
                if (bytesRead <= 0)
                    break;
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }

        /// <summary>
        /// Writes the length bytes at index through a zlib ZOutputStream into the file at filename.
        /// It returns filename, or null after logging an error.
        /// </summary>
        internal static string UnzipZLib(Byte[] data, int index, int length, string filename)
        {
            try
            {
                string result;
                // FileMode.Create replaces any existing file. The using blocks dispose in reverse
                // order, so outZStream closes before outfile.
                using (FileStream outfile = new FileStream(filename, FileMode.Create))
                using (Stream outZStream = new ZOutputStream(outfile))
                using (Stream inputStream = new MemoryStream(data, index, length))
                {
                    try
                    {
                        CopyStream(inputStream, outZStream);
                        result = filename;
                    }
                    catch (Exception ex)
                    {
                        // A copy failure is logged here, and the output file may already exist
                        // with partial content.
                        LogEx.TRACE("[General]", "CopyStream error " + ex.Message);
                        result = null;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[General]", "UnzipZLib error " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Moves data in 2000-byte chunks until input reports no more bytes.
        /// </summary>
        private static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[2000];
            int len;
            while ((len = input.Read(buffer, 0, 2000)) > 0)
            {
                output.Write(buffer, 0, len);
            }

            // Flush pushes anything held by the output stream onward before the caller disposes
            // it.
            output.Flush();
        }
    }
}
