namespace DALMEVIA.PCSuit.Downloading
{
    /// <summary>
    /// One stretch of a download: BytesReceived counts what the response has delivered, Offset how
    /// many of those bytes are already in the local file (DownloadFile.Write skips them).
    /// </summary>
    public class Segment
    {
        public int Offset;
        public int BytesReceived;
    }
}
