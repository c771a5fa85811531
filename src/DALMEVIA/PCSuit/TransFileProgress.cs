namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Reports a transfer's progress as a percent.
    /// </summary>
    internal delegate void TransFileProgress(string localfile, string remotefile, int percent);
}
