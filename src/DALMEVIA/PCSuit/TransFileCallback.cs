namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Called with the result of a finished transfer.
    /// </summary>
    internal delegate void TransFileCallback(string localfile, string remotefile, FileTransferStatusCode errcode);
}
