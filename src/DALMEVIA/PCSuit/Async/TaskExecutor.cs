using System.Threading;

namespace DALMEVIA.PCSuit.Async
{
    public delegate void SimpleAction();

    /// <summary>
    /// Takes a token so the work can be stopped, and returns any result as object.
    /// </summary>
    public delegate object CancellableAction(CancellationToken token);

    public delegate object CancellableAction<T>(CancellationToken token, T arg);

    /// <summary>
    /// The per-instance interface that can be used to cancel an in-progress action.
    /// </summary>
    public interface ICancellable
    {
        void Cancel();
    }
}
