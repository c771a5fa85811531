namespace DALMEVIA.PCSuit
{
    /// <summary> 
    /// operation complete event
    /// </summary> 
    internal delegate void WebClientUploadEvent(object sender, UploadEventArgs e);

    /// <summary> 
    /// operation complete event
    /// </summary> 
    internal delegate void WebClientDownloadEvent(object sender, DownloadEventArgs e);
}
