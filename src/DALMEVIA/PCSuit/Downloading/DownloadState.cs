/*
 * Nine download states with fixed values, READY as zero through ERROR as eight.
 */
namespace DALMEVIA.PCSuit.Downloading
{
    public enum DownloadState
    {
        READY=0,
        STARTING = 1,
        DOWNLOADING =2,
        PAUSING = 3,
        PAUSED = 4,
        STOPING =5,
        STOPPED=6,
        FINISHED=7,
        ERROR=8
    }
}
