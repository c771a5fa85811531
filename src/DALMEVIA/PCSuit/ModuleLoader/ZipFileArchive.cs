/*
 * Unpacks a zip archive into a folder with SharpZipLib's ZipInputStream, reading entries in order
 * and streaming each file's data in 2 KB chunks. Each entry's target path is resolved and must lie
 * under the unpack folder before anything is created for it. A missing archive throws
 * ArgumentException. Any failure after that, including an entry that points outside the folder, is
 * logged and returns false, and files already written stay in place.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DALMEVIA.PCSuit.ModuleLoader {
	public class ZipFileArchive : IFileArchive {
		public bool Unarchive(string archiveFilePath, string unarchivePath) {
			if (!File.Exists(archiveFilePath)) {
			    string msg = String.Format("File not found: {0}", archiveFilePath);
                LogEx.ERROR(LogTag.GENERAL, msg);
				throw new ArgumentException(msg);
			}

			LogEx.TRACE(LogTag.GENERAL, "ZipFileArchive.Unarchive");

			bool success = false;
			try {
				string basePath = Path.GetFullPath(unarchivePath);
				// The trailing separator stops C:\output\file from matching C:\out in the prefix
				// check.
				if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					basePath += Path.DirectorySeparatorChar;
				}
				using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(archiveFilePath))) {
					ZipEntry zipEntry;
					while ((zipEntry = zipInputStream.GetNextEntry()) != null) {
						String directoryName = Path.Combine(unarchivePath, Path.GetDirectoryName(zipEntry.Name));
						String fileName = Path.Combine(directoryName, Path.GetFileName(zipEntry.Name));

						// GetFullPath turns names such as ..\x into absolute paths, so they fail
						// the prefix test and abort the unpack.
						if (!IsInsideFolder(directoryName + Path.DirectorySeparatorChar, basePath) ||
							(!zipEntry.IsDirectory && !IsInsideFolder(fileName, basePath))) {
							throw new IOException(String.Format("Entry outside of unpack path: {0}", zipEntry.Name));
						}

						if (directoryName.Length > 0 && !Directory.Exists(directoryName)) {
							Directory.CreateDirectory(directoryName);
						}

						if (zipEntry.IsDirectory) {
							continue;
						}

						using (FileStream streamWriter = File.Create(fileName)) {
							int size; // Size is 2K 
							byte[] data = new byte[2048];
							while ((size = zipInputStream.Read(data, 0, data.Length)) > 0) {
								streamWriter.Write(data, 0, size);
							}
						}
					}
				}
                LogEx.TRACE(LogTag.GENERAL, String.Format("Unpack path: {0}", unarchivePath));
				success = true;
			} catch (Exception) {
				LogEx.TRACE(LogTag.GENERAL, String.Format("Failed to unpack: {0}", archiveFilePath));
				success = false;
			}
			return success;
		}

		private static bool IsInsideFolder(string path, string basePath) {
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
