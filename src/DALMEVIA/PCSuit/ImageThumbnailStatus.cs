/*
 * Thumbnail query states: still querying, finished or invalid, with StillQuerying as default 0.
 */
namespace DALMEVIA.PCSuit
{
    internal enum ImageThumbnailStatus
    {
        StillQuerying = 0,
        Finished = 1,
        Invalid = 2,
    }
}
