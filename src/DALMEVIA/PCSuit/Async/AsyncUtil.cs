/*
 * Starts a delegate on a thread-pool thread through BeginInvoke. When it finishes, EndInvoke runs,
 * then an optional completion callback, both on that same pool thread. Each overload passes the
 * delegate itself as the async state, so the completion lambda can recover it for EndInvoke. If
 * the action throws, EndInvoke rethrows on the pool thread and the completion callback is not
 * reached.
 */
using System;

namespace DALMEVIA.PCSuit.Async {
    public static class AsyncUtil {
        public static void CallAsync(Action<CancellationToken> action, CancellationToken token) {
            // The cast selects the SimpleAction overload; a bare null would match several
            // overloads.
            CallAsync(action, token, (SimpleAction) null);
        }

        /// <summary>
        ///     Asynchronously starts an <code>Action</code>
        /// </summary>
        /// <param name="action">The <code>Action</code> that will be called asynchronously</param>
        /// <param name="token"></param>
        /// <param name="completionCallback">
        ///     A callback that is fired after the asynchronous action has
        ///     completed
        /// </param>
        public static void CallAsync(Action<CancellationToken> action, CancellationToken token, SimpleAction completionCallback) {
            action.BeginInvoke(token, ar => {
                ((Action<CancellationToken>) ar.AsyncState).EndInvoke(ar);
                if (completionCallback != null) completionCallback();
            }, action);
        }

        /// <summary>
        ///     Calls the given action async.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="token"> The token</param>
        /// <param name="completionCallback">The callback.</param>
        public static void CallAsync(CancellableAction action, CancellationToken token, Action<object> completionCallback) {
            action.BeginInvoke(token, ar => {
                // The action's return value becomes the callback argument.
                object asyncState = ((CancellableAction) ar.AsyncState).EndInvoke(ar);
                if (completionCallback != null) completionCallback(asyncState);
            }, action);
        }

        /// <summary>
        ///     Calls the given action async.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="token"></param>
        /// <param name="completionCallback">The callback.</param>
        /// <param name="state">The state.</param>
        public static void CallAsync(Action<CancellationToken> action, CancellationToken token, Action<object> completionCallback, object state) {
            action.BeginInvoke(token, ar => {
                ((Action<CancellationToken>) ar.AsyncState).EndInvoke(ar);
                // Here the callback receives the caller's state object, not anything the action
                // produced.
                if (completionCallback != null) completionCallback(state);
            }, action);
        }

        public static void CallAsync<T>(CancellableAction<T> action, CancellationToken token, T arg, Action<object> completionCallback) {
            // arg goes to the action alongside the token, and the callback gets the action's
            // return value.
            action.BeginInvoke(token, arg, ar => {
                object asyncState = ((CancellableAction<T>) ar.AsyncState).EndInvoke(ar);
                if (completionCallback != null) completionCallback(asyncState);
            }, action);
        }
    }
}
