/*
 * Runs one HTTP download on a background thread and reports its state to listeners. Start creates
 * the worker, and the worker asks for the remote file's details. It then creates or reopens the
 * partial file, streams the remaining bytes into it and ends the file. Stop and Pause set a
 * requested end that the read loop checks between reads. mLock guards the worker, the waiting flag
 * and the held end state, while the state and the requested end are volatile so that both threads
 * see changes without locking. Listeners run on whichever thread changes the state.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using DALMEVIA.PCSuit.Protocols;

namespace DALMEVIA.PCSuit.Downloading
{
    /// <summary>
    /// Downloads one URL into a local file on its own thread, through a resumable .wd file
    /// (DownloadFile). Every change of State, and the progress while downloading, is raised on
    /// StateListener. Stop and Pause keep the partial file, so Start, Resume or a restore from the
    /// download folder carry on from the bytes already received.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// What the server reported before the transfer. Run closes the response at once and uses
        /// only the length and AcceptRanges, passing the rest to a new DownloadFile.
        /// </summary>
        public class RemoteFileInfo
        {
            public HttpWebResponse HttpResponse;
            public string MimeType;
            public DateTime LastModified;
            public long Length;
            public bool AcceptRanges;
        }

        /// <summary>
        /// A read takes at most 64 KB. While downloading, progress is raised at most once every
        /// half second, in addition to every state change.
        /// </summary>
        private const int BUFFER_SIZE = 64 * 1024;
        private const int NOTIFY_INTERVAL_MS = 500;

        /// <summary>
        /// A counter shared by all instances, so each Downloader in the process gets its own Sid,
        /// starting at 1. Interlocked keeps constructors on different threads from taking the same
        /// number.
        /// </summary>
        private static int mLastSid;

        private readonly object mLock = new object();
        private DownloadFile mFile;
        private Thread mWorker;
        /// <summary>
        /// READY means no end has been requested. EndRun sets STOPPED or PAUSED here, and the read
        /// loop stops when it sees anything else.
        /// </summary>
        private volatile DownloadState mRequestedEnd = DownloadState.READY;
        private volatile DownloadState mState = DownloadState.READY;
        /// <summary>
        /// True while EndRun is waiting on Join. During that time Finish stores the end state in
        /// mHeldEnd for EndRun to raise, instead of raising it itself.
        /// </summary>
        private bool mStopWaiting;
        private DownloadState? mHeldEnd;

        public event EventHandler StateListener;

        public Downloader(string url, string localFile)
            : this(url, url, localFile)
        {
        }

        public Downloader(string resourceUrl, string originalUrl, string localFile)
        {
            Sid = Interlocked.Increment(ref mLastSid);
            ResourceUrl = resourceUrl;
            OriginalUrl = originalUrl;
            LocalFile = localFile;
            Title = Path.GetFileNameWithoutExtension(localFile);
        }

        /// <summary>
        /// Continues an unfinished download read back from its .wd file when it is started.
        /// </summary>
        public Downloader(DownloadFile file)
            : this(file.ResourceUrl, file.OriginalUrl ?? file.ResourceUrl, file.DestFileName)
        {
            // Progress reflects the bytes already on disk before Start is ever called.
            mFile = file;
            UpdateProgress();
        }

        public int Sid { get; private set; }

        public int SessionId
        {
            get { return Sid; }
        }

        public DownloadState State
        {
            get { return mState; }
        }

        /// <summary>
        /// Bytes a second over the current run.
        /// </summary>
        public double Rate { get; private set; }

        /// <summary>
        /// Percent of the file received, 0 to 100.
        /// </summary>
        public int Progress { get; private set; }

        public string LocalFile { get; private set; }

        public string ResourceUrl { get; private set; }

        public string OriginalUrl { get; private set; }

        public string Title { get; set; }

        public void Start()
        {
            lock (mLock)
            {
                // A second Start while the worker is alive does nothing. Otherwise the requested
                // end is reset, so a paused or stopped download can run again. STARTING is raised
                // before the thread begins, so it always comes before the worker's DOWNLOADING.
                if (mWorker != null && mWorker.IsAlive)
                    return;
                mRequestedEnd = DownloadState.READY;
                mWorker = new Thread(Run) { IsBackground = true, Name = "Downloader " + Sid };
                SetState(DownloadState.STARTING);
                mWorker.Start();
            }
        }

        public void Stop()
        {
            EndRun(DownloadState.STOPING, DownloadState.STOPPED);
        }

        public void Pause()
        {
            EndRun(DownloadState.PAUSING, DownloadState.PAUSED);
        }

        public void Resume()
        {
            if (mState == DownloadState.PAUSED)
                Start();
        }

        /// <summary>
        /// Asks a running transfer to end in the given state and waits for it; a transfer that is
        /// not running takes that state at once. The waiting call raises the run's end state after
        /// the worker is over, so a listener that needs the caller's locks does not hold it up.
        /// </summary>
        private void EndRun(DownloadState ending, DownloadState ended)
        {
            Thread worker;
            lock (mLock)
            {
                worker = mWorker;
                if (worker == null || !worker.IsAlive)
                {
                    // With no live worker, the end state is set at once. FINISHED is kept, though,
                    // so a Stop or Pause after completion does not overwrite it.
                    if (mState != DownloadState.FINISHED)
                        SetState(ended);
                    return;
                }
                mRequestedEnd = ended;
                SetState(ending);
                // When a listener on the worker itself calls this, it must not Join its own
                // thread. It only sets the request and returns, and the worker's Finish raises the
                // end state.
                if (worker == Thread.CurrentThread)
                    return;
                mStopWaiting = true;
            }
            // The wait lasts at most 30 seconds. If the worker is still running after that,
            // mStopWaiting is cleared anyway and the worker raises its own end state when it
            // reaches Finish.
            worker.Join(30000);
            DownloadState? end;
            lock (mLock)
            {
                mStopWaiting = false;
                end = mHeldEnd;
                mHeldEnd = null;
            }
            if (end != null)
                SetState(end.Value);
        }

        private void Run()
        {
            Stream stream = null;
            try
            {
                // A null reply means the file could not be queried. The result is ERROR, and no
                // local file is touched.
                RemoteFileInfo remote = HttpService.GetRemoteFileInfo(ResourceUrl, 0);
                if (remote == null)
                {
                    Finish(DownloadState.ERROR);
                    return;
                }
                remote.HttpResponse.Close();

                Segment segment = new Segment();
                // A new partial file is allocated when nothing was restored or when the restored
                // .wd file no longer exists. Otherwise the existing file is reopened at its
                // received byte count.
                if (mFile == null || !File.Exists(mFile.TempFile))
                {
                    mFile = new DownloadFile();
                    mFile.RemotFileInfo = remote;
                    if (!mFile.AllocateLocalFile(LocalFile, (int)remote.Length, ResourceUrl, OriginalUrl))
                    {
                        // Clearing mFile makes the next Start allocate again instead of reopening
                        // a file that failed.
                        mFile = null;
                        Finish(DownloadState.ERROR);
                        return;
                    }
                }
                else if (!mFile.ReopenFile(LocalFile, mFile.ReceivedBytes))
                {
                    Finish(DownloadState.ERROR);
                    return;
                }

                long start = mFile.ReceivedBytes;
                // Resuming at an offset needs range support. For example, with 1000 bytes already
                // received and no AcceptRanges, Offset becomes 1000 and the request starts again
                // at byte 0.
                if (start > 0 && !remote.AcceptRanges)
                {
                    // The whole file comes again; Write skips what is already on disk.
                    segment.Offset = (int)start;
                    start = 0;
                }
                // When every byte is already on disk, no stream is opened, the loop is skipped and
                // the file is ended as complete.
                if (start < mFile.FileLength)
                {
                    stream = HttpService.CreateStream(ResourceUrl, start, 0);
                    if (stream == null)
                    {
                        mFile.End(false);
                        Finish(DownloadState.ERROR);
                        return;
                    }
                }

                SetState(DownloadState.DOWNLOADING);
                byte[] buffer = new byte[BUFFER_SIZE];
                DateTime begin = DateTime.Now;
                DateTime lastNotify = begin;
                long runBytes = 0;
                while (stream != null && mFile.ReceivedBytes < mFile.FileLength && mRequestedEnd == DownloadState.READY)
                {
                    // Reads are capped at the bytes still needed plus Offset. With FileLength
                    // 5000, 1000 bytes received and Offset 1000, the cap is the whole 5000 being
                    // resent. With range support, Offset is 0 and the cap is 4000.
                    int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, mFile.FileLength - mFile.ReceivedBytes + segment.Offset));
                    // A read of 0 means the server closed early. The loop ends, and the unfinished
                    // file gives ERROR unless an end was requested.
                    if (read <= 0)
                        break;
                    segment.BytesReceived += read;
                    uint before = mFile.ReceivedBytes;
                    if (!mFile.Write(buffer, segment, read))
                    {
                        mFile = null;
                        Finish(DownloadState.ERROR);
                        return;
                    }
                    // Only the bytes that Write added to ReceivedBytes are counted. Resent bytes
                    // that are skipped do not raise Rate, which is these bytes divided by the
                    // seconds since this run began.
                    runBytes += mFile.ReceivedBytes - before;
                    UpdateProgress();
                    double seconds = (DateTime.Now - begin).TotalSeconds;
                    Rate = seconds > 0 ? runBytes / seconds : 0;
                    if ((DateTime.Now - lastNotify).TotalMilliseconds >= NOTIFY_INTERVAL_MS)
                    {
                        lastNotify = DateTime.Now;
                        Notify();
                    }
                }

                // Complete: End(true) is called and mFile is cleared, and a false result from End
                // gives ERROR. Incomplete: End(false) keeps the partial file, and the state
                // becomes the requested end, or ERROR when none was requested.
                if (mFile.ReceivedBytes >= mFile.FileLength)
                {
                    bool moved = mFile.End(true);
                    mFile = null;
                    Finish(moved ? DownloadState.FINISHED : DownloadState.ERROR);
                }
                else
                {
                    mFile.End(false);
                    Finish(mRequestedEnd == DownloadState.READY ? DownloadState.ERROR : mRequestedEnd);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged, the partial file is kept through End(false) and the
                // result is ERROR. The finally block closes the stream on every path.
                DownloadLog.E("Downloader " + Sid + " failed: " + e.Message);
                if (mFile != null)
                    mFile.End(false);
                Finish(DownloadState.ERROR);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        private void UpdateProgress()
        {
            // The product is taken in long before dividing, so 2500 of 10000 bytes gives 25. A
            // FileLength of 0 leaves Progress unchanged.
            if (mFile != null && mFile.FileLength > 0)
                Progress = (int)(mFile.ReceivedBytes * 100L / mFile.FileLength);
        }

        private void Finish(DownloadState state)
        {
            // FINISHED sets Progress to 100 before any listener hears of it.
            if (state == DownloadState.FINISHED)
                Progress = 100;
            lock (mLock)
            {
                // While EndRun is blocked in Join, the end state is held for it to raise rather
                // than raised here.
                if (mStopWaiting)
                {
                    mHeldEnd = state;
                    return;
                }
            }
            SetState(state);
        }

        private void SetState(DownloadState state)
        {
            // Each state change notifies listeners at once on the calling thread. That may be the
            // worker, or the thread that called Start, Stop or Pause.
            mState = state;
            Notify();
        }

        private void Notify()
        {
            EventHandler listener = StateListener;
            if (listener == null)
                return;
            // A listener that throws is logged and its exception is swallowed, so it cannot end
            // the worker's loop or break a Stop.
            try
            {
                listener(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                DownloadLog.E("Downloader " + Sid + " listener failed: " + e.Message);
            }
        }
    }
}
