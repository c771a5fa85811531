/*
 * Queues download tasks and runs at most a set number of them at once. Each task sits in one of
 * three Sid-keyed sorted maps: not ready (added, stopped or failed), ready (waiting for a slot)
 * and running. StartTask moves a task from not ready to ready. StartMoreTask then moves the
 * lowest-keyed ready tasks into running and starts them until the limit is reached. State events
 * from each Downloader are passed to DownloadStateChangeListener and then update the maps, freeing
 * slots on finish or error so queued tasks can start.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace DALMEVIA.PCSuit.Downloading
{
    /// <summary>
    /// Thin wrappers over LogEx under one [Download] tag: D traces, E logs errors, W logs warnings.
    /// </summary>
    internal static class DownloadLog
    {
        public static void D(string msg)
        {
            LogEx.TRACE("[Download]", msg);
        }
        public static void E(string msg)
        {
            LogEx.ERROR("[Download]", msg);
        }
        public static void W(string msg)
        {
            LogEx.WARN("[Download]", msg);
        }
    }
    public sealed class DownloadManager
    {
        /// <summary>
        /// Used by the parameterless RestoreDownloadingFromDir; it is the folder DownloadFile uses
        /// when no TemporaryDir is set.
        /// </summary>
        private string mDefaultDownloadDir;

        // 默认一次下载五个文件
        private int mAutoDownloadFileCount = 5;
        /// <summary>
        /// Limit on running tasks, accepted only within 1 to 20; other values are logged and
        /// ignored. A real change calls StartMoreTask, so raising it from 5 to 8 with three tasks
        /// queued starts all three. Lowering it stops nothing but keeps new tasks from starting
        /// until the running count drops below it.
        /// </summary>
        public int AutoDownloadFileCount
        {
            get { return this.mAutoDownloadFileCount; }
            set
            {
                if(value < 1 || value > 20)
                {
                    LogE("the value: " + value +
                        " is illegal to set mAutoDownloadFileCount");
                    return;
                }
                bool isEqual = this.mAutoDownloadFileCount == value;
                this.mAutoDownloadFileCount = value;
                if(!isEqual)
                {
                    this.OnAutoTaskCountChanged();
                }
            }
        }

        private bool mAutoStart = false;
        /// <summary>
        /// Setting it to true triggers a StartMoreTask pass; setting it to false changes nothing
        /// else here.
        /// </summary>
        public bool AutoStart
        {
            get { return this.mAutoStart; }
            set
            {
                this.mAutoStart = value;
                if(this.mAutoStart)
                {
                    this.OnAutoTaskCountChanged();
                }
            }
        }

        /// <summary>
        /// Downloads that not start yet
        /// </summary>
        private readonly SortedDictionary<int, Downloader> mTasksNotReady 
            = new SortedDictionary<int, Downloader>();

        /// <summary>
        /// Downloads that are queued to start
        /// </summary>
        private readonly SortedDictionary<int, Downloader> mTasksReady
            = new SortedDictionary<int, Downloader>();

        /// <summary>
        /// Downloads that are running
        /// </summary>
        private readonly SortedDictionary<int, Downloader> mTasksRunning
            = new SortedDictionary<int, Downloader>();


        public event EventHandler<DownloadStateArgs> DownloadStateChangeListener;

        public DownloadManager()
        {
			// The path is built with literal backslashes and ends with a separator.
			this.mDefaultDownloadDir = Application.StartupPath + "\\download\\";
		}

		private static DownloadManager _instance;
		/// <summary>
		/// Creates the shared instance lazily on the first call; the constructor is public, so
		/// separate instances can still be made.
		/// </summary>
		public static DownloadManager GetInstance()
		{
			if (_instance == null)
			{
				_instance = new DownloadManager();

			}

			return _instance;
		}

        /// <summary>
        /// On finalization every running task is stopped and all maps are cleared through Exit.
        /// </summary>
        ~DownloadManager()
        {
            this.Exit();
        }

        private static void LogE(string msg)
        {
            DownloadLog.E("DownloadManager :" + msg);
        }

        /// <summary>
        /// Add download task but don't start
        /// </summary>
        /// <param name="URL">Url of resource</param>
        /// <param name="localFile">Filename which will be download to</param>
        /// <param name="autoStart">Start the task at once</param>
        /// <returns></returns>
        public int AddTask(string URL, string localFile, bool autoStart)
        {
            // The task is registered as not ready and subscribed to state events; it only begins
            // once StartTask queues it and a running slot is free.
            Downloader task = new Downloader(URL, localFile);

            DownloadLog.D("(DownlaoderManager)Add task url:" + URL + "Sid: " + task.Sid);

            task.StateListener += new EventHandler(this.DownloadStateChanged);

            lock (this.mTasksNotReady)
            {
                this.mTasksNotReady.Add(task.Sid, task);
            }

            // autoStart passes the task's SessionId to StartTask, which looks it up among the
            // not-ready keys.
            if(autoStart)
            {
                this.StartTask(task.SessionId);
            }

            return task.SessionId;
        }

        public bool GetTaskInfo(int sid, ref string url, ref string targetFile)
        {
            DownloadLog.D("(DownlaoderManager)GetTaskInfo Sid:" + sid);

            // Searches running, then not ready, then ready; the ref arguments are written only
            // when the sid is found.
            Downloader bean = null;

            lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null &&
                    this.mTasksRunning.ContainsKey(sid))
                {
                    bean = this.mTasksRunning[sid];
                    url = bean.ResourceUrl;
                    targetFile = bean.LocalFile;
                    return true;
                }
            }

            lock (this.mTasksNotReady)
            {
                if (this.mTasksNotReady != null &&
                    this.mTasksNotReady.ContainsKey(sid))
                {
                    bean = this.mTasksNotReady[sid];
                    url = bean.ResourceUrl;
                    targetFile = bean.LocalFile;
                    return true;
                }
            }

            lock (this.mTasksReady)
            {
                if (this.mTasksReady != null &&
                    this.mTasksReady.ContainsKey(sid))
                {
                    bean = this.mTasksReady[sid];
                    url = bean.ResourceUrl;
                    targetFile = bean.LocalFile;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        ///  Add video task but don't start downloading it.
        /// </summary>
        /// <param name="resourceURL"></param>
        /// <param name="originalUrl"></param>
        /// <param name="localFile"></param>
        /// <param name="autoStart"></param>
        /// <returns></returns>
        public int AddVideoTask(string resourceURL, string originalUrl, string localFile, bool autoStart)
        {
            // Same flow as AddTask, but the Downloader is also given the original URL.
            Downloader task = new Downloader(resourceURL, originalUrl, localFile);

            task.StateListener += new EventHandler(this.DownloadStateChanged);

            lock(this.mTasksNotReady)
            {
                this.mTasksNotReady.Add(task.Sid, task);
            }

            if (autoStart)
            {
                this.StartTask(task.SessionId);
            }

            return task.SessionId;
        }
        /// <summary>
        /// Start download task
        /// </summary>
        /// <param name="sid"></param>
        public bool StartTask(int sid)
        {
            // Only a not-ready task is moved to ready; an unknown or already queued sid returns
            // false, yet StartMoreTask still runs so free slots get filled.
            DownloadLog.D("(DownlaoderManager)StartTask: Sid" + sid);

            bool bStart = false;

            Downloader bean = null;

            lock (this.mTasksNotReady)
            {
                if (this.mTasksNotReady != null &&
                    this.mTasksNotReady.ContainsKey(sid))
                {
                    bean = this.mTasksNotReady[sid];

                    this.mTasksNotReady.Remove(sid);
                }
            }

            if (bean != null)
            {
                lock (this.mTasksReady)
                {
                    this.mTasksReady.Add(sid, bean);
                    bStart = true;
                }
            }

            this.StartMoreTask();

            return bStart;
        }

        internal void StartMoreTask()
        {
            DownloadLog.D("(DownlaoderManager)StartMoreTask");

            if (this.mTasksRunning == null || this.mTasksReady == null)
            {
                return;
            }

            lock (this.mTasksRunning)
            {
                // These early checks skip the loop when no slot is free or nothing is queued.
                if (this.mTasksRunning.Count >= this.AutoDownloadFileCount)
                {
                    return;
                }
            }

            lock (this.mTasksReady)
            {
                if (this.mTasksReady.Count <= 0)
                {
                    return;
                }
            }
            int key = -1;
            Downloader bean = null;

            // Each pass moves one task; the loop ends when the running count reaches the limit or
            // the ready map is empty.
            for (; ; )
            {
                lock (this.mTasksRunning)
                {

                    if (this.mTasksRunning.Count >= this.AutoDownloadFileCount)
                    {
                        break;
                    }
                }
                bean = null;
                key = -1;

                lock (this.mTasksReady)
                {
                    if (this.mTasksReady.Count < 1)
                    {
                        break;
                    }

                    // The first pair of a SortedDictionary has the smallest key, so tasks start in
                    // Sid order, not in the order they were queued.
                    foreach (KeyValuePair<int, Downloader> pair in this.mTasksReady)
                    {
                        bean = pair.Value;
                        key = pair.Key;
                        break;
                    }

                    this.mTasksReady.Remove(key);
                }

                lock (this.mTasksRunning)
                {
                    if(bean != null)
                    {
                        // The task is placed in running before Start is called, so a state event
                        // raised during Start finds it there.
                        this.mTasksRunning.Add(key, bean);
                    }
                }


                if (bean != null)
                {
                    bean.Start();
                    DownloadLog.D("(DownlaoderManager)Sid:" + bean.Sid + " started");
                }
            }
        }

        /// <summary>
        /// Stop download task. When it be stoped, it will enter download queue.
        /// </summary>
        /// <param name="sid"></param>
        public bool StopTask(int sid)
		{
            // A ready or running task is moved back to not ready and stopped; a sid that is only
            // not ready, or unknown, returns false.
            DownloadLog.D("(DownlaoderManager)StopTask Sid:" + sid);

			Downloader bean = null;
			if (this.mTasksReady != null &&
                this.mTasksReady.ContainsKey(sid))
            {
                bean = this.mTasksReady[sid];

                lock (this.mTasksReady)
                {
                    this.mTasksReady.Remove(sid);
                }
            }
            else if(this.mTasksRunning != null &&
                this.mTasksRunning.ContainsKey(sid))
            {
                bean = this.mTasksRunning[sid];

                lock (this.mTasksRunning)
                {
                    this.mTasksRunning.Remove(sid);
                }
            }

			if (bean != null)
			{
				if (this.mTasksNotReady != null &&
                    !this.mTasksNotReady.ContainsKey(sid))
                {
                    lock (this.mTasksNotReady)
                    {
                        this.mTasksNotReady.Add(sid, bean);
                    }
                }

				// Stop runs after the maps are updated, and StartMoreTask then hands the freed
				// slot to the next queued task.
				bean.Stop();
                this.StartMoreTask();

				return true;
            }

			return false;
        }

        public bool StopTasks(List<int> sidlist)
		{
			// Collects every found task first, moves them all to not ready, then stops them.
			// Unlike StopTask it does not call StartMoreTask itself. It returns true if at least
			// one sid was found, and missing sids are only logged.
			Dictionary<int, Downloader> beans = new Dictionary<int, Downloader>();
			Downloader bean;
			foreach(int sid in sidlist)
			{
				bean = null;
				if (this.mTasksReady != null && this.mTasksReady.ContainsKey(sid))
				{
					bean = this.mTasksReady[sid];
	                lock (this.mTasksReady)
	                {
	                    this.mTasksReady.Remove(sid);
	                }
				}
				else if(this.mTasksRunning != null && this.mTasksRunning.ContainsKey(sid))
				{
					bean = this.mTasksRunning[sid];
	                lock (this.mTasksRunning)
	                {
	                    this.mTasksRunning.Remove(sid);
	                }
				}
				if(bean != null)
				{
					beans.Add(sid, bean);
				}
				else
				{
					LogE("task: " + sid + " can not be found in running or ready list");
				}
			}

			if (beans.Count > 0)
            {
				foreach(KeyValuePair<int, Downloader> pair in beans)
				{
                    if (this.mTasksNotReady != null && !this.mTasksNotReady.ContainsKey(pair.Key))
                    {
                        lock (this.mTasksNotReady)
						{
	                        this.mTasksNotReady.Add(pair.Key, pair.Value);
						}
					}
				}

				foreach(KeyValuePair<int, Downloader> pair in beans)
				{
                var download = pair.Value;
					download.Stop();
				}
				return true;
			}

			return false;
		}

        public void RestartTask(int sid)
		{
		}

        /// <summary>
        /// Only running tasks can be paused, and a paused task stays in the running map, so it
        /// still counts against AutoDownloadFileCount.
        /// </summary>
        public void PauseTask(int sid)
		{
			Downloader bean = null;

			lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null &&
                    this.mTasksRunning.ContainsKey(sid))
                {
                    bean = this.mTasksRunning[sid];
                }
            }

			if (bean != null)
			{
				bean.Pause();
			}
		}

        /// <summary>
        /// Resumes only a task still in the running map; a task moved back to not ready has to go
        /// through StartTask instead.
        /// </summary>
        public void ResumeTask(int sid)
		{
			Downloader bean = null;

			lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null &&
                    this.mTasksRunning.ContainsKey(sid))
                {
                    bean = this.mTasksRunning[sid];
                }
            }

			if (bean != null)
			{
				bean.Resume();
			}
		}

        /// <summary>
        /// Sotp download and remove task bean
        /// </summary>
        /// <param name="sid"></param>
        public bool RemoveTask(int sid)
        {
            // Only a running task is stopped; queued and not-ready tasks are simply dropped. It
            // returns true if the sid was in any map, and it does not call StartMoreTask.
            DownloadLog.D("(DownlaoderManager)RemoveTask Sid:" + sid);

            bool isExisted = false;

            Downloader bean = null;

            lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null &&
                    this.mTasksRunning.ContainsKey(sid))
                {
                    bean = this.mTasksRunning[sid];
                    this.mTasksRunning.Remove(sid);
                    isExisted = true;
                }
            }

			if (bean != null)
			{
				bean.Stop();
			}


            lock (this.mTasksNotReady)
            {
                if (this.mTasksNotReady != null &&
                    this.mTasksNotReady.ContainsKey(sid))
                {
                    this.mTasksNotReady.Remove(sid);

                    isExisted = true;
                }
            }
            lock (this.mTasksReady)
            {
                if (this.mTasksReady != null &&
                    this.mTasksReady.ContainsKey(sid))
                {
                    this.mTasksReady.Remove(sid);
                    isExisted = true;
                }
            }

            return isExisted;
        }

        /// <summary>
        /// Stop download and remove all tasks which are running and paused
        /// </summary>
        public void RemoveAll()
		{
			lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null && this.mTasksRunning.Count > 0)
                {
					// While running tasks are stopped, the limit field is 0, so any StartMoreTask
					// call meanwhile sees the count at or above it and starts nothing. The field
					// is written directly, bypassing the setter's 1 to 20 check, and restored
					// after the loop.
					int backup = this.mAutoDownloadFileCount;
					this.mAutoDownloadFileCount = 0; 
					foreach(KeyValuePair<int, Downloader> pair in this.mTasksRunning)
					{
						Downloader download = pair.Value;
						download.Stop();
					}
					this.mTasksRunning.Clear();
					this.mAutoDownloadFileCount = backup;
                }
			}

            lock (this.mTasksNotReady)
            {
                if (this.mTasksNotReady != null)
                {
                    this.mTasksNotReady.Clear();
                }
            }
            lock (this.mTasksReady)
            {
                if (this.mTasksReady != null)
                {
                    this.mTasksReady.Clear();
                }
            }
        }

        /// <summary>
        /// Stop all download sessions to exit and clear
        /// </summary>
        public void Exit()
        {
            RemoveAll();
        }

        /// <summary>
        /// Continue download work that unfinished( e.g. Last time exit for accident)
        /// </summary>
        public void RestoreDownloadingFromDir(string dir)
        {
            // Each file found is wrapped in a Downloader built from the DownloadFile; a null or
            // empty list means there is nothing to restore.
            List<DownloadFile> list = DownloadDirectory.GetDownloadFiles(dir);
            if(list == null || list.Count < 1)
            {
                return;
            }

           // Each unfinished file is queued and started as AddTask does.
           foreach(DownloadFile sender in list)
           {
                Downloader task = new Downloader(sender);
                task.StateListener += new EventHandler(this.DownloadStateChanged);
                lock (this.mTasksNotReady)
                {
                    this.mTasksNotReady.Add(task.Sid, task);
                }
                this.StartTask(task.SessionId);
           }           
        }
        public void RestoreDownloadingFromDir()
        {
            this.RestoreDownloadingFromDir(this.mDefaultDownloadDir);
        }

        private void DownloadStateChanged(object sender, EventArgs e)
        {
            // The sender must be a Downloader, or the cast throws.
            Downloader senderDnLoader = (Downloader)sender;
            DownloadStateArgs args = new DownloadStateArgs(); 
            args.sid = senderDnLoader.SessionId;
            args.state = senderDnLoader.State;
            args.rate = senderDnLoader.Rate;
            args.progress = senderDnLoader.Progress;
            args.localFile = senderDnLoader.LocalFile;
            args.title = senderDnLoader.Title;

            // Listeners are notified before the maps are updated, so during the callback the task
            // is still in its old map.
            if (this.DownloadStateChangeListener != null)
            {
                this.DownloadStateChangeListener(this, args);
            }

            // FINISHED and ERROR take the task out of running; STOPPED and PAUSED only try to fill
            // slots, and any other state is passed to listeners only.
            switch (args.state)
            {
                case DownloadState.FINISHED:
                    this.OnDownloadingFinished(args.sid);
                    break;
                case DownloadState.ERROR:
                    this.OnDownloadingError(args.sid);
                    break;
                case DownloadState.STOPPED:
                case DownloadState.PAUSED:
                    this.OnDownloadingStopped(args.sid);
                    break;
            }            
        }

        private void OnAutoTaskCountChanged()
        {
            this.StartMoreTask();
        }
        
        private void OnDownloadingFinished(int sid)
        {
            // A finished task leaves every map, and its slot goes to the next queued task.
            lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null && this.mTasksRunning.ContainsKey(sid))
                {

                    this.mTasksRunning.Remove(sid);
                }
            }
            this.StartMoreTask();
        }

        private void OnDownloadingError(int sid)
        {
            Downloader bean = null;
            // A failed task returns to not ready, so StartTask can queue it again, and its slot is
            // handed on.
            lock (this.mTasksRunning)
            {
                if (this.mTasksRunning != null && this.mTasksRunning.ContainsKey(sid))
                {
                    bean = this.mTasksRunning[sid];
                    this.mTasksRunning.Remove(sid);
                }
            }
            
            if (bean != null)
            {
                lock (this.mTasksNotReady)
                {
                    this.mTasksNotReady.Add(sid, bean);
                }
            }

            this.StartMoreTask();
        }

        private void OnDownloadingStopped(int sid)
        {
            // StopTask has already moved a stopped task; after a pause the task is still running,
            // so no slot opens.
            this.StartMoreTask();
        }
    }
}
