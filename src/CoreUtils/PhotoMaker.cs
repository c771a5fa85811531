using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CoreUtils
{
    /// <summary>
    /// Makes the thumbnails of local photos, as JPEG files in one folder.
    /// </summary>
    public class PhotoMaker
    {
        private const int SIZE = 120;
        private readonly string mDirectory;

        public PhotoMaker(string directory)
        {
            mDirectory = directory;
        }

        /// <summary>
        /// The thumbnail of the photo, at most 120 pixels a side, made once and kept under a name
        /// taken from the photo's path; null when the photo cannot be read.
        /// </summary>
        public string MakePhoto(string path)
        {
            try
            {
                Directory.CreateDirectory(mDirectory);
                string name;
                using (MD5 md5 = MD5.Create())
                    name = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(path))).Replace("-", "") + ".jpg";
                string thumbnail = Path.Combine(mDirectory, name);
                if (File.Exists(thumbnail))
                    return thumbnail;
                using (Image image = Image.FromFile(path))
                {
                    double scale = Math.Min(1.0, (double)SIZE / Math.Max(image.Width, image.Height));
                    int width = Math.Max(1, (int)(image.Width * scale));
                    int height = Math.Max(1, (int)(image.Height * scale));
                    using (Bitmap small = new Bitmap(image, width, height))
                        small.Save(thumbnail, ImageFormat.Jpeg);
                }
                return thumbnail;
            }
            catch (Exception ex)
            {
                DALMEVIA.PCSuit.LogEx.WARN("[Image]", "MakePhoto " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}
