/*
 * Runs ffmpeg.exe and parses its console text to get a video's duration and frame size, then
 * writes a one-frame thumbnail. Retrieve parses both values and makes a second ffmpeg call to
 * extract the thumbnail at the parsed size, or at 96*96 when none is found. RetrieveDuration
 * repeats only the duration parse. Both go through GetProcessOutput, which returns ffmpeg's
 * standard error text, or null when anything fails.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace DALMEVIA.PCSuit
{
    class VideoDetailRetrieve
    {
        internal static void Retrieve(string filePath, string thumbnailPath, ref string resolution, ref string duration)
        {
            // Only an input is given, so ffmpeg just prints the file's details and nothing is
            // written.
            string arguments = " -i \"" + filePath + "\"";
            // If ffmpeg cannot run, both stay null and no thumbnail is attempted.
            resolution = null;
            duration = null;
            string cmdOutput = GetProcessOutput(arguments);
            if (cmdOutput == null)
            {
                return;
            }

            int start = cmdOutput.IndexOf("Duration:");
            if (start != -1)
            {
                string a = cmdOutput.Substring(start);
                // This colon is the label's own, e.g. " 00:01:02.50, start: 0" yields
                // "00:01:02.50" up to the comma.
                start = a.IndexOf(":");
                if (start != -1)
                {
                    a = a.Substring(start + 1);
                    int end = a.IndexOf(",");
                    if (end != -1)
                    {
                        duration = a.Substring(0, end).Trim();
                        // Turns the "hh:mm:ss.ff" text into milliseconds, e.g. "00:01:02.50"
                        // becomes "62500". Text that is no time, such as "N/A", gives null.
                        TimeSpan time;
                        duration = TimeSpan.TryParse(duration, out time) ? time.TotalMilliseconds.ToString() : null;
                    }
                }
            }

            start = cmdOutput.IndexOf("Video:");
            if (start != -1)
            {
                // The size is taken as the text after the second comma and before the next "[" or
                // ",", following the "Video:" stream line. Parenthesised details such as
                // "yuv420p(tv, bt709)" are dropped first, since their commas are no separators.
                string a = System.Text.RegularExpressions.Regex.Replace(cmdOutput.Substring(start), @"\([^)]*\)", "");
                // Example: "Video: h264 (High), yuv420p(tv, bt709), 1280x720 [SAR 1:1]" loses its
                // parentheses, then the codec and pixel-format fields are skipped, leaving
                // "1280x720".
                int end = a.IndexOf(",");
                if (end != -1)
                {
                    a = a.Substring(end + 1);
                    end = a.IndexOf(",");
                    if (end != -1)
                    {
                        a = a.Substring(end + 1);
                        // Either "[" or "," can end the size, since the bracketed aspect ratio may
                        // be absent.
                        end = a.IndexOfAny(new char[] { '[', ',' });
                        if (end != -1)
                        {
                            resolution = a.Substring(0, end).Trim();
                        }
                    }
                }
            }
            // The fallback is also what the caller receives as resolution.
            if (resolution == null)
            {
                resolution = "96*96";
            }
            // -y overwrites an existing thumbnail, -vframes 1 takes one frame, -an drops audio and
            // -f image2 writes a still image at the given size.
            arguments = " -y -i \"" + filePath + "\" -vframes 1 -an -f image2 -s \"" + resolution + "\" \"" + thumbnailPath + "\"";
            // The returned text is not used; the thumbnail file is the only result.
            GetProcessOutput(arguments);
        }

        /// <summary>
        /// Returns the duration in milliseconds as text, or null when ffmpeg cannot run or prints
        /// no parsable time.
        /// </summary>
        internal static string RetrieveDuration(string filePath)
        {            
            string arguments = " -i \"" + filePath + "\"";
            string duration = null;
            string cmdOutput = GetProcessOutput(arguments);
            if (cmdOutput == null)
            {
                return null;
            }
            int start = cmdOutput.IndexOf("Duration:");
            if (start != -1)
            {
                string a = cmdOutput.Substring(start);
                start = a.IndexOf(":");
                if (start != -1)
                {
                    a = a.Substring(start + 1);
                    int end = a.IndexOf(",");
                    if (end != -1)
                    {
                        duration = a.Substring(0, end).Trim();
                        TimeSpan time;
                        duration = TimeSpan.TryParse(duration, out time) ? time.TotalMilliseconds.ToString() : null;
                    }
                }
            }
            return duration;
        }

        private static string GetProcessOutput(string cmd)
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo("ffmpeg.exe", cmd);
                // ffmpeg runs with the application's startup folder as its working directory.
                processStartInfo.WorkingDirectory = Application.StartupPath;
                processStartInfo.ErrorDialog = false;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                using (Process p = new Process())
                {
                    p.StartInfo = processStartInfo;
                    p.Start();
                    // ffmpeg prints its stream details to standard error, so that stream is
                    // returned; ReadToEnd blocks until ffmpeg closes it.
                    string stdoutx = p.StandardError.ReadToEnd();
                    return stdoutx;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as ffmpeg.exe being absent, is logged and turned into null,
                // which both callers treat as no result.
                LogEx.ERROR("[Video]",ex.Message + ex.StackTrace);
                return null;
            }
        }
    }
}
