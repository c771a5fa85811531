/*
 * Keeps a multicast callback list behind a private lock, so handlers can be added, removed and
 * raised from different threads; raising runs every handler on the caller's thread.
 */
using System;
using System.Runtime.CompilerServices;

namespace DALMEVIA.PCSuit.Async {
    public class AsyncEvent {
        private readonly object mEventLock = new object();
        private event Action<EventArgs> InternalEvent;

        public event Action<EventArgs> Event {
            add {
                lock (mEventLock) {
                    // Adding or removing null does nothing.
                    if (value == null) return;
                    InternalEvent += value;
                }
            }
            remove {
                lock (mEventLock) {
                    if (value == null) return;
                    InternalEvent -= value;
                }
            }
        }

        public virtual void OnEvent(EventArgs e) {
            Action<EventArgs> handler;
            lock (mEventLock) {
                // Copies the delegate under the lock and invokes it outside, so a handler may
                // subscribe or unsubscribe without deadlocking.
                handler = InternalEvent;
            }
            if (handler != null) handler(e);
        }
    }
}
