/*
 * Finds the partial downloads in a folder so they can be restored. Each *.wd file that
 * DownloadFile recognizes and can read back becomes a DownloadFile with TempFile set to its path.
 * Other files are skipped, and a missing folder gives an empty list.
 */
using System.Collections.Generic;
using System.IO;

namespace DALMEVIA.PCSuit.Downloading
{
    /// <summary>
    /// The unfinished downloads (.wd files) a folder holds.
    /// </summary>
    public static class DownloadDirectory
    {
        public static List<DownloadFile> GetDownloadFiles(string dir)
        {
            List<DownloadFile> list = new List<DownloadFile>();
            if (!Directory.Exists(dir))
                return list;
            foreach (string path in Directory.GetFiles(dir, "*.wd"))
            {
                if (!DownloadFile.IsDownloadFile(path))
                    continue;
                DownloadFile file = new DownloadFile();
                file.TempFile = path;
                if (file.InitFromFile(path))
                    list.Add(file);
            }
            return list;
        }
    }
}
