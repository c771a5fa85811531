/*
 * Unarchive copies the whole folder that holds the archive path into unarchivePath rather than
 * unpacking it, and returns true unless the copy throws.
 */
using System.IO;

namespace DALMEVIA.PCSuit.ModuleLoader {
	public class FileArchive : IFileArchive {
		public bool Unarchive(string archiveFilePath, string unarchivePath) {
			LogEx.TRACE(LogTag.GENERAL, "FileArchive.Unarchive");
			FileUtil.CopyDirectories(Path.GetDirectoryName(archiveFilePath), unarchivePath);
			return true;
		}
	};
}
