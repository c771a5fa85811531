/*
 * Read side of a cancellation pair. A manual-reset event records the cancelled state, and an
 * AsyncEvent holds the callbacks; both are handed in by the source that owns them. Callers poll
 * the event, wait on it, or register callbacks, and each registration returns an object whose
 * Dispose removes that callback again.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;

namespace DALMEVIA.PCSuit.Async {
    [HostProtection(Synchronization = true, ExternalThreading = true), ComVisible(false)]
    public sealed class CancellationToken {
        private readonly ManualResetEvent mCancelEvent;
        private readonly AsyncEvent mCancelListeners;

        /// <summary>
        /// The event and listener list are the source's own instances, so Cancel on the source is
        /// visible here at once.
        /// </summary>
        public CancellationToken(CancellationTokenSource source, ManualResetEvent cancelEvent, AsyncEvent cancelListeners) {
            Source = source;
            mCancelEvent = cancelEvent;
            mCancelListeners = cancelListeners;
        }

        private CancellationTokenSource Source { get; set; }

        public WaitHandle WaitHandle {
            get { return mCancelEvent; }
        }

        /// <summary>
        ///     Returns whether cancellation has been requested for the token that this CancelationTokenSource creates
        /// </summary>
        public bool IsCancellationRequested {
            // A zero timeout makes WaitOne a non-blocking test of the event's state.
            get { return mCancelEvent.WaitOne(0, false); }
        }

        public CancellationTokenRegistration Register(ICancellable action) {
            // Wraps the cancellable in the EventArgs-shaped delegate that the listener list
            // stores. The same delegate instance goes into the registration, so Dispose removes
            // exactly this entry.
            Action<EventArgs> handler = x => action.Cancel();
            mCancelListeners.Event += handler;
            // A token already cancelled calls the new callback at once.
            if (IsCancellationRequested) handler(new EventArgs());
            return new CancellationTokenRegistration(mCancelListeners, handler);
        }

        public CancellationTokenRegistration Register(SimpleAction action) {
            // Same wrapping for a parameterless callback.
            Action<EventArgs> handler = x => action();
            mCancelListeners.Event += handler;
            // A token already cancelled calls the new callback at once.
            if (IsCancellationRequested) handler(new EventArgs());
            return new CancellationTokenRegistration(mCancelListeners, handler);
        }

        /// <summary>
        ///     Registers a delegate that will be called when this CancellationToken is canceled.
        /// </summary>
        /// <param name="callback">
        ///     The delegate to be executed when the token is canceled.
        /// </param>
        /// <param name="state">
        ///     An object that represents the state to be passed to the
        ///     <paramref name="callback" /> when it is invoked.
        /// </param>
        /// <returns>The <see cref="CancellationTokenRegistration" /> instance that can be used to deregister the callback.</returns>
        public CancellationTokenRegistration Register(Action<Object> callback, Object state) {
            // The state object is captured here and passed to callback each time cancellation
            // fires.
            Action<EventArgs> handler = x => callback(state);
            mCancelListeners.Event += handler;
            // A token already cancelled calls the new callback at once.
            if (IsCancellationRequested) handler(new EventArgs());
            return new CancellationTokenRegistration(mCancelListeners, handler);
        }

        /// <summary>
        ///     Waits for CancellationToken to be cancelled, or timeout to run out
        /// </summary>
        /// <param name="token">CancellationToken to wait for</param>
        /// <param name="timeout">Amount of time (in milliseconds) to wait for cancellation</param>
        /// <param name="throwOnCancel">Whether or not this method should throw a CancelException when the token is cancelled</param>
        /// <exception cref="OperationCanceledException">This method throws when the token is canceled, and throwOnCancel is true</exception>
        public static void WaitForCancel(CancellationToken token, int timeout, bool throwOnCancel) {
            // Blocks for up to timeout milliseconds, and Timeout.Infinite waits indefinitely. It
            // returns normally on timeout, and also on cancellation when throwOnCancel is false,
            // so callers tell the two apart only by checking IsCancellationRequested.
            bool signaled = token.mCancelEvent.WaitOne(timeout, false);
            if (signaled && throwOnCancel) throw new OperationCanceledException();
        }
    }
}
