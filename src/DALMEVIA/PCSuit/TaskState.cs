namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// the state of exec.
    /// </summary>
    internal enum TaskState
    {
        /// <summary>
        /// Values count up from zero in this order, so adding a state anywhere but the end shifts
        /// every later number.
        /// </summary>
        NEW = 0,
        RUNNING,
        PAUSED,
        STOPPED,
        FINISHED,
        ERROR,
        INVALID
    };
}
