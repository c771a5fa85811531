/*
 * Exercises the downloader and its queue against an HttpStub that serves byte arrays under a host
 * and path and records every request it receives. Single downloads are started and polled through
 * Run or TestPaths.WaitFor until they settle, and the local file is then compared byte for byte
 * with what was served. DownloadManager tests add several tasks, count state changes from its
 * listener under a lock, and check how many run at once, how RemoveAll stops them, and how Exit
 * followed by RestoreDownloadingFromDir resumes a task from its .wd file in the download folder
 * next to the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALMEVIA.PCSuit.Downloading;
using Xunit;

namespace PCSuit.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Seeding Random with the size makes the content repeatable per size, and different sizes
        /// give different files, which the queue tests rely on.
        /// </summary>
        private static byte[] Content(int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Returns once the state is FINISHED or ERROR, so callers must assert which of the two it
        /// reached.
        /// </summary>
        private static Downloader Run(Downloader downloader)
        {
            downloader.Start();
            TestPaths.WaitFor(() => downloader.State == DownloadState.FINISHED || downloader.State == DownloadState.ERROR);
            return downloader;
        }

        [Fact]
        public void DownloadGivesTheSameBytes()
        {
            using (HttpStub http = new HttpStub())
            {
                byte[] data = Content(300000);
                string url = http.Serve("files.example", "a.bin", data);
                string local = Path.Combine(TestPaths.NewDir("dl"), "a.bin");
                List<DownloadState> states = new List<DownloadState>();
                Downloader downloader = new Downloader(url, local);
                // States are recorded in the order the listener fires, so the first entry is the
                // starting state.
                downloader.StateListener += (s, e) => states.Add(downloader.State);

                Run(downloader);

                Assert.Equal(DownloadState.FINISHED, downloader.State);
                Assert.Equal(100, downloader.Progress);
                Assert.Equal(data, File.ReadAllBytes(local));
                Assert.Equal(DownloadState.STARTING, states.First());
            }
        }

        [Fact]
        public void MissingFileEndsInError()
        {
            using (HttpStub http = new HttpStub())
            {
                string local = Path.Combine(TestPaths.NewDir("dl"), "none.bin");
                // Nothing is served under this path, so the download ends in ERROR and must leave
                // no target file behind.
                Downloader downloader = Run(new Downloader("http://files.example/none.bin", local));
                Assert.Equal(DownloadState.ERROR, downloader.State);
                Assert.False(File.Exists(local));
            }
        }

        [Fact]
        public void PauseThenResumeContinuesWithARange()
        {
            using (HttpStub http = new HttpStub(20))
            {
                byte[] data = Content(600000);
                string url = http.Serve("files.example", "slow.bin", data);
                string local = Path.Combine(TestPaths.NewDir("dl"), "slow.bin");
                Downloader downloader = new Downloader(url, local);
                downloader.Start();
                // Waiting for 10 percent ensures bytes are on disk before the pause, so the resume
                // must carry on from a non-zero offset.
                TestPaths.WaitFor(() => downloader.Progress >= 10);

                downloader.Pause();
                Assert.Equal(DownloadState.PAUSED, downloader.State);
                int paused = downloader.Progress;
                // Progress below 100 proves the pause landed before the end of the file.
                Assert.True(paused < 100);

                downloader.Resume();
                TestPaths.WaitFor(() => downloader.State == DownloadState.FINISHED);

                Assert.Equal(data, File.ReadAllBytes(local));
                // Requests are logged as the file name and its range header, so this finds a
                // resumed request whose range does not start at 0.
                Assert.Contains(http.Requests(), r => r.Contains("slow.bin range=bytes=") && !r.Contains("range=bytes=0-"));
                // A segment past 2 GB asks for its own range.
                DALMEVIA.PCSuit.Protocols.HttpService.CreateStream(url, 3000000000L, 0).Close();
                // 3000000000 is larger than int.MaxValue (2147483647), so the start offset must be
                // carried as a long to reach the range header unchanged.
                Assert.Contains(http.Requests(), r => r.Contains("slow.bin range=bytes=3000000000-"));
            }
        }

        [Fact]
        public void ADownloadFileResetsToZeroAndRefusesWritesWithoutItsStream()
        {
            string dir = TestPaths.NewDir("wd");
            DownloadFile file = new DownloadFile { TemporaryDir = dir };
            // Allocates a 10-byte target with its temporary file in dir; the null last argument is
            // accepted.
            Assert.True(file.AllocateLocalFile(Path.Combine(dir, "r.bin"), 10, "http://files.example/r.bin", null));
            Assert.True(file.Write(new byte[4], new Segment(), 4));
            Assert.True(file.Reset());
            // ReceivedBytes is unsigned, hence 0u; Reset drops the 4 bytes written above.
            Assert.Equal(0u, file.ReceivedBytes);
            file.End(false);

            // TempFile points at a file that does not exist, so there is no stream to reopen and
            // every write is refused.
            DownloadFile lost = new DownloadFile { TempFile = Path.Combine(dir, "none.wd") };
            Assert.False(lost.ReopenFile(null, 0));
            Assert.False(lost.Write(new byte[4], new Segment(), 4));
        }

        [Fact]
        public void QueueRunsNoMoreThanTheLimit()
        {
            using (HttpStub http = new HttpStub(10))
            {
                DownloadManager manager = new DownloadManager();
                // At most two tasks may run at once; the other three wait in the queue.
                manager.AutoDownloadFileCount = 2;
                int running = 0, most = 0, finished = 0;
                object gate = new object();
                manager.DownloadStateChangeListener += (s, e) =>
                {
                    lock (gate)
                    {
                        // Running rises on STARTING and falls on FINISHED, and most keeps its
                        // peak, which must reach the limit but never pass it.
                        if (e.state == DownloadState.STARTING) running++;
                        if (e.state == DownloadState.FINISHED) { running--; finished++; }
                        most = Math.Max(most, running);
                    }
                };
                string dir = TestPaths.NewDir("queue");
                for (int i = 0; i < 5; i++)
                {
                    // Each file gets a different size, so every download has distinct content.
                    string url = http.Serve("files.example", "q" + i + ".bin", Content(100000 + i));
                    manager.AddTask(url, Path.Combine(dir, "q" + i + ".bin"), true);
                }

                // Waits up to 60 seconds for all five downloads to finish.
                TestPaths.WaitFor(() => finished == 5, 60000);
                Assert.Equal(2, most);
                Assert.Equal(5, Directory.GetFiles(dir).Length);
            }
        }

        [Fact]
        public void RemoveAllStopsTheRunningDownloadsWithoutWaitingForTheirCallbacks()
        {
            using (HttpStub http = new HttpStub(20))
            {
                DownloadManager manager = new DownloadManager();
                manager.AutoDownloadFileCount = 2;
                Dictionary<int, DownloadState> last = new Dictionary<int, DownloadState>();
                // Keeps only the latest state per task id, so tasks that never raised an event
                // never appear.
                manager.DownloadStateChangeListener += (s, e) => { lock (last) last[e.sid] = e.state; };
                string dir = TestPaths.NewDir("removeall");
                // About 3 MB each, so the first two are still downloading when RemoveAll runs.
                for (int i = 0; i < 4; i++)
                    manager.AddTask(http.Serve("files.example", "r" + i + ".bin", Content(3000000 + i)), Path.Combine(dir, "r" + i + ".bin"), true);
                // Exactly two downloading tasks means the limit is filled and the other two are
                // still queued.
                TestPaths.WaitFor(() => { lock (last) return last.Values.Count(v => v == DownloadState.DOWNLOADING) == 2; });

                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                manager.RemoveAll();

                // Well under the 30 s a stop may wait for its worker.
                Assert.True(watch.Elapsed.TotalSeconds < 20, "RemoveAll took " + watch.Elapsed);
                // Only the two started tasks reported, and both ended STOPPED; the queued ones
                // were removed without any event.
                lock (last)
                    Assert.Equal(new[] { DownloadState.STOPPED, DownloadState.STOPPED }, last.Values.ToArray());
                // Stopped downloads leave their .wd files in the download folder next to the
                // program, so they are removed here.
                for (int i = 0; i < 4; i++)
                    File.Delete(Path.Combine(Application.StartupPath, "download", "r" + i + ".bin.wd"));
            }
        }

        [Fact]
        public void RestoreFromTheFolderFinishesAfterExit()
        {
            using (HttpStub http = new HttpStub(20))
            {
                byte[] data = Content(500000);
                // A fresh name keeps this test's .wd file apart from any other file in the shared
                // download folder.
                string name = "restore-" + Guid.NewGuid().ToString("N") + ".bin";
                string url = http.Serve("files.example", name, data);
                string local = Path.Combine(TestPaths.NewDir("dl"), name);
                DownloadManager manager = new DownloadManager();
                int sid = manager.AddTask(url, local, true);
                string unused = null, target = null;
                // GetTaskInfo fills the second ref with the target path; the first is not checked.
                Assert.True(manager.GetTaskInfo(sid, ref unused, ref target));
                Assert.Equal(local, target);
                TestPaths.WaitFor(() => File.Exists(Path.Combine(Application.StartupPath, "download", name + ".wd")));
                // The short sleep lets some data reach the .wd file before Exit.
                System.Threading.Thread.Sleep(300);

                // After Exit the manager no longer knows the task and the target file was never
                // written, so only the .wd file holds the progress.
                manager.Exit();
                Assert.False(manager.GetTaskInfo(sid, ref unused, ref target));
                Assert.False(File.Exists(local));

                DownloadManager restored = new DownloadManager();
                bool finished = false;
                restored.DownloadStateChangeListener += (s, e) => finished |= e.state == DownloadState.FINISHED;
                // A new manager rebuilds the task from the .wd file in the download folder and
                // runs it to the end.
                restored.RestoreDownloadingFromDir();
                TestPaths.WaitFor(() => finished);
                TestPaths.WaitFor(() => File.Exists(local) && new FileInfo(local).Length == data.Length);
                // The .wd file goes away once the download completes.
                TestPaths.WaitFor(() => !File.Exists(Path.Combine(Application.StartupPath, "download", name + ".wd")));
                Assert.Equal(data, File.ReadAllBytes(local));
            }
        }
    }
}
