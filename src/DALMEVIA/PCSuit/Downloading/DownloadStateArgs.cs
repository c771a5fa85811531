/*
 * Carries a snapshot of one download's session id, state, progress, rate, local file and title to
 * listeners.
 */
using System;
using System.Collections;

namespace DALMEVIA.PCSuit.Downloading
{
    public class DownloadStateArgs : EventArgs
    {
        public int sid;
        public DownloadState state;
        public int progress;
        public double rate;
        public string localFile;
        public string title;
        public Hashtable pairs;
    }

}
