/*
 * Unit-checks small helpers: the Task base class through a Job subclass, the library's own
 * cancellation token, Levenshtein distance, Config string encryption and RawImage pixel decoding.
 * Each test calls the helper directly and asserts the values it returns or the callbacks it
 * raises.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Async;
using DALMEVIA.PCSuit.TextUtils;
using Xunit;

namespace PCSuit.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// Run ends with exactly one of Finished or Error, chosen by the constructor flag, so each
        /// Job raises exactly one event.
        /// </summary>
        private class Job : Task
        {
            private readonly bool mFails;

            public Job(bool fails)
            {
                mFails = fails;
            }

            internal override void Run()
            {
                if (mFails)
                {
                    mErrorArgs = new EventArgs();
                    Error();
                }
                else
                {
                    Finished();
                }
            }

            public override void Dispose()
            {
            }
        }

        [Fact]
        public void TaskReportsFinishedOrErrorFromItsThread()
        {
            List<string> reports = new List<string>();
            Job good = new Job(false) { TaskID = 1 };
            Job bad = new Job(true) { TaskID = 2 };
            foreach (Job job in new[] { good, bad })
            {
                // Handlers add under a lock because each job reports from its own thread.
                job.TaskFinishedEvent += (s, e) => { lock (reports) reports.Add("finished " + e.TaskID); };
                job.TaskErrorEvent += (s, e) => { lock (reports) reports.Add("error " + e.TaskID); };
                job.Start();
            }
            TestPaths.WaitFor(() => reports.Count == 2);
            Assert.Contains("finished 1", reports);
            Assert.Contains("error 2", reports);
        }

        [Fact]
        public void CancelCallsTheRegisteredCallbacksOnly()
        {
            CancellationTokenSource source = new CancellationTokenSource();
            List<object> called = new List<object>();
            source.Token.Register(state => called.Add(state), "kept");
            // This registration is disposed before Cancel, so its callback must not run.
            source.Token.Register(() => called.Add("removed")).Dispose();
            bool sawCancel = false;
            // The async body waits up to 5000 ms for cancellation, then records whether the token
            // saw it.
            AsyncUtil.CallAsync(token => { CancellationToken.WaitForCancel(token, 5000, false); sawCancel = token.IsCancellationRequested; }, source.Token);

            source.Cancel();

            // Callbacks run during Cancel itself, so the list can be checked right after.
            Assert.Equal(new object[] { "kept" }, called);
            TestPaths.WaitFor(() => sawCancel);
            // Registering on a token that is already cancelled calls the callback at once.
            source.Token.Register(state => called.Add(state), "late");
            Assert.Equal(new object[] { "kept", "late" }, called);
        }

        [Fact]
        public void LevenshteinDistanceIgnoresCase()
        {
            // kitten to sitting takes two substitutions and one insertion.
            Assert.Equal(3, TextSimilarity.LevenshteinDistance("kitten", "sitting"));
            // Case is ignored, so these two count as equal.
            Assert.Equal(0, TextSimilarity.LevenshteinDistance("Music", "mUSIC"));
            // No letters match, so all four positions are substitutions.
            Assert.Equal(4, TextSimilarity.LevenshteinDistance("abcd", "wxyz"));
            Assert.Equal(int.MaxValue, TextSimilarity.LevenshteinDistance("", "abc"));
        }

        [Fact]
        public void ConfigEncryptionRoundTrips()
        {
            string secret = Config.Encrypt("user:密码@127.0.0.1:8080");
            Assert.NotEqual("user:密码@127.0.0.1:8080", secret);
            Assert.Equal("user:密码@127.0.0.1:8080", Config.Decrypt(secret));
            // Input that is not valid base64 decrypts to an empty string instead of throwing, and
            // null encrypts to an empty string as well.
            Assert.Equal("", Config.Decrypt("not base64!"));
            Assert.Equal("", Config.Encrypt(null));
        }

        [Fact]
        public void RawImagePixelsFor16And32Bits()
        {
            RawImage rgb565 = new RawImage();
            // The first argument picks the header layout: this one reads three ints, the one below
            // reads twelve, and the value 2 is refused.
            Assert.True(rgb565.ReadHeader(16, new byte[] { 4, 0, 0, 0, 2, 0, 0, 0, 1, 0, 0, 0 }));
            rgb565.data = new byte[] { 0x00, 0xF8, 0x1F, 0x00 };
            // Bytes 0x00,0xF8 read little-endian as 0xF800, whose top five bits are red, giving
            // 0xF8 red at full alpha; the next pixel, 0x001F, holds the five blue bits, giving
            // 0xF8 blue.
            Assert.Equal(unchecked((int)0xFFF80000), rgb565.GetARGB(0));
            Assert.Equal(unchecked((int)0xFF0000F8), rgb565.GetARGB(2));

            RawImage argb = new RawImage();
            int[] header = { 32, 4, 1, 1, 0, 8, 16, 8, 8, 8, 24, 8 };
            byte[] buf = new byte[48];
            Buffer.BlockCopy(header, 0, buf, 0, 48);
            Assert.True(argb.ReadHeader(1, buf));
            // The result 0x80112233 shows the first byte lands in red and the last in alpha.
            argb.data = new byte[] { 0x11, 0x22, 0x33, 0x80 };
            Assert.Equal(unchecked((int)0x80112233), argb.GetARGB(0));
            Assert.False(new RawImage().ReadHeader(2, buf));
        }
    }
}
