/*
 * Base for work run on its own background thread: Start sets the state to RUNNING and calls the
 * subclass's Run there, and Run is expected to end by calling Finished or Error after filling
 * mFinishArgs or mErrorArgs. Each of those sets the state, then raises the public event and
 * afterwards the task-manager event, both carrying TaskID and the stored args. Stop only changes
 * taskState, so a running Run has to read that field to end early.
 */
using System;
using System.Threading;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Pairs the task's result or error args with the ID of the task that raised the event.
    /// </summary>
    internal class TaskEventArgs : EventArgs
    {
        public EventArgs Args;

        public int TaskID;
    }

    internal abstract class Task : IDisposable
    {
        protected EventArgs mErrorArgs;
        protected EventArgs mFinishArgs;
        private EventHandler<TaskEventArgs> DoTaskFinishedEvent;
        private EventHandler<TaskEventArgs> DoTaskErrorEvent;
        private EventHandler<TaskEventArgs> DoForTaskManagerFinishedEvent;
        private EventHandler<TaskEventArgs> DoForTaskManagerErrorEvent;

        /// <summary>
        /// Stays -1 until a caller assigns TaskID, so events raised before then report -1.
        /// </summary>
        private int mTaskID = -1;
        protected TaskState taskState = TaskState.INVALID;

        internal Task()
        {
            taskState = TaskState.NEW;
        }

        internal virtual void Start()
        {
            taskState = TaskState.RUNNING;
            Thread t = new Thread(Run);
            // A background thread does not keep the process alive, so an unfinished task ends when
            // the application exits.
            t.IsBackground = true;
            t.Start();
        }

        internal virtual void Stop()
        {
            this.taskState = TaskState.STOPPED;
        }

        /// <summary>
        /// Pause and Resume do nothing unless a subclass overrides them.
        /// </summary>
        internal virtual void Pause()
        {
        }

        internal virtual void Resume()
        {
        }

        //finishedevent
        protected void Finished()
        {
            // The state is set before any handler runs, so handlers already see FINISHED.
            // Exceptions from the public handlers are logged and swallowed so the task-manager
            // handlers still run, but exceptions from the task-manager handlers are not caught and
            // reach the thread that called Finished.
            this.taskState = TaskState.FINISHED;
            try
            {
                if (this.DoTaskFinishedEvent != null)
                {
                    DoTaskFinishedEvent(this, new TaskEventArgs() { TaskID = this.mTaskID, Args = this.mFinishArgs });
                }
            }
            catch (Exception e)
            {
                LogEx.EXCEPT("[General]", e.Message + e.StackTrace);
                //catch exception to avoid any error(mention: this method is called by background thread)
            }

            if (this.DoForTaskManagerFinishedEvent != null)
            {
                this.DoForTaskManagerFinishedEvent(this, new TaskEventArgs() { TaskID = this.mTaskID, Args = this.mFinishArgs });
            }
        }

        //error event
        protected void Error()
        {
            // Mirrors Finished, using ERROR and mErrorArgs.
            this.taskState = TaskState.ERROR;
            try
            {
                if (this.DoTaskErrorEvent != null)
                {
                    DoTaskErrorEvent(this, new TaskEventArgs() { TaskID = this.mTaskID, Args = this.mErrorArgs });
                }
            }
            catch (Exception e)
            {
                //catch exception to avoid any error(mention: this method is called by background thread)
                LogEx.EXCEPT("[General]", e.Message + e.StackTrace);
            }
            if (this.DoForTaskManagerErrorEvent != null)
            {
                this.DoForTaskManagerErrorEvent(this, new TaskEventArgs() { TaskID = this.mTaskID, Args = this.mErrorArgs });
            }

        }

        internal abstract void Run();

        public abstract void Dispose();

        public int TaskID
        {
            get
            {
                return mTaskID;
            }
            set
            {
                mTaskID = value;
            }
        }

        /// <summary>
        /// Each event forwards add and remove to its private delegate field, which Finished or
        /// Error invokes.
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskFinishedEvent
        {
            add
            {
                DoTaskFinishedEvent += value;
            }
            remove
            {
                DoTaskFinishedEvent -= value;
            }
        }

        public event EventHandler<TaskEventArgs> TaskErrorEvent
        {
            add
            {
                DoTaskErrorEvent += value;
            }
            remove
            {
                DoTaskErrorEvent -= value;
            }
        }

        public event EventHandler<TaskEventArgs> ForTaskManagerFinishedEvent
        {
            add
            {
                DoForTaskManagerFinishedEvent += value;
            }
            remove
            {
                DoForTaskManagerFinishedEvent -= value;
            }
        }

        public event EventHandler<TaskEventArgs> ForTaskManagerErrorEvent
        {
            add
            {
                DoForTaskManagerErrorEvent += value;
            }
            remove
            {
                DoForTaskManagerErrorEvent -= value;
            }
        }

    }
}
