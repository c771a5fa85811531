/*
 * A plain data holder with five public fields and a fixed class name from GetClassName; it has no
 * logic, so callers fill the fields directly.
 */
using System;
using CoreUtils.Common;
using Newtonsoft.Json;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class EBookDownloadTrack : UserLogBase
    {
        public string Provider;
        public string Category;
        public int Book;
        public string Method;
        public string Page;

        public override string GetClassName()
        {
            return "EBookDownloadTrack";
        }
    }
}
