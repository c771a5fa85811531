/*
 * Event data carrying one integer progress value for convert and combine events.
 */
using System;

namespace DALMEVIA.PCSuit.Downloading.FlvCore
{
    public class ProgressEvent : EventArgs {
        public int progress;            
    }
}
