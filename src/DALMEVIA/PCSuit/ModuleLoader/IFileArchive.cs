namespace DALMEVIA.PCSuit.ModuleLoader
{
    /// <summary>
    /// for decompressing file
    /// </summary>
    public interface IFileArchive
    {
        /// <summary>
        /// Unpacks the archive into destPath and returns whether it succeeded.
        /// </summary>
        bool Unarchive(string archiveFilePath, string destPath);
    }
}
