/*
 * Converts media files by running ffmpeg.exe from the application folder, and merges a list of FLV
 * files into one. Both report through ProgressEvent events. Convert picks a preset command line
 * and starts the encoder. It then polls once per DurationBase milliseconds until the encoder exits
 * or Stop sets mRequestStopped, and forwards progress figures parsed from the encoder's error
 * output. CombineFlv checks its inputs and folds them pairwise through Combine2Flvs into temp
 * files. It keeps mCurrentFlv and mTotalFlv current so OnCombindProgress can scale each merge's
 * fixed 0–100 steps into one overall figure. Stop affects only a running Convert; CombineFlv never
 * reads the flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
namespace DALMEVIA.PCSuit.Downloading.FlvCore
{
    public class FlvManager
    {
        readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Used by the progress regex in OutLineHandler; with IgnorePatternWhitespace, spaces
        /// inside a pattern are ignored unless escaped.
        /// </summary>
        protected RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;

        /// <summary>
        /// Serves two purposes: the Convert polling interval in milliseconds, and the factor that
        /// turns the first file's Duration into the value passed to AppendStream in Combine2Flvs.
        /// </summary>
        const int DurationBase = 1000;

        /// <summary>
        /// Set by Stop and checked by the Convert poll loop once per interval; Convert clears it on
        /// entry, so a Stop issued before Convert starts is lost.
        /// </summary>
        bool mRequestStopped = false;

        /// <summary>
        /// 1-based index of the merge in progress inside CombineFlv; OnCombindProgress reads this
        /// field instead of its own argument.
        /// </summary>
        int mCurrentFlv;

        /// <summary>
        /// Number of pairwise merges, one less than the number of input files, e.g. 4 for five
        /// files; it is the divisor in the overall progress formula.
        /// </summary>
        int mTotalFlv;

        const string ffmpeg = "ffmpeg.exe";

        /// <summary>
        /// {0} and {1} receive the full source and target paths, and -y lets ffmpeg overwrite the
        /// target. The rest encodes H.263 video at 200k and 176x132 with mono 8 kHz AMR-NB audio.
        /// </summary>
        const string To3GPCmdLine = "-y -i \"{0}\" -vcodec h263 -b 200k -r 14.985 -acodec libamr_nb -ab 7.95k -ar 8000 -ac 1 -s 176x132 \"{1}\"";

        /// <summary>
        /// Same placeholders as the 3GP line; encodes H.264 video at 400K and 320x240 with 64k
        /// stereo audio.
        /// </summary>
        const string ToMPEGCmdLine = "-y -i \"{0}\" -vcodec libx264 -qmin 10 -qmax 51 -qdiff 4 -me_range 16 -keyint_min 25 -qcomp 0.6 -ac 2 -ab 64k -b 400K -s 320x240  \"{1}\"";

        /// <summary>
        /// MP3 has no command line, so Convert returns false for it.
        /// </summary>
        public enum VideoFormat
        {            
            MP4,           
            M3GP,
            MP3, 
        };
        
        /// <summary>
        /// Raised from Convert and from the error-output handler; handlers are started with
        /// BeginInvoke, so they run on other threads and never block the caller.
        /// </summary>
        public event EventHandler<ProgressEvent> ConvertProgressEventHandler;
       
        /// <summary>
        /// Raised by OnCombindProgress during CombineFlv, also through BeginInvoke.
        /// </summary>
        public event EventHandler<ProgressEvent> CombineProgressEventHandler;        

        public bool Convert(string fileName, string toFileName, VideoFormat fmt)
        {
            string cmdLine = string.Empty;
            mRequestStopped = false;
            switch (fmt)
            {
                case VideoFormat.M3GP:
                    cmdLine = To3GPCmdLine;
                    break;
                case VideoFormat.MP4:
                    cmdLine = ToMPEGCmdLine;
                    break;               
                default:
                    break;
            }
            // Any format without a preset, MP3 included, leaves cmdLine empty and fails here
            // before a process is started.
            if (cmdLine == string.Empty)
            {
                return false;
            }
            // The encoder runs in the source file's folder and gets full paths, so relative paths
            // mean the same to it as to the check below.
            string workdir = Path.GetDirectoryName(fileName);
            try
            {
                cmdLine = string.Format(cmdLine, Path.GetFullPath(fileName), Path.GetFullPath(toFileName));
                // ffmpeg.exe is looked up next to the running executable, not on PATH; if the file
                // is missing, Process.Start throws, and the catch turns that into false.
                string currentPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(currentPath, ffmpeg), cmdLine)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    WorkingDirectory = workdir
                };
                using (Process process = Process.Start(info))
                {
                    // The handler is attached before BeginErrorReadLine so that no line is read
                    // without it; ffmpeg writes its status to standard error, which is why only
                    // that stream is redirected.
                    process.ErrorDataReceived += new DataReceivedEventHandler(OutLineHandler);
                    process.BeginErrorReadLine();
                    // Polls instead of calling WaitForExit so that a Stop call can kill the
                    // encoder within about one DurationBase interval.
                    do
                    {
                        if (mRequestStopped)
                        {
                            process.Kill();
                            return false;
                        }
                        Thread.Sleep(DurationBase);

                    } while (!process.HasExited);

                    //we think convert successfully if output file generated
                    if (File.Exists(toFileName))
                    {
                        // Success is judged by the target file existing after exit, not by the
                        // exit code; a final 100 is then reported.
                        ProgressEvent pe = new ProgressEvent();
                        pe.progress = 100;
                        if (ConvertProgressEventHandler != null)
                        {
                            ConvertProgressEventHandler.BeginInvoke(null, pe, null, null);
                        }                       
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while formatting paths, starting or watching the process ends as
                // false rather than as an exception.
                return false;
            }
           
            return true;
        }

        public void Stop()
        {
            // Only sets the flag; Convert notices it at its next poll and kills the process.
            mRequestStopped = true;            
        }

        /// <summary>
        /// Merges flvs in order into finalFile and, on success, deletes every source file. With a,
        /// b, c: a+b goes to t1, then t1+c goes to t2 and t1 is deleted, then t2 is renamed to
        /// finalFile and a, b, c are removed. Fewer than two files returns false. A finalFile that
        /// can't be deleted, a missing file or a non-.flv extension throws instead.
        /// </summary>
        public bool CombineFlv(string[] flvs, string finalFile)
        {
            if (flvs.Length < 2)
            {
               DownloadLog.E(" at least two files needed to perform merge");
               return false;
            }
            if (File.Exists(finalFile))
            {
                try
                {
                    File.Delete(finalFile);
                }
                catch (Exception )
                {
                    throw new Exception("the destination file:"+finalFile +" is already exist, and can no be overwriten");
                }
            }
            foreach(string file in flvs)
            {
                if (!File.Exists(file))
                {
                    throw new Exception("the file "+file+" dose not exist");
                }
                // The extension check is case-insensitive, so .FLV passes; file contents are not
                // inspected here.
                if (!Path.GetExtension(file).ToLower().Equals(".flv"))
                {
                    throw new Exception("the file " + file + " is not a flv file");
                }
            }           
            this.mTotalFlv = flvs.Length -  1;

            // append all flvs one by one               
            int i = 0;
            string f1 = flvs[0];
            string f2 = null;
            long currentTick = 0;
            string tempFile = null;

            OnCombindProgress(1, mCurrentFlv, mTotalFlv);
            for (i = 1; i < flvs.Length; i++)
            {
                this.mCurrentFlv = i;
                f2 = flvs[i];
                // Adding i to the tick count keeps names distinct even when two iterations read
                // the same clock value; the names are relative, so temp files land in the
                // process's current directory.
                currentTick = DateTime.Now.Ticks + i;
                tempFile = "tmp"+currentTick+".flv";
                if (!this.Combine2Flvs(f1,f2,tempFile))
                {
                    return false;
                }

                //delete last temp file
                if (i > 1)
                {
                    // Only from the second merge on is f1 a temp file; at i == 1 it is still the
                    // first source, which is kept until the final cleanup.
                    if (File.Exists(f1))
                    {
                        File.Delete(f1);
                    }
                }
                f1 = tempFile;
                OnCombindProgress(100, mCurrentFlv, mTotalFlv);
            }
            OnCombindProgress(100, mCurrentFlv, mTotalFlv);
            //rename f1 to destination file name
            if (File.Exists(tempFile))
            {
                try
                {
                    // tempFile holds the last merge's output; sources are deleted only after the
                    // move succeeds, and a failure in either step is logged and returns false.
                    File.Move(tempFile,finalFile);
                    //delete all source file
                    foreach (String f in flvs)
                    {
                        File.Delete(f);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    DownloadLog.E("Error happened when moving file:" + tempFile + " : " + e.Message);
                    return false;
                }                
            }
            return false;
        }

        

        /// <summary>
        /// Writes dest as src1 in full followed by src2 without its head, using a fresh FlvFile
        /// (f2) as the writer. CreateHead gets all of src1's bytes plus combined duration and size
        /// values, then AppendStream adds the rest. Reports fixed steps 10 to 90, which
        /// OnCombindProgress scales. Any exception is logged and returns false.
        /// </summary>
        private bool Combine2Flvs(string src1, string src2, string dest)
        {
            DownloadLog.D("Enter Combine2Flvs( " + src1 + "," + src2 + "," +dest+")");
            FlvFile f1 = new FlvFile();
            FlvFile f2 = new FlvFile();

            try
            {
                //read 1st file head and data            
                using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(src1)))
                {
                    OnCombindProgress(10, mCurrentFlv, mTotalFlv);
                    // f1's Duration, DurationPos, FileSize and FileSizePos are read after this
                    // call to build the merged head.
                    f1.ReadHeadFromStream(ms, ms.Length);
                    byte[] f1bytes = new byte[ms.Length];
                    // Rewinds so the copy starts at byte 0, whatever position the head parse left
                    // behind.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(f1bytes, 0, (int)ms.Length);
                    OnCombindProgress(20, mCurrentFlv, mTotalFlv);
                    ms.Close();

                    FlvFile ef2 = new FlvFile();
                    using (MemoryStream ms2 = new MemoryStream(File.ReadAllBytes(src2)))
                    {
                        ef2.ReadHeadFromStream(ms2, ms2.Length);
                        OnCombindProgress(30, mCurrentFlv, mTotalFlv);
                        // Skips src2's head plus the 4 bytes after it; e.g. a 1,000-byte file with
                        // HeadSize 300 leaves a 696-byte array read from offset 304.
                        byte[] f2bytes = new byte[ms2.Length - ef2.HeadSize - 4];
                        ms2.Seek(ef2.HeadSize + 4, SeekOrigin.Begin);
                        // Reads the rest of src2, its last PreviousTagSize included.
                        ms2.Read(f2bytes, 0, f2bytes.Length);
                        OnCombindProgress(40, mCurrentFlv, mTotalFlv);
                        ms2.Close();
                        // create head:dest, byte[] headbin,double duration, long durationPos,long fileSize, long filesizePos
                        // head data size = data size of f1 + data size of f2 - head size of f2
                        if (!f2.CreateHead(dest, f1bytes, f1.Duration + ef2.Duration, f1.DurationPos, f1.FileSize + ef2.FileSize - ef2.HeadSize, f1.FileSizePos))
                        {
                            DownloadLog.E("CreateHead failed: ");
                            return false;
                        }

                        OnCombindProgress(80, mCurrentFlv, mTotalFlv);
                        // The second argument is src1's Duration times DurationBase, e.g. 12.5 ×
                        // 1000 = 12500.
                        if (!f2.AppendStream(f2bytes, f1.Duration * FlvManager.DurationBase))
                        {
                            DownloadLog.E("AppendStream failed: ");
                            return false;
                        }
                        OnCombindProgress(90, mCurrentFlv, mTotalFlv);
                    }//using f2

                }//using f1

            }
            catch (Exception exp)
            {
                DownloadLog.E("combining failed: " + exp.Message);
                return false;
            }

            return true;
        }

        private void OutLineHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {                       
            // Empty lines are skipped, and so is the null Data that marks the end of the
            // redirected stream.
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                const string progressPattern = @"progress=(\d+)";
                // A line containing progress=37 anywhere in it raises 37 as a convert progress
                // value.
                Regex r = new Regex(progressPattern, options);
                Match m = r.Match(outLine.Data);                
                if (m.Success)
                {
                    int progress = System.Convert.ToInt32(m.Groups[1].Value);
                    ProgressEvent pe = new ProgressEvent();
                    pe.progress = progress;
                    if (ConvertProgressEventHandler != null)
                    {
                        ConvertProgressEventHandler.BeginInvoke(null, pe, null, null);
                    }
                }                
            }
        }

        private void OnCombindProgress(int progress, int current, int total)
        {
            // Overall percent = (current - 1) * (100 / total) + progress / total; with 4 merges,
            // merge 2 at 40 gives 35, and the last merge at 100 gives 100.
            // The current and total arguments are ignored in favor of the fields.
            int p = (int)((mCurrentFlv - 1) * (100.0 / mTotalFlv *1.0) + progress / (mTotalFlv * 1.0));
            
            // Each call starts a separate asynchronous handler invocation, so the merge itself
            // never waits on listeners.
            ProgressEvent pe = new ProgressEvent();
            pe.progress = p;
            if (CombineProgressEventHandler != null)
            {              
                CombineProgressEventHandler.BeginInvoke (null, pe, null, null);

            }

        }

        /// <summary>
        /// True when both files report the same Width and Height; nothing else is compared.
        /// </summary>
        private bool AreFlvsCombindable(FlvFile f1, FlvFile f2)
        {
            if (f1.Width == f2.Width && f1.Height == f2.Height)
            {
                return true;
            }
            return false;
        }
    }
}
