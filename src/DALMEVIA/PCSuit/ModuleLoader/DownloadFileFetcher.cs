/*
 * Downloads an archive to a temporary file and hands it to the injected IFileArchive for
 * unpacking. The calling thread blocks until the download ends or the shared exit event is set,
 * and the temporary file is deleted in every case.
 */
using System;
using System.IO;
using System.Threading;

using DALMEVIA.PCSuit.Downloading;

namespace DALMEVIA.PCSuit.ModuleLoader {
	public class DownloadFileFetcher : IFileFetcher {
		private readonly string mFileUrl;
		private readonly ManualResetEvent mExitEvent;
		private readonly IFileArchive mFileArchive;

		public DownloadFileFetcher(
			IFileArchive fileArchive, 
			string fileUrl, 
			ManualResetEvent exitEvent) {

        	mFileArchive = fileArchive;
			mFileUrl = fileUrl;
			mExitEvent = exitEvent;
		}

		public bool Fetch(string unarchivePath) {
			bool success = false;
			ManualResetEvent doneEvent = new ManualResetEvent(false);

			string tempFile = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
			
			try {
				Downloader downloader = new Downloader(mFileUrl, tempFile);
				// success is set only here and read after the wait, so it stays false on ERROR or
				// when the exit event wins.
				downloader.StateListener += (sender, e) => {
					switch (downloader.State) {
						case DownloadState.FINISHED:
							success = true;
							doneEvent.Set();
							break;
						case DownloadState.ERROR:
							doneEvent.Set();
							break;
					}
				
				};
				downloader.Start();

				ManualResetEvent[] events = { doneEvent, mExitEvent };
				
				// Index 0 means the download ended; 1 means the exit event was set, so the
				// download is stopped.
				int index = WaitHandle.WaitAny(events);
				if (index != 0) {
					downloader.Stop();
				}

				if (success) {
					success = mFileArchive.Unarchive(tempFile, unarchivePath);
				}
			} finally {
				FileUtil.SafeFileDelete(tempFile);
			}

			return success;
		}
	};
}
