/*
 * Download outcome for logs; values start at 1, so default 0 names no member.
 */
using System;
using System.Windows.Forms;

using PCSuitLibary.CloudServer;

namespace PCSuitLibary.UserLog.Action
{
    public enum DownloadStatus
    {
        Success = 1,
        Error = 2,
        Cancel = 3
    }
}
