/*
 * Contract with one method that takes a path and reports success as a bool.
 */
namespace DALMEVIA.PCSuit.ModuleLoader
{
    public interface IFileFetcher
    {
        bool Fetch(string unarchivePath);
    }
}
