/*
 * A cache watcher for videos, with no state of its own.
 */
namespace PCSuitLibary.Cache
{
    class CacheVideoSyn : CacheWatcher
    {
        public CacheVideoSyn()
            : base()
        {
        }
    }
}
