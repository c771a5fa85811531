/*
 * Handle for one callback added to a token's listener list; disposing it removes that callback.
 */
using System;
using System.Security.Permissions;

namespace DALMEVIA.PCSuit.Async {
    [HostProtection(Synchronization = true, ExternalThreading = true)]
    public sealed class CancellationTokenRegistration : IEquatable<CancellationTokenRegistration>, IDisposable {
        private readonly object mLock = new object();
        private AsyncEvent mCancelListeners;
        private Action<EventArgs> mFunc;

        public CancellationTokenRegistration(AsyncEvent cancelListeners, Action<EventArgs> func) {
            mCancelListeners = cancelListeners;
            mFunc = func;
        }

        public bool Equals(CancellationTokenRegistration other) {
            bool eq;
            lock (mLock) {
                // Equal when both hold the same delegate and listener list. After Dispose both are
                // null, so two disposed registrations compare equal.
                eq = other.mFunc == mFunc && other.mCancelListeners == mCancelListeners;
            }
            return eq;
        }

        public void Dispose() {
            lock (mLock) {
                // The null check makes Dispose idempotent: later calls find nothing to remove.
                if (mCancelListeners != null) {
                    mCancelListeners.Event -= mFunc;
                    mCancelListeners = null;
                    mFunc = null;
                }
            }
        }
    }
}
