/*
 * Manages the local temporary file of one download. The payload is written from offset zero, and a
 * tail block after it records the tail size, payload length, bytes received, destination name and
 * resource URL. AllocateLocalFile creates the .wd file and writes the tail, and ReopenFile resumes
 * it at a byte count. Write appends data and keeps the tail's received count current. End either
 * cuts the tail off and renames the file to its destination, or leaves it for later resumption,
 * and InitFromFile reads the tail fields back from an existing file. All writers share one stream,
 * which End and the catch paths of the opening and writing methods set to null.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace DALMEVIA.PCSuit.Downloading
{
    /// <summary>
    /// Download file that a downloader downloads.
    /// </summary>
	public class DownloadFile
	{
        /// <summary>
        /// 文件长度
        /// </summary>
		public uint FileLength;

		/// <summary>
		/// Count of payload bytes written so far; Write adds each chunk's length and copies the new
		/// value into the tail at FileLength + 8, so a resumed download can read it back.
		/// </summary>
		public uint ReceivedBytes;


        /// <summary>
        /// 资源URL
        /// </summary>
		public string ResourceUrl;


        /// <summary>
        /// 原始URL
        /// </summary>
		public string OriginalUrl;


        /// <summary>
        /// 下载的目标文件
        /// </summary>
		public string DestFileName;


        /// <summary>
        /// 临时文件
        /// </summary>
		public string TempFile;


        /// <summary>
        /// 远程文件信息
        /// </summary>
        public Downloader.RemoteFileInfo RemotFileInfo;
		
		
		/// <summary>
		/// Stream on TempFile shared by the allocate, reopen, reset, write and end methods; Write
		/// locks on it so a chunk and its tail update are not interleaved with another writer.
		/// </summary>
		private Stream mOutStream;
        /// <summary>
        ///文件头的大小：包括文件(夹)名、远程资源URL和长宽等等。
        /// </summary>
		private int mHeadSize;

        /// <summary>
        /// 存放临时下载文件的目录
        /// </summary>
        private string mTemporaryDir = "";

        /// <summary>
        /// Set-only; it must be assigned before AllocateLocalFile to take effect, otherwise the
        /// temporary file goes under the application's startup directory.
        /// </summary>
        public string TemporaryDir
        {
            set { mTemporaryDir = value; }
        }

        /// <summary>
        /// Records the download's metadata, picks a temporary path under &lt;dir&gt;\download and
        /// creates the file pre-sized to payload plus tail, with the tail already written. It
        /// returns false and logs when the directory, file info or stream cannot be created.
        /// </summary>
        public bool AllocateLocalFile(string fileName, int len, string url, string origUrl)
		{
			DownloadLog.D("Enter AllocateLocalFile");
			DestFileName = fileName;
			ResourceUrl = url;
			OriginalUrl = origUrl;
			ReceivedBytes = 0;
			FileLength = (uint)len;

            ///
            /// download file dir   \\download\\
            ///
            string downloadDir = "";
            if (string.IsNullOrEmpty(mTemporaryDir))
            {
                // An empty or unset TemporaryDir falls back to the startup directory, the same
                // folder DownloadManager's default restore directory points to.
                downloadDir = Path.Combine(System.Windows.Forms.Application.StartupPath, "download");
            }
            else
            {
                downloadDir = Path.Combine(mTemporaryDir, "download");
            }


			if(!Directory.Exists(downloadDir))
			{
                try
                {
                    Directory.CreateDirectory(downloadDir);
                }
                catch(Exception e)
                {
                    DownloadLog.E("CreateDirectory(downloadDir) failed :" + e.Message);
                    return false;
                }

			}


			FileInfo fileInfo = null;
            
            // For example a destination of C:\videos\a.mp4 gives <downloadDir>\a.mp4.wd; only the
            // file name part is kept, so same-named destinations in different folders map to one
            // temp path.
            TempFile = Path.Combine(downloadDir, Path.GetFileName(fileName) + ".wd");

            try
            {
                fileInfo = new FileInfo(TempFile);
            }
            catch(Exception e)
            {
                DownloadLog.E("new FileInfo(TempFile) failed :" + e.Message);

                return false;
            }

			/*modify file if its exsit*/
			if(fileInfo.Exists)
			{
                // An earlier temp file with the same name is discarded so the new download starts
                // from nothing.
                try
                {
                    File.Delete(TempFile);
                }
                catch(Exception e)
                {
                    DownloadLog.E("AllocateLocalFile: delete file failed:" + e.Message); 

				    // When the old file cannot be deleted, a numbered sibling is chosen instead:
				    // a.mp4.wd becomes a.mp4(1).wd, then a.mp4(2).wd, until a name not on disk is
				    // found.
				    int ord = 1;

				    string tmpFileNoExt = Path.GetFileNameWithoutExtension(TempFile);
				    string tmpFileExt = Path.GetExtension(TempFile);
				    string tmpTempFile;
				    do
				    {
                    string DirectorySeparatorChar = fileInfo.DirectoryName;
                    // Ensures exactly one separator between the directory and the new file name.
                    if ( !DirectorySeparatorChar.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                           DirectorySeparatorChar += Path.DirectorySeparatorChar;
                    }
					  tmpTempFile = DirectorySeparatorChar + tmpFileNoExt + string.Format("({0})", ord ++) + tmpFileExt;
				    }while(File.Exists(tmpTempFile));

				    TempFile = tmpTempFile;
                }
			}

			try
			{
				// FileMode.Create truncates any file already at this path.
				mOutStream = new FileStream(TempFile, FileMode.Create, FileAccess.Write);
				
				// WriteTail sizes the file and leaves the position at zero, ready for the first
				// Write.
				if(!WriteTail())
				{
                    DownloadLog.E("WriteTail failed:");

					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				DownloadLog.E("Allocate local file failed:" + e.Message); 
				if (mOutStream != null)
				{
					mOutStream.Close();
				}

				mOutStream = null;

				return false;
			}
		}

		/// <summary>
		/// Reopens TempFile without truncating, so the payload and tail written earlier stay, and
		/// positions at bytesRcvd so new data follows what was already received; TempFile must
		/// already name the existing temporary file.
		/// </summary>
		public bool ReopenFile(string fileName, uint bytesRcvd)
		{
			try
			{
				mOutStream = new FileStream(TempFile, FileMode.Open, FileAccess.Write);
				mOutStream.Seek(bytesRcvd, SeekOrigin.Begin);
                ReceivedBytes = bytesRcvd;

				return true;
			}
			catch (Exception e)
			{
				DownloadLog.E("ReopenFile failed:" + e.Message); 

				if (mOutStream != null)
				{
					mOutStream.Close();
				}

				mOutStream = null;

				return false;
			}
		}

		/*reset download file, write the file from begin*/
		public bool Reset()
		{
			// Only the position and the in-memory counter are reset; the tail's received count
			// keeps its old value until the next Write overwrites it.
			if (mOutStream != null)
			{
				mOutStream.Seek(0, SeekOrigin.Begin);
				ReceivedBytes = 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Data goes to the current stream position, not to a segment offset, so chunks must arrive
		/// in file order. A positive segment.Offset marks leading bytes to skip: size 4096, Offset
		/// 1000 and BytesReceived 3000 give len 2000 and pos 2096, writing only the last 2000 bytes
		/// of buff, and Offset is cleared so later chunks are written whole.
		/// </summary>
		public bool Write(byte[] buff, Segment segment, int size)
		{
			int pos = 0;
			int len = size;

			if(segment.Offset < 0)
			{
				DownloadLog.E("segment.offset <0");
				return false;
			}
			else if(segment.Offset == 0)
			{
				pos = 0;
			}
			else
			{
				// Returning true keeps the caller going; Offset stays unchanged until
				// BytesReceived passes it.
				if(segment.BytesReceived <= segment.Offset)
				{
					/*注意这里虽然分段已经接收到数据，但是这些数据还在buff中没有写入本地文件*/
					return true;
				}
				else if(segment.BytesReceived > segment.Offset)
				{
					len = segment.BytesReceived - segment.Offset;

					pos = size - len;

					segment.Offset = 0;
                }
			}

			try
			{
                lock (mOutStream)
                {
                    mOutStream.Write(buff, pos, len);
                    ReceivedBytes += (uint)len;

                    // The position is saved because the tail update seeks past the payload;
                    // restoring it lets the next chunk follow this one.
                    long position = mOutStream.Position;

                    /// update header info in the tail of file
                    /// write Recieved bytes
                    mOutStream.Seek(FileLength + 8, SeekOrigin.Begin);
                    // FileLength + 8 skips the tail's size and length fields to reach the
                    // received-count field laid out by WriteTail.
                    mOutStream.Write(BitConverter.GetBytes(ReceivedBytes), 0, 4);

                    mOutStream.Seek(position, SeekOrigin.Begin);
                }
				return true;
			}
			catch (Exception e)
			{
				DownloadLog.E("Write buff into file error: " + e.Message); 

				// After a failure the stream is closed and set to null; a later Write fails on the
				// lock and ends here too.
				if (mOutStream != null)
				{
					mOutStream.Close();
				}
				mOutStream = null;
				
				return false;
			}
		}

		/*Read file(tail) info from a exsit file*/
		public bool InitFromFile(string fileName)
		{
			// Fills FileLength, ReceivedBytes, DestFileName and ResourceUrl from the tail;
			// TempFile and the stream are not set here.
			if(!ReadTail(fileName))
			{
                DownloadLog.E("ReadTail failed ");
                return false;
			}
			
			return true;
		}

        /// <summary>
        /// 文件下载结束，做垃圾清理工作
        /// </summary>
        /// <param name="finished">是否完成</param>
        /// <returns></returns>
        public bool End(bool finished)
        {
			// Without an open stream there is nothing to close or rename, so the call fails.
			if(mOutStream == null)
			{
				return false;
			}
            try
            {
                if (finished)
                {
                    // Truncating to FileLength drops the tail, leaving only the payload.
                    mOutStream.SetLength(FileLength);
                }

                mOutStream.Flush();
                mOutStream.Close();
                mOutStream = null;
            }
            catch (Exception e)
            {
                DownloadLog.E("End failed #1");
                if(mOutStream != null)
                {
				    mOutStream.Close();
                }
				mOutStream = null;

                return false;
            }

            /// 下载完成，我们就将临时文件重命名目标文件   .wd ->
            if (finished)
            {
                try
                {
                    /// 如果目标文件已存在则先删除目标文件
                    if (File.Exists(DestFileName))
                    {
                        try
                        {
                            File.Delete(DestFileName);
                        }
                        catch (Exception e)
                        {
                            DownloadLog.E("DownloadFile.End() Can not delete file: " + DestFileName);
                            return false;
                        }
                    }
                    // File.Move does not overwrite an existing file, hence the delete above.
                    File.Move(TempFile, DestFileName);
                    return true;
                }
                catch (Exception e)
                {
                    DownloadLog.E(e.Message);
                    return false;
                }
            }
            else
            {
                // An unfinished download keeps its .wd file and tail so it can be resumed later.
                return true;
            }
        }

		public static bool IsDownloadFile(string fileName)
		{
			if(!File.Exists(fileName))
			{
				return false;
			}

			string extension = Path.GetExtension(fileName);
			// The comparison is case-sensitive, so a name ending in .WD is not recognised.
			if(extension == ".wd")
			{
				return true;
			}

			return false;
		}


		/*将文件头信息写入本地文件*/
		private bool WriteTail()
		{
			if(mOutStream == null)
			{
				return false;
			}

			// Strings use the system default encoding, and ReadTail decodes with the same one;
			// integers use BitConverter's machine byte order.
			byte[] fileName = Encoding.Default.GetBytes(DestFileName);
			byte[] resourceURL = Encoding.Default.GetBytes(ResourceUrl);

			// Tail layout at offset FileLength: tail size, payload length, received count, name
			// length, name bytes, URL length, URL bytes. A 10-byte name and a 30-byte URL give 20
			// + 10 + 30 = 60, so a 1000-byte download occupies 1060 bytes.
			mHeadSize = 4+4+4+4 +fileName.Length +4 +resourceURL.Length;

			// set file length + header size
			mOutStream.SetLength(FileLength + mHeadSize);
			
			/*模拟:将文件头信息直接写入本地文件*/
			mOutStream.Seek((long)FileLength, SeekOrigin.Begin);
			
			mOutStream.Write(BitConverter.GetBytes(mHeadSize), 0, 4);
			mOutStream.Write(BitConverter.GetBytes(FileLength), 0, 4);
			mOutStream.Write(BitConverter.GetBytes(ReceivedBytes), 0, 4);
			mOutStream.Write(BitConverter.GetBytes(fileName.Length), 0, 4);
			mOutStream.Write(fileName, 0, fileName.Length);
			mOutStream.Write(BitConverter.GetBytes(resourceURL.Length), 0, 4);
			mOutStream.Write(resourceURL, 0, resourceURL.Length);
			// Rewinds so the first payload write lands at offset zero.
			mOutStream.Seek(0, SeekOrigin.Begin);

			return true;
        }

		/*读取下载文件文件头信息*/
		private bool ReadTail(Stream stream)
		{
			try
			{
				// The tail starts at the payload length, which the file itself must tell: it is
				// the position whose head size reaches the end of the file and whose stored
				// length is that position.
				byte[] buff = new byte[4];
				long tail = -1;
				// Example: for a 1060-byte file, trying headSize from 20 upward matches at 60,
				// where the int at 1000 reads 60 and the next uint reads 1000.
				for (long headSize = 20; headSize <= stream.Length && tail < 0; headSize++)
				{
					stream.Seek(stream.Length - headSize, SeekOrigin.Begin);
					stream.Read(buff, 0, 4);
					if (BitConverter.ToInt32(buff, 0) != headSize)
						continue;
					stream.Read(buff, 0, 4);
					if (BitConverter.ToUInt32(buff, 0) == stream.Length - headSize)
						tail = stream.Length - headSize;
				}
				// No consistent position means the file does not hold a readable tail.
				if (tail < 0)
					return false;
				stream.Seek(tail, SeekOrigin.Begin);

				stream.Read(buff, 0 , 4);
				int iHeadSize = BitConverter.ToInt32(buff, 0);

				stream.Read(buff, 0 , 4);
				FileLength = (uint)BitConverter.ToInt32(buff, 0);

				stream.Read(buff, 0 , 4);
				ReceivedBytes = (uint)BitConverter.ToInt32(buff, 0);
				
				stream.Read(buff, 0 , 4);
				int fileNameLen = BitConverter.ToInt32(buff, 0);
				byte[] fileNameBuf = new byte[fileNameLen];
				stream.Read(fileNameBuf, 0, fileNameLen);
				DestFileName = Encoding.Default.GetString(fileNameBuf);

				stream.Read(buff, 0 , 4);
				int resourceURLLen = BitConverter.ToInt32(buff, 0);
				byte[] resourceURLNameBuf = new byte[resourceURLLen];
				stream.Read(resourceURLNameBuf, 0, resourceURLLen);
				ResourceUrl = Encoding.Default.GetString(resourceURLNameBuf);
				
				return true;
			}
			catch (Exception e)
			{
				// Any read or decode error is reported as failure without logging.
				return false;
			}
		}
		
		/*读取下载文件文件头信息*/
		private bool ReadTail(string fileName)
		{
            FileStream stream = null;
            try
            {
                // FileMode.Open fails for a missing file; that failure is logged and returns
                // false.
                stream = new FileStream(fileName, FileMode.Open);
            }
            catch (Exception e)
            {
                DownloadLog.E(e.Message); 
                return false;
            }
            try
            {
                return ReadTail(stream);
            }
            finally
            {
                // The stream is closed whether or not the tail parses.
                stream.Close();
            }
		}
	}
}
