/*
 * Outcome codes for download logging.
 */
using System;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public enum DownloadStatus
    {
        /// <summary>
        /// 下载成功
        /// </summary>
        Success = 1,

        /// <summary>
        /// 下载失败
        /// </summary>
        Error = 2,

        /// <summary>
        /// 下载取消
        /// </summary>
        Cancel = 3,

        /// <summary>
        /// Members without a value continue from Cancel = 3, so DOWNLOAD_START is 4 and
        /// DOWNLOAD_COMMIT is 9.
        /// </summary>
        DOWNLOAD_START,
        DOWNLOAD_FAILED,
        DOWNLOAD_CANCEL,
        DOWNLOAD_FINISH,
        DOWNLOAD_COLSE,
        DOWNLOAD_COMMIT,
    }
}
