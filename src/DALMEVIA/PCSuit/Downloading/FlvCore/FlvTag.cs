/*
 * Decodes the fixed 11-byte header of one FLV tag. Init reads the type byte, the 3-byte data size
 * and timestamp, the extended timestamp byte and the 3-byte stream id. Type and FrameType classify
 * the tag from those values. FrameType also needs the first body byte, which only arrives through
 * SetTagData. Offset is a plain value holder that Init leaves untouched.
 */
using System;

namespace DALMEVIA.PCSuit.Downloading.FlvCore
{    
    class FlvTag
    {
        public enum DataType{
         VEDIO,
         AUDIO,
         SCRIPT,
         UNKNOWN,  
        };

        /// <summary>
        /// KEY_FRAME starts at 1 so the values 1 to 5 match the frame-type nibble; FrameType still
        /// maps each one explicitly.
        /// </summary>
        public enum VidioFrameType
        {
            KEY_FRAME = 1,     //" key frame (for AVC, a seekable frame)
            INTER_FRAME,       //" inter frame (for AVC, a non-seekable frame)
            H263,              //" disposable inter frame (H.263 only)
            GENERATED_KEYFRAME,//" generated key frame (reserved for server use only) 
            COMM_FRAME,        //" video info/command frame
            UNKNOWN,
        };


        private byte _tagType;
        private byte _timeStampExtended;

        /// <summary>
        /// First byte of the tag body; set only by SetTagData and read by FrameType.
        /// </summary>
        private byte _tagData;

        private byte[] _dataSize  = new byte[3];

        private byte[] _timeStamp = new byte[3];
      
        private byte[] _streamId = new byte[3];

        private uint mDataSize;
        private uint mTimeStamp;
        private uint mStreamId;
        private uint mOffset;

        public uint TimeStamp
        {
            get
            {
                return mTimeStamp;
            }
        }

        public uint DataSize
        {
            get
            {
                return mDataSize;
            }
        }

        public DataType Type
        {
            get
            {
                // Byte values 8, 9 and 18 (0x12) are the FLV audio, video and script tag types;
                // anything else is UNKNOWN.
                if (_tagType == 0x08)
                {
                    return DataType.AUDIO;
                }
                else if (_tagType == 0x09)
                {
                    return DataType.VEDIO;
                }
                else if (_tagType == 0x12)
                {
                    return DataType.SCRIPT;
                }
                
                return DataType.UNKNOWN;
            }
        }

        public VidioFrameType FrameType
        {
            get
            {
                if (Type != DataType.VEDIO)
                {
                    return VidioFrameType.UNKNOWN;
                }
                // Upper four bits of the body byte, e.g. 0x17 gives 1, a key frame; until
                // SetTagData is called the byte is 0 and the result is UNKNOWN.
                byte t = (byte)((_tagData & 0xF0)>>4);
                if (t == 0x01)
                {
                    return VidioFrameType.KEY_FRAME;
                }
                else if(t == 0x02)
                {
                    return VidioFrameType.INTER_FRAME;
                }
                else if(t == 0x03)
                {
                    return VidioFrameType.H263;
                }
                else if (t == 0x04)
                {
                    return VidioFrameType.GENERATED_KEYFRAME;
                }
                else if (t == 0x05)
                {
                    return VidioFrameType.COMM_FRAME;
                }
                return VidioFrameType.UNKNOWN;
            }
        }

        public uint Offset
        {
            get
            {
                return mOffset;
            }
            set
            {
                mOffset = value;
            }
        }
        
        /// <summary>
        /// Expects at least 11 bytes. Multi-byte fields are decoded by Utils.ReadNInt.
        /// </summary>
        public bool Init(byte[] buf)
        {           
            if (buf.Length < 11)
            {
                return false;
            }
            _tagType = buf[0];
            mDataSize = Utils.ReadNInt(buf,1,3);
            mTimeStamp = Utils.ReadNInt(buf, 4, 3);
            uint t = (uint)buf[7];
            _timeStampExtended = (byte)t;
            // The extended byte supplies bits 24 to 31: a 24-bit value of 16 with extended byte 1
            // gives 16 + 16,777,216 = 16,777,232.
            mTimeStamp += (t << 24); 
            mStreamId = Utils.ReadNInt(buf,8,3);

            return  true;
        }

        public void SetTagData(byte b)
        {
            _tagData = b;
        }

    }    
}
