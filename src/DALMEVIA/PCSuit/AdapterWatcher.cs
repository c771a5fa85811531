/*
 * Keeps a process-wide list of live adapters so that network stops and cache refreshes can be sent
 * to all of them. Adapters register through AddAdapterItem (ApplicationAdapter does this when it
 * is created) and remove themselves in their finalizers. StopAdapterNetwork resets the shared API
 * level and cancels every adapter's network work, and Refresh asks each adapter to drop its cached
 * state. GetInstance must run before any add or remove, because it creates the list that those
 * methods lock on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Have to initialize this Class before use Adapter classes
    /// </summary>
    public class AdapterWatcher
    {
        /// <summary>
        /// Callback Func for upper layer, such as UI
        /// </summary>
        private static PCSuitLibary.Delegates.GlobalExceptionCallback mGlobalException = null;

        ////////service instance
        private static AdapterWatcher instance = null;

        /// <summary>
        /// Created together with the singleton and also used as the lock object for every access.
        /// </summary>
        private static System.Collections.Generic.List<AdapterParent> adapterList = null;

        private volatile bool mIsNetworkConnectionStopped = false;

        public static void SetGlobalExceptionCallback(PCSuitLibary.Delegates.GlobalExceptionCallback callback)
        {
            mGlobalException = callback;
        }


        private AdapterWatcher() { }


        public static AdapterWatcher GetInstance()
        {
            // The instance and the list are created together on the first call, so the list is
            // non-null from then on.
            if (instance == null)
            {
                instance = new AdapterWatcher();
                adapterList = new System.Collections.Generic.List<AdapterParent>();
            }

            return instance;
        }

        public void AddAdapterItem(AdapterParent item)
        {
            lock (adapterList)
            {
                // Duplicates are ignored, so registering the same adapter twice leaves a single
                // entry.
                if (!adapterList.Contains(item))
                {
                    adapterList.Add(item);
                }
            }
        }

        public void RemoveAdapterItem(AdapterParent item)
        {
            lock (adapterList)
            {
                if (adapterList != null && adapterList.Contains(item))
                {
                    adapterList.Remove(item);
                }
            }
        }


        /// <summary>
        /// Send connection service when new connetion request is come in.
        /// </summary>
        public void StopAdapterNetwork()
        {
            try
            {
                // The level is reset to Level_1 first. SetApiValue does not assign for Level_1, so
                // apiValue keeps its old value, while the table getters switch to the newer table
                // types.
                DALMEVIA.PCSuit.AdapterParent.SetAPILevel(CoreUtils.Consts.AndroidOS.APILevel.Level_1);

                if (adapterList != null)
                {
                    for (int i = 0; i < adapterList.Count; i++)
                    {
                        AdapterParent item = null;

                        // Only the index read is locked, and each adapter is called after the lock
                        // is released; if the list shrank in the meantime, the bounds check leaves
                        // item null and that slot is skipped.
                        lock (adapterList)
                        {
                            if (i < adapterList.Count)
                            {
                                item = adapterList[i];
                            }
                        }

                        if (item != null)
                        {
                            item.CancelNetworkTask();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions go to the registered callback; when none is set, they are dropped.
                if (mGlobalException != null)
                {
                    mGlobalException(exp);
                }
            }
        }

        public void Refresh()
        {
            if (adapterList != null)
            {
                // Uses the same locked-read, unlocked-call pattern as StopAdapterNetwork, but
                // without a catch, so exceptions from an adapter's Refresh reach the caller.
                for (int i = 0; i < adapterList.Count; i++)
                {
                    AdapterParent item = null;

                    lock (adapterList)
                    {
                        if (i < adapterList.Count)
                        {
                            item = adapterList[i];
                        }
                    }

                    if (item != null)
                    {
                        item.Refresh();
                    }
                }
            }
        }


    }
}
