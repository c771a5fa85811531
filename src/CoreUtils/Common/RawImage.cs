using System;

namespace CoreUtils.Common
{
    /// <summary>
    /// Decoded screen capture: a header describing pixel layout plus the raw pixel bytes, unpacked
    /// one pixel at a time by GetARGB.
    /// </summary>
    class RawImage
    {
        // The version of the image
        public int version;
        // Bits per pixel (only 16 and 32 supported)
        public int bpp;
        // The size of the image data (excluding this header)
        public int size;
        // The width of the image
        public int width;
        // The height of the image
        public int height;
        // The offset in bits for red
        public int red_offset;
        // The length in bits for red
        public int red_length;
        // The offset in bits for blue
        public int blue_offset;
        // The length in bits for blue
        public int blue_length;
        // The offset in bits for green
        public int green_offset;
        // The length in bits for green
        public int green_length;
        // The offset in bits for alpha (0 bits when unused, indicating 255 as alpha)
        public int alpha_offset;
        // The length in bits for alpha (0 bits when unused, indicating 255 as alpha)
        public int alpha_length;
        // The image data
        public byte[] data;

        /// <summary>
        /// Fills the header from buf for version 16 (fixed RGB565 layout) or version 1 (every field
        /// read); any other version returns false and leaves only version set.
        /// </summary>
        public bool ReadHeader(int version, byte[] buf)
        {
            this.version = version;

            if (this.version == 16)
            {
                this.bpp = 16;
                // Version 16 carries no bpp, so the header starts at size; bpp and channel layout
                // are fixed below.
                this.size = BitConverter.ToInt32(buf, 0);
                this.width = BitConverter.ToInt32(buf, 4);
                this.height = BitConverter.ToInt32(buf, 8);
                this.red_offset = 11;
                this.red_length = 5;
                this.green_offset = 5;
                this.green_length = 6;
                this.blue_offset = 0;
                this.blue_length = 5;
                this.alpha_offset = 0;
                this.alpha_length = 0;
            }
            else if (this.version == 1)
            {
                this.bpp = BitConverter.ToInt32(buf, 0);
                this.size = BitConverter.ToInt32(buf, 4);
                this.width = BitConverter.ToInt32(buf, 8);
                this.height = BitConverter.ToInt32(buf, 12);
                // Version 1 stores blue before green, unlike the field order above; reading in
                // field order would swap the channels.
                this.red_offset = BitConverter.ToInt32(buf, 16);
                this.red_length = BitConverter.ToInt32(buf, 20);
                this.blue_offset = BitConverter.ToInt32(buf, 24);
                this.blue_length = BitConverter.ToInt32(buf, 28);
                this.green_offset = BitConverter.ToInt32(buf, 32);
                this.green_length = BitConverter.ToInt32(buf, 36);
                this.alpha_offset = BitConverter.ToInt32(buf, 40);
                this.alpha_length = BitConverter.ToInt32(buf, 44);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts are 4-byte integers, not bytes: version 1 needs 12 * 4 = 48 bytes of buf, version
        /// 16 needs 3 * 4 = 12.
        /// </summary>
        public static int GetHeaderSize(int version)
        {
            switch (version)
            {
                case 1: return 12; // Old version header: 12 integers
                case 16: return 3; // New version header: 3 integers
            }
            
            // 0 marks an unsupported version, matching ReadHeader returning false.
            return 0;
        }

        /// <summary>
        /// index is a byte offset into data, not a pixel number; it needs 2 bytes left for 16 bpp
        /// and 4 for 32 bpp.
        /// </summary>
        public int GetARGB(int index)
        {
            int d = 0;

            // Pixels are little-endian; any other bpp leaves d at 0 and the pixel decodes as
            // opaque black.
            if (bpp == 16)
            {
                d = (int)this.data[index] & 0xFF;
                d |= ((int)this.data[index + 1] << 8) & 0xFF00;
            }
            else if (bpp == 32)
            {
                d = (int)this.data[index] & 0xFF;
                d |= ((int)this.data[index + 1] & 0xFF) << 8;
                d |= ((int)this.data[index + 2] & 0xFF) << 16;
                d |= ((int)this.data[index + 3] & 0xFF) << 24;
            }

            // Each channel is scaled to 8 bits by shifting left; a 5-bit red of 31 becomes 31 << 3
            // = 248, so full intensity never reaches 255.
            int r = ((d >> this.red_offset) & MaskFromLength(this.red_length)) << (8 - this.red_length);
            int g = ((d >> this.green_offset) & MaskFromLength(this.green_length)) << (8 - this.green_length);
            int b = ((d >> this.blue_offset) & MaskFromLength(this.blue_length)) << (8 - this.blue_length);
            int a = 0xFF;

            // A zero alpha length means no alpha channel, so the pixel is fully opaque.
            if (this.alpha_length != 0)
            {
                a = ((d >> this.alpha_offset) & MaskFromLength(this.alpha_length)) << (8 - this.alpha_length);
            }
  
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// Gives the low b bits set, e.g. 5 gives 0x1F.
        /// </summary>
        private static int MaskFromLength(int b)
        {
            return (1 << b) - 1;
        }
    }
}
