/*
 * Copies files into a local folder that stands in for the emulator's SD card, and searches that
 * folder for files. TransferFile clears the shared cancel flag and runs CopyFile on the caller's
 * thread. CopyFile streams the source in 1 MiB chunks, reports progress after each chunk and ends
 * by reporting a FileTransferStatusCode through the callback. StopTransfer sets the flag that the
 * copy loop checks between chunks. GetFiles walks a directory tree depth-first into one shared
 * list, and GetLocalFileList maps phone-style folders onto the current storage device before
 * calling it. Rename gives a file a new name in the same folder and returns the new path through
 * its ref parameter.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit
{    /// <summary>
    /// LocalDiskModel = 本地磁盘访问，用于模拟器的SD卡访问及查找资源文件
    /// </summary>
    class LocalDiskModel
    {
        /// <summary>
        /// Cancel request shared by TransferFile, StopTransfer and the copy loop. TransferFile
        /// clears it before each copy, so a stop issued between transfers does not carry over to
        /// the next one.
        /// </summary>
        private bool mTransferCancel = false;

        /// <summary>
        /// Every outcome is reported through callback rather than returned. An exception raised
        /// while copying is turned into PULL_ERROR_UNKNOWN and is not passed to the caller.
        /// </summary>
        private void CopyFile(String localfile, String remotefile, TransFileCallback callback, TransFileProgress progress, ErrorCallback errcallback)
        {
            if (File.Exists(localfile))
            {
                #region copy inside the directory

                try
                {
                    LogEx.TRACE("[SDMode]", "localfile = " + localfile + "; remotefile = " + remotefile + "; _transferCancel = " + mTransferCancel);

                    if (!mTransferCancel)
                    {
                        // A destination whose length equals the source's counts as already
                        // present: PUSH_ERROR_SAME_FILE is reported and the destination is neither
                        // opened nor overwritten. Only the lengths are compared.
                        if (File.Exists(remotefile))
                        {
                            FileInfo fiR = new FileInfo(remotefile);
                            FileInfo fiL = new FileInfo(localfile);
                            if (fiR.Length.Equals(fiL.Length))
                            {
                                callback(localfile, remotefile, FileTransferStatusCode.PUSH_ERROR_SAME_FILE);
                                return;
                            }

                        }

                        Byte[] array = new Byte[1048576];
                        Boolean SDNotPresent = false;

                        // FileShare.None keeps every other handle from opening the source until
                        // the copy ends.
                        using (FileStream sFile = new FileStream(localfile, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            // Creates the destination's parent folder, which is the part before
                            // the last backslash, so that the FileStream below can create the
                            // file.
                            if (remotefile.Contains(@"\"))
                            {
                                String tstr = null;
                                Int32 slashPos = remotefile.LastIndexOf(@"\");
                                if (slashPos != -1)
                                {
                                    tstr = remotefile.Substring(0, slashPos);
                                    if (!Directory.Exists(tstr))
                                    {
                                        Directory.CreateDirectory(tstr);
                                    }
                                }
                            }

                            // FileMode.Create truncates an existing destination, such as one whose
                            // length differed from the source.
                            using (FileStream dFile = new FileStream(remotefile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                            {
                                Int64 totalLength = sFile.Length;
                                Int64 writedLength = 0;
                                Int32 readlength;
                                Int32 percent;

                                // Example: a 2.5 MiB source reports 40, 80 and 100. The final Read
                                // returns 0, writes nothing and reports 100 again before the loop
                                // ends.
                                do
                                {
                                    readlength = sFile.Read(array, 0, 1048576);
                                    dFile.Write(array, 0, readlength);

                                    writedLength += readlength;
                                    // Int64 arithmetic keeps 100 * writedLength from overflowing
                                    // on large files. An empty source reports 100 once.
                                    percent = totalLength > 0 ? (Int32)(100 * writedLength / totalLength) : 100;
                                    progress(localfile, remotefile, percent);

                                    //handle emulator offline during transfering files.
                                    if ((DeviceManagerEx.GetInstance().CurrentStorageDevice == null)
                                        || ((localfile != null) && !remotefile.StartsWith(DeviceManagerEx.GetInstance().CurrentStorageDevice.name)))
                                    {
                                        // This check runs after each chunk. Once no storage device
                                        // is current, or the destination no longer lies under the
                                        // current device's name, the copy stops and SD_NOTPRESENT
                                        // replaces SUCCESS.
                                        SDNotPresent = true;
                                        break;
                                    }

                                } while (readlength > 0 && !mTransferCancel);
                            }
                        }

                        // A lost device takes precedence over cancellation. A cancel that arrives
                        // after the last chunk still reports USERSTOP, even though the file was
                        // fully written.
                        if (SDNotPresent)
                        {
                            callback(localfile, remotefile, FileTransferStatusCode.SD_NOTPRESENT);
                        }
                        else
                            if (!mTransferCancel)
                            {
                                callback(localfile, remotefile, FileTransferStatusCode.SUCCESS);
                            }
                            else
                            {
                                callback(localfile, remotefile, FileTransferStatusCode.USERSTOP);
                            }
                    }
                    else
                    {
                        callback(localfile, remotefile, FileTransferStatusCode.USERSTOP);
                    }
                }
                catch (Exception)
                {
                    callback(localfile, remotefile, FileTransferStatusCode.PULL_ERROR_UNKNOWN);
                }

                #endregion
            }
            else
            {
                callback(localfile, remotefile, FileTransferStatusCode.PUSH_ERROR_SOURSE_NOT_EXIST);
            }
        }

        /// <summary>
        /// Always returns true. The real result arrives only through callback, and a StopTransfer
        /// made before this call has no effect because the flag is cleared first.
        /// </summary>
        internal Boolean TransferFile(String localfile, String remotefile, TransFileCallback callback, TransFileProgress progress, ErrorCallback errcallback)
        {
            mTransferCancel = false;
            CopyFile(localfile, remotefile, callback, progress, errcallback);
            return true;
        }

        internal void StopTransfer()
        {
            mTransferCancel = true;
        }

        /// <summary>
        /// Searches the whole current storage device. When omitDotDirectory is true, folders whose
        /// names start with a dot are skipped. Returns null when no device is current or an
        /// exception is caught; otherwise returns a list, which may be empty.
        /// </summary>
        internal List<FileInfo> GetFiles(String[] fileExtensions, Boolean omitDotDirectory)
        {
            try
            {
                DeviceManagerEx DM = DeviceManagerEx.GetInstance();
                if (DM.CurrentStorageDevice != null)
                {
                    List<FileInfo> filesList = new List<FileInfo>();
                    GetFiles(DM.CurrentStorageDevice.name, fileExtensions, omitDotDirectory, true, ref filesList);
                    return filesList;
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SDMode]", e.Message + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Subfolders are searched before the folder's own files are added, so files from deeper
        /// folders come first in filesList. Each call catches and logs its own exceptions: an
        /// unreadable subfolder loses only its part of the tree, and its siblings are still
        /// searched. A missing directory adds nothing.
        /// </summary>
        internal void GetFiles(String directory, String[] fileExtensions, Boolean omitDotDirectory, Boolean isSearchSubDirectory, ref List<FileInfo> filesList)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    if (filesList == null)
                    {
                        filesList = new List<FileInfo>();
                    }
                    // The trailing backslash lets child paths below be built by plain
                    // concatenation.
                    if (!directory.EndsWith("\\"))
                    {
                        directory += "\\";
                    }
                    DirectoryInfo theFolder = new DirectoryInfo(directory);

                    if (isSearchSubDirectory)
                    {
                        DirectoryInfo[] dirInfoArray = theFolder.GetDirectories();
                        foreach (DirectoryInfo dir in dirInfoArray)
                        {
                            // When omitDotDirectory is set, a dot-named subfolder is skipped along
                            // with everything below it.
                            if ((dir.Name != null)
                                && (!(omitDotDirectory && dir.Name.StartsWith("."))))
                            {
                                GetFiles(directory + dir.Name + "\\", fileExtensions, omitDotDirectory, true, ref filesList);
                            }
                        }
                    }

                    // The folder's own name is checked too. A dot-named starting folder therefore
                    // adds none of its own files, although its subfolders were still searched
                    // above. A null fileExtensions still walks the tree but collects nothing.
                    if ((fileExtensions != null) && (theFolder != null)
                        && (!(omitDotDirectory && theFolder.Name.StartsWith("."))))
                    {
                        foreach (String extention in fileExtensions)
                        {
                            // Each extension becomes a wildcard, for example ".jpg" gives "*.jpg".
                            // A file that matches two entries is added twice.
                            FileInfo[] filesInfoArray = theFolder.GetFiles("*" + extention);
                            foreach (FileInfo file in filesInfoArray)
                            {
                                filesList.Add(file);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SDMode]", e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Files with the extensions under the phone folders (e.g. "/sdcard/DCIM") on the current
        /// storage device, whose root stands for "/sdcard"; null without a storage device.
        /// </summary>
        internal static List<FileInfo> GetLocalFileList(String[] scanDirectories, String[] fileExtensions)
        {
            StorageDevice storage = DeviceManagerEx.GetInstance().CurrentStorageDevice;
            if (storage == null)
            {
                return null;
            }
            List<FileInfo> filesList = new List<FileInfo>();
            LocalDiskModel model = new LocalDiskModel();
            foreach (String folder in scanDirectories)
            {
                // Example: "/sdcard/DCIM/Camera/" becomes "DCIM\Camera", and with a device name
                // such as "E:\" the scan starts at "E:\DCIM\Camera". "/sdcard" alone becomes
                // empty, so the whole device is scanned.
                String relative = folder.Replace("/sdcard", "").Trim('/').Replace("/", "\\");
                // All folders fill one list, so a folder that is listed twice, or that lies inside
                // another listed folder, adds its files twice.
                model.GetFiles(storage.name.TrimEnd('\\') + "\\" + relative, fileExtensions, true, true, ref filesList);
            }
            return filesList;
        }

        /// <summary>
        /// Returns false and changes nothing when sourPath is null or names no existing file.
        /// File.Move throws if the new name already exists; that exception is not caught here, and
        /// sourPath keeps its old value.
        /// </summary>
        internal Boolean Rename(ref String sourPath, String newName)
        {
            if ((sourPath != null) && File.Exists(sourPath))
            {
                String oldName = sourPath;
                // Example: "E:\DCIM\a.jpg" with "b.jpg" gives "E:\DCIM\b.jpg". Without a
                // separator, slashPos + 1 is 0 and newName is used as it stands.
                Int32 slashPos = sourPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (slashPos != -1)
                {
                    oldName = sourPath.Substring(slashPos + 1);
                }

                // Only the file name part is replaced; the folder stays as it is.
                newName = sourPath.Substring(0, slashPos + 1) + newName;
                File.Move(sourPath, newName);

                sourPath = newName;
                return true;
            }

            return false;
        }
    }
}
