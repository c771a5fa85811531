/*
 * Appends timestamped log lines to text files in the application base folder. TRACE goes only to
 * the day's ALL_TRACE file, and only after EnableWritingFile(true). WARN, ERROR and EXCEPT also
 * write to a rotating warning file whether or not writing is enabled. All levels funnel into
 * WriteFile, which opens, appends and closes the file for each line and drops any error.
 */
using System;
using System.IO;
using System.Data.SqlClient;

using Newtonsoft.Json;

namespace DALMEVIA.PCSuit {
	class LogEx {
		//所有日志的文件路径
		private static String mAllLogFilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"ALL_TRACE_" + DateTime.Now.ToString("yyyyMMdd") + @".LOG";
		//警告日志
		private static string mWarnLogFilePath;
		//日志状态
		private static bool mLogEnable;

		private const string LOG_TAG_FILLTER = @"[Watchers]";

		public static void EnableWritingFile(bool isenable) {
			// Defaults to false, so nothing reaches the ALL_TRACE file until this is called with
			// true.
			mLogEnable = isenable;
		}

		//输出Trace
		public static void TRACE(string component, Object msg) {
			LogEx.WriteConsole("TRACE :", component, msg);
		}

		//输出警告
		public static void WARN(string component, Object msg) {
			LogEx.WriteConsole("WARN  :", component, msg);
			LogEx.WriteWarningFile("WARN  :", component, msg);
		}

		//输出错误
		public static void ERROR(string component, Object msg) {
			LogEx.WriteConsole("ERROR :", component, msg);
			LogEx.WriteWarningFile("ERROR :", component, msg);
			LogEx.WriteErrorFile("ERROR :",component,msg);
		}

		//输出例外Exception
		public static void EXCEPT(string component, Object msg) {
			LogEx.WriteConsole("EXCEPT:", component, msg);
			LogEx.WriteWarningFile("EXCEPT:", component, msg);
		}

		/// <summary>
		/// A component tag naming the caller, e.g. "[DeviceManagerEx.ScanStorageDevices]".
		/// </summary>
		public static string GenerateMessage() {
			// Frame 1 is the method that called GenerateMessage, not GenerateMessage itself.
			System.Reflection.MethodBase method = new System.Diagnostics.StackFrame(1).GetMethod();
			return method == null ? "[General]" : "[" + method.DeclaringType.Name + "." + method.Name + "]";
		}

		//////////////////////////////////////

		//输出到全部日志
		private static void WriteConsole(string level, string component, Object msg) {
			if (mLogEnable) {
				WriteFile(mAllLogFilePath, level, component, msg);
			}
		}
		//输出到警告日志
		private static void WriteWarningFile(string level, string component, Object msg) {
			if (mWarnLogFilePath == null)
				mWarnLogFilePath = GetWarnFilename();
			WriteFile(mWarnLogFilePath, level, component, msg);
		}


		private static void WriteErrorFile(string level, string component, Object msg) {
		}

		private static void WriteFile(string filepath, string level, string component, Object msg) {
			try {
				lock(filepath) {
					StreamWriter sw = File.AppendText(filepath);
					string info = string.Concat(msg);
					// A line looks like "[09:15:02:123]ERROR :[General]text": time, level,
					// component and message joined with no separators.
					string time = DateTime.Now.ToString("[HH:mm:ss:fff]");
					string logwrite = time + level + component + info;
					sw.WriteLine(logwrite);
					sw.Close();
				}
			}catch(Exception) {
			}
		}

		private static string GetWarnFilename() {
			String dir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			string file0 = dir + @"warning_0.log";
			string file1 = dir + @"warning_1.log";
			string file2 = dir + @"warning_2.log";
			string file3 = dir + @"warning_3.log";

			////循环文件
			if (!File.Exists(file1)) {
				file0 = file1;
				if (File.Exists(file2))
					File.Delete(file2);
			} else if (!File.Exists(file2)) {
				file0 = file2;
				if (File.Exists(file3))
					File.Delete(file3);
			} else if (!File.Exists(file3)){
				file0 = file3;
				if (File.Exists(file1))
					File.Delete(file1);
			}

			return file0;
		}
	};
}
