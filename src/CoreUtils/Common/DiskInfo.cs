using System.IO;

namespace CoreUtils.Common
{
    public static class DiskInfo
    {
        /// <summary>
        /// The free, total and caller-available bytes of the drive holding path.
        /// </summary>
        public static bool GetDiskFreeSpaceEx(string path, ref long freeBytes, ref long totalBytes, ref long availableBytes)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            freeBytes = drive.TotalFreeSpace;
            totalBytes = drive.TotalSize;
            availableBytes = drive.AvailableFreeSpace;
            return true;
        }
    }

    public static class DateUtil
    {
        /// <summary>
        /// Milliseconds from 1970-01-01 UTC to time.
        /// </summary>
        public static double GetMilliTimeStamp(System.DateTime time)
        {
            return (time.ToUniversalTime() - TypeConvert.GetStandardUTCTime()).TotalMilliseconds;
        }
    }
}
