/*
 * Tracks bytes downloaded in two totals: one carried across runs in DownloadSize.cache under the
 * external cache path, and one for the current run only. The first GetInstance call loads the
 * persisted total. Add grows both totals, and the static Exit writes the persisted total back and
 * stops further accumulation. The state lives in static fields, so instance members and Exit share
 * it.
 */
using System;
using CoreUtils.Common;
using System.IO;

namespace PCSuitLibary.Model
{
    class DownloadedHelper
    {
        private static long mDownloadedSize;
        private static long mCurrentRuntimeSize;
        private static string mDownloadSizePath;
        /// <summary>
        /// Once Exit sets this, both Add overloads leave the totals unchanged.
        /// </summary>
        private static volatile bool mIsExited;
        private static DownloadedHelper mInstance;

        public string TotalDownloadedSize
        {
            get
            {
                return TypeConvert.SetBytesSizetoSizeString(mDownloadedSize);
            }
        }

        public long CurrentRuntimeDownloadSize
        {
            get { return mCurrentRuntimeSize; }
        }

        private DownloadedHelper()
        {
            try
            {
                mDownloadSizePath = Path.Combine(Config.GetExternalCachePath(), "DownloadSize.cache");
                if (File.Exists(mDownloadSizePath))
                {
                    string size = File.ReadAllText(mDownloadSizePath);
                    if (size != null)
                    {
                        // A file that does not parse leaves the total at 0, since TryParse writes
                        // 0 on failure.
                        long.TryParse(size, out mDownloadedSize);
                    }
                }
                else
                {
                    mDownloadedSize = 0;
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Download]", ex.Message + ex.StackTrace);
            }
        }

        public static DownloadedHelper GetInstance()
        {
            // The first call creates the instance and reads the cache file; later calls return the
            // same instance.
            if (mInstance == null)
            {
                mInstance = new DownloadedHelper();
            }

            return mInstance;
        }

        /// <summary>
        /// Adds to both totals and returns the persisted total. Example: a stored total of 1000 and
        /// a run total of 0, plus 500, returns 1500 and leaves the run total at 500.
        /// </summary>
        public long Add(long byteSize)
        {
            if (!mIsExited)
            {
                mDownloadedSize += byteSize;
                mCurrentRuntimeSize += byteSize;
            }
            return mDownloadedSize;
        }

        public string Add(string byteSize)
        {
            if (!mIsExited)
            {
                long lsize = 0;
                if (byteSize != null)
                {
                    lsize = TypeConvert.GetBytesSizefromSizeString(byteSize);
                }
                mDownloadedSize += lsize;
                mCurrentRuntimeSize += lsize;
            }

            return TypeConvert.SetBytesSizetoSizeString(mDownloadedSize);
        }

        public static void Exit()
        {
            try
            {
                // The flag limits the file write to one attempt and is set before writing, so a
                // failed write still stops accumulation.
                if (!mIsExited)
                {
                    mIsExited = true;
                    File.WriteAllText(mDownloadSizePath, mDownloadedSize.ToString());
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Download]", ex.Message + ex.StackTrace);
            }
        }
    }
}
