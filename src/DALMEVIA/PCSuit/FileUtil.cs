/*
 * File and directory helpers. The Safe methods catch any exception, log it under LogTag.GENERAL
 * through LogEx.ERROR, and report failure as false or null instead of throwing. GetTempDirectory
 * makes a fresh, uniquely named folder, and CopyDirectories copies a whole tree, using
 * SafeDirectoryCreate for each destination folder.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Diagnostics;

namespace DALMEVIA.PCSuit {
    public static class FileUtil {
        public static bool SafeFileDelete(string fileName) {
            try {
                // A file that is already absent counts as success.
                if (File.Exists(fileName)) {
                    File.Delete(fileName);
                }
                return true;
            } catch (Exception ex) {
                LogEx.ERROR(LogTag.GENERAL, ex.Message + ex.StackTrace);
            }
            return false;
        }

        public static bool SafeDirectoryCreate(string dirPath) {
            // An existing directory returns true without calling CreateDirectory.
            if (Directory.Exists(dirPath)) {
                return true;
            }
            try {
                Directory.CreateDirectory(dirPath);
                return true;
            } catch (Exception ex) {
                LogEx.ERROR(LogTag.GENERAL, ex.Message + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Writes content as the whole file, replacing it; false (and a log line) on failure.
        /// </summary>
        public static bool SafeFileCreate(string fileName, string content) {
            try {
                File.WriteAllText(fileName, content);
                return true;
            } catch (Exception ex) {
                LogEx.ERROR(LogTag.GENERAL, ex.Message + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// The file's text, or null when it cannot be read.
        /// </summary>
        public static string SafeReadAllFileContent(string fileName) {
            try {
                return File.ReadAllText(fileName);
            } catch (Exception ex) {
                LogEx.ERROR(LogTag.GENERAL, ex.Message + ex.StackTrace);
            }
            return null;
        }

		public static string GetTempDirectory() {
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// Draws new random names until one is unused and only then creates it, so the returned
			// folder did not exist before this call.
			while (Directory.Exists(path)) {
				path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			}
			Directory.CreateDirectory(path);
			return path;
		}

		public static void CopyDirectories(string srcRoot, string destRoot) {
			if (!Directory.Exists(srcRoot)) {
				throw new ArgumentException("Path does not exist", "srcRoot");
			}

			// Walks the tree iteratively with a stack of paths relative to srcRoot, where "\\"
			// marks the root itself.
			Stack<string> dirs = new Stack<string>();
			dirs.Push("\\");
			while (dirs.Count > 0) {
				string currentDir = dirs.Pop();
				string currentSrcDir = (currentDir == "\\" ? srcRoot : Path.Combine(srcRoot, currentDir));
				string currentDestDir = (currentDir == "\\" ? destRoot : Path.Combine(destRoot, currentDir));

				// Each destination folder is created before its entries are copied, so File.Copy
				// below always has a parent; a failure aborts the whole copy with IOException.
				if (!SafeDirectoryCreate(currentDestDir)) {
					throw new IOException(string.Format("Could not create path: {0}", currentDestDir));
				}
	
				string [] entriesInDir = Directory.GetFileSystemEntries(currentSrcDir);
				foreach (string dir in entriesInDir) {
					// Expects srcRoot without a trailing separator: for srcRoot C:\a and entry
					// C:\a\b\f.txt this yields b\f.txt, which is then rebased under destRoot.
					string relativePath = dir.Substring(srcRoot.Length + 1);
					if (Directory.Exists(dir)) {
						dirs.Push(relativePath);
					} else {
						string relativeDestinationPath = Path.Combine(destRoot, relativePath);
						// Overwrites existing destination files.
						File.Copy(dir, relativeDestinationPath, true);
					}
				}
			}
		}
	};
}
