/*
 * Fetches by copying the whole folder containing the given local file path into unarchivePath,
 * with no unpacking step, returning true unless the copy throws.
 */
using System;
using System.IO;

namespace DALMEVIA.PCSuit.ModuleLoader {
	public class LocalFileFetcher : IFileFetcher {
		private readonly IFileArchive mFileArchive;
		private readonly string mLocalFilePath;
		private readonly Version mVersion;

		public LocalFileFetcher(IFileArchive fileArchive, Version version, string localFilePath) {
			mLocalFilePath = localFilePath;
			mFileArchive = fileArchive;
			mVersion = version;
		}
		public bool Fetch(string unarchivePath) {
			FileUtil.CopyDirectories(Path.GetDirectoryName(mLocalFilePath), unarchivePath);
			return true;
		}
	};
}
