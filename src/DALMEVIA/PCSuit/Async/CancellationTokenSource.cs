/*
 * Owns the cancel event and listener list and hands both to the single token it creates; Cancel
 * sets the event and then runs the listeners.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;

namespace DALMEVIA.PCSuit.Async {
    /// <summary>
    ///     Signals that an action should be cancelled
    /// </summary>
    [HostProtection(Synchronization = true, ExternalThreading = true), ComVisible(false)]
    public sealed class CancellationTokenSource : IDisposable {
        /// <summary>
        ///     Creates a CancellationTokenSource
        /// </summary>
        public CancellationTokenSource() {
            // Field initializers run before this body regardless of where they appear in the
            // class, so both shared objects already exist here.
            Token = new CancellationToken(this, mCancelEvent, mCancelListeners);
        }

        private readonly ManualResetEvent mCancelEvent = new ManualResetEvent(false);
        private readonly AsyncEvent mCancelListeners = new AsyncEvent();

        /// <summary>
        ///     Returns whether this CancellationTokenSource has been cancelled
        /// </summary>
        public bool IsCancellationRequested {
            get { return mCancelEvent.WaitOne(0, false); }
        }

        /// <summary>
        ///     Returns the CancellationToken associated with this CancellationTokenSource
        /// </summary>
        public CancellationToken Token { get; private set; }

        public void Dispose() {
        }

        /// <summary>
        ///     Cancels this CancellationTokenSource
        /// </summary>
        public void Cancel() {
            // The event is set first, so listeners, and any Register call made meanwhile, already
            // see IsCancellationRequested as true. A second Cancel leaves the event set and runs
            // every listener again.
            mCancelEvent.Set();
            mCancelListeners.OnEvent(new EventArgs());
        }
    }
}
