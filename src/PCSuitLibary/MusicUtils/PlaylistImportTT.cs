/*
 * Finds the player's install folder from the default value of its App Paths registry key and
 * parses every ".ttbl" file in its PlayList subfolder. Each file is read as a binary layout of a
 * fixed header followed by song records, and songs whose file length can be read are appended to a
 * shared list. Returns the array, or null when the key or value is missing. Exceptions from
 * listing the folder or reading a file are not caught here and reach the caller.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using CoreUtils.Common;

namespace PCSuitLibary.MusicUtils
{
    public class PlaylistImportTT
    {
        public MusicFileItemInfo[] Import()
        {
            // Read the config from registry to get localtion of TT music config
            RegistryKey hklm = Registry.LocalMachine;
            hklm = hklm.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\TTPlayer.exe");
            if (hklm == null)
            {
                return null;
            }
            // A null name reads the key's default value.
            Object path = hklm.GetValue(null);
            if (path == null)
            {
                return null;
            }
            string s_PATH_PCSUITE = path.ToString();
            s_PATH_PCSUITE = Path.GetDirectoryName(s_PATH_PCSUITE);
            s_PATH_PCSUITE += "\\PlayList\\";

            DirectoryInfo dir = new DirectoryInfo(s_PATH_PCSUITE);
            List<MusicFileItemInfo> items =
                   new List<MusicFileItemInfo>();

            // GetFiles throws if the PlayList folder does not exist.
            foreach (FileInfo finfo in dir.GetFiles())
            {
                string plistpath = s_PATH_PCSUITE + finfo.Name;
                string ext = System.IO.Path.GetExtension(plistpath);
                // The comparison is case-sensitive, so a file ending ".TTBL" is skipped.
                if (ext == ".ttbl")// load file
                {
                    LogEx.TRACE("[Music]", "List: " + finfo.Name);
                    // The return code is ignored, so a file with a bad layout simply contributes
                    // the songs read before the failure.
                    Import(plistpath, items);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Returns 0 after reading all records or reaching the song cap. It returns a negative code
        /// at the first layout mismatch: -1 for an empty path, -2 to -5 for header checks and -11
        /// or -13 for record lengths.
        /// </summary>
        static int Import(string path, List<MusicFileItemInfo> items)
        {
            if (string.IsNullOrEmpty(path)) return -1;

            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fileStream))
                {
                    br.BaseStream.Seek(0, SeekOrigin.Begin);	//TTBL

                    // verify head
                    byte[] tagName = new byte[4];
                    tagName[0] = br.ReadByte();
                    tagName[1] = br.ReadByte();
                    tagName[2] = br.ReadByte();
                    tagName[3] = br.ReadByte();
                    // The first four bytes must be the ASCII characters T, T, B, L.
                    if (tagName[0] != (byte)'T' || tagName[1] != (byte)'T' ||
                        tagName[2] != (byte)'B' || tagName[3] != (byte)'L')
                    {
                        return -2;
                    }

                    // The header then holds a 4-byte and an 8-byte integer and three
                    // length-prefixed fields of exactly 8, 14 and 4 bytes whose contents are
                    // skipped, for 4+4+8+(4+8)+(4+14)+(4+4) = 54 bytes in all.
                    br.ReadInt32();//nVersion
                    br.ReadInt64();//nLength

                    // file path
                    int nLen = br.ReadInt32();//nPlayFilePathTag
                    if (nLen != 8)
                    {
                        return -3;
                    }
                    br.ReadBytes(nLen);

                    // title
                    int nTitleLen = br.ReadInt32();//nTitleTag
                    if (nTitleLen != 14)
                    {
                        return -4;
                    }
                    br.ReadBytes(nTitleLen);

                    // duration
                    int nPlayTimeTag = br.ReadInt32();//nPlayTimeTag
                    if (nPlayTimeTag != 4)
                    {
                        return -5;
                    }
                    br.ReadBytes(nPlayTimeTag);

                    // items
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        // Each record is an int32 path length, the path bytes, a uint16 tag, an
                        // int32 title length, the title bytes, an optional uint32 duration and an
                        // int32 end marker. Reading past the end throws EndOfStreamException.
                        MusicFileItemInfo info = new MusicFileItemInfo();
                        int nURLLen = br.ReadInt32();//nPlayFilePath
                        //read song path
                        if (nURLLen < 4 || nURLLen > 1024)
                        {
                            return -11;
                        }
                        byte[] pathData = br.ReadBytes(nURLLen);
                        // The bytes are UTF-16 little-endian, so a length of 40 gives 20
                        // characters; accepted lengths run from 4 to 1024 bytes.
                        info.url = System.Text.Encoding.Unicode.GetString(pathData, 0, nURLLen);
                        LogEx.TRACE("[Music]", "URL: " + info.url);

                        UInt16 nTitleTag = br.ReadUInt16();//nTitleTag
                        bool bHasDuration = false;
                        // Only tag 70 means a duration follows the title; with any other tag the
                        // duration stays 0.
                        if (nTitleTag == 70)
                        {
                            bHasDuration = true;
                        }
                        int nTitleLena = br.ReadInt32();//nTitleLen
                        if (nTitleLena < 4 || nTitleLena > 1024)
                        {
                            return -13;
                        }
                        byte[] titleData = br.ReadBytes(nTitleLena);
                        info.title = System.Text.Encoding.Unicode.GetString(titleData, 0, nTitleLena);
                        LogEx.TRACE("[Music]", "Title: " + info.title);
                        UInt32 nDuration = 0;
                        if (bHasDuration)
                        {
                            nDuration = br.ReadUInt32();
                        }
                        info.duration = nDuration;
                        LogEx.TRACE("[Music]", "Duration: " + nDuration);
                        int nEndTag = br.ReadInt32();
                        // A marker other than 2 is only traced, and parsing continues from the
                        // current position.
                        if (nEndTag != 2)
                        {
                            LogEx.TRACE("[Music]", "WARN: Position = " + br.BaseStream.Position);
                            LogEx.TRACE("[Music]", "WARN: nEndTag = " + nEndTag);
                        }
                        try
                        {
                            FileInfo file = new FileInfo(info.url);
                            // A missing song file throws here, so that song is skipped and the
                            // next record is read.
                            info.filesize = file.Length;
                            items.Add(info);
                            // The cap tests the shared list, so the break happens when the 201st
                            // song is added. Once the list exceeds 200, each later file adds at
                            // most one song before breaking.
                            if (items.Count > 200)
                                break;
                        }
                        catch (Exception e)
                        {
                            LogEx.TRACE("[Music]", e.Message);
                        }
                    }
                }
            }
            return 0;
        }
    }
}
