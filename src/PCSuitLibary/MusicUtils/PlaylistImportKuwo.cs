/*
 * Finds a player's home folder through the KWMUSIC_HOME value under HKLM and parses
 * playlist\all.pls in that folder. For each element node, starting at the first Playlist element,
 * it reads the name attribute and parses "<home>\playlist\<name>.pl" into a shared list. Only
 * songs whose playsource is the literal "本地" and whose file length can be read are collected.
 * Import returns the collected array, or null when the key or value is missing or an exception
 * escapes.
 */
using System;
using System.IO;
using System.Xml;

using System.Collections.Generic;
using Microsoft.Win32;

using CoreUtils.Common;

namespace PCSuitLibary.MusicUtils
{
    public class PlaylistImportKuwo
    {
        public MusicFileItemInfo[] Import()
        {
            try
            {
                string s_PATH_PCSUITE = "";
                string s_PATH_PCSUITE_PLAYLIST = "";

                // Read the config from registry to get localtion of KuWo music config
                RegistryKey hklm = Registry.LocalMachine;
                hklm = hklm.OpenSubKey("SOFTWARE\\KWMUSIC");
                if (hklm != null)
                {
                    Object path = hklm.GetValue("KWMUSIC_HOME");
                    if (path == null)
                    {
                        return null;
                    }
                    s_PATH_PCSUITE = path.ToString();
                    // For example, "D:\KW" yields the list file "D:\KW\playlist\all.pls" and the
                    // song lists "D:\KW\playlist\<name>.pl".
                    s_PATH_PCSUITE += "\\playlist\\";
                    s_PATH_PCSUITE_PLAYLIST = s_PATH_PCSUITE + "all.pls";

                    List<MusicFileItemInfo> items = new List<MusicFileItemInfo>();
                    // The parser context supplies the system default code page as the encoding for
                    // reading the file.
                    XmlReader reader = XmlReader.Create(s_PATH_PCSUITE_PLAYLIST,
                                                          null,
                                                          new XmlParserContext(null, null, null, XmlSpace.Default, System.Text.Encoding.Default));

                    reader.MoveToContent();
                    // This positions the reader on the first Playlist element; if none exists, the
                    // reader ends up at the end of the document.
                    reader.ReadToDescendant("Playlist");
                    string playlist;
                    // A do-while loop handles the current node before calling Read, so the
                    // Playlist element just reached is not skipped.
                    do
                    {
                        switch (reader.NodeType)
                        {
                            // Every element node is handled here, not only Playlist elements, and
                            // each one's name attribute builds a file path.
                            case XmlNodeType.Element:
                                playlist = reader.GetAttribute("name");
                                LogEx.TRACE("[Music]", "Playlist: " + playlist);
                                // Failures inside the per-list parser are traced there and do not
                                // stop this loop.
                                Import(s_PATH_PCSUITE + playlist + ".pl", items);
                                break;
                        }
                    } while (reader.Read());
                    return items.ToArray();
                }
            }
            catch (System.Xml.XmlException e)
            {
                LogEx.TRACE("[Music]", e.Message);
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Music]", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Appends matching songs to the caller's list. It returns -1 for a null or empty path and
        /// 0 otherwise, including when parsing stopped on an exception.
        /// </summary>
        int Import(string path, List<MusicFileItemInfo> items)
        {
            if (string.IsNullOrEmpty(path)) return -1;

            try
            {
                XmlReader reader = XmlReader.Create(path,
                                                          null,
                                                          new XmlParserContext(null, null, null, XmlSpace.Default, System.Text.Encoding.Default));

                reader.MoveToContent();
                // Like the outer loop, this starts at the first SONG element and then visits every
                // later node.
                reader.ReadToDescendant("SONG");
                do
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string playsource = reader.GetAttribute("playsource");
                            // Songs with any other playsource value, or with none, are ignored.
                            if (playsource == "本地")
                            {
                                MusicFileItemInfo info = new MusicFileItemInfo();
                                info.title = reader.GetAttribute("name");
                                LogEx.TRACE("[Music]", "Title: " + info.title);
                                info.artist = reader.GetAttribute("author");
                                LogEx.TRACE("[Music]", "Author: " + info.artist);
                                info.album = reader.GetAttribute("album");
                                LogEx.TRACE("[Music]", "Album: " + info.album);
                                info.url = reader.GetAttribute("path");
                                LogEx.TRACE("[Music]", "Path: " + info.url);
                                // A missing or non-numeric MediaTime makes int.Parse throw. The
                                // outer catch then ends this list, but songs already added stay in
                                // the list.
                                info.duration = int.Parse(reader.GetAttribute("MediaTime"));
                                LogEx.TRACE("[Music]", "MediaTime: " + info.duration);
                                try
                                {
                                    // Reading Length throws when the file does not exist, so that
                                    // song is skipped while the loop continues.
                                    FileInfo file = new FileInfo(info.url);
                                    info.filesize = file.Length;
                                    items.Add(info);
                                }
                                catch (Exception e)
                                {
                                    LogEx.TRACE("[Music]", e.Message);
                                }
                            }
                            break;
                    }
                } while (reader.Read());
            }
            catch (System.Xml.XmlException e)
            {
                LogEx.TRACE("[Music]", e.Message);
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Music]", e.Message);
            }
            return 0;
        }
    }
}
