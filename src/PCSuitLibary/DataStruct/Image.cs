/*
 * Models phone photos for listing and transfer. PhoneImage keeps one photo's metadata as strings
 * and dates, and PhotoTag entries list labelled data on it. The camera and album constants name
 * tag kinds, and Clone gives a quick copy.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.DataStruct
{
    internal class PhotoTag
    {
        public String tag;    // camera
        public String name;   // name
        public String data;
    }
    /// <summary>
    /// the photo model for PC suit.
    /// </summary>
    internal class PhoneImage : PCSuitLibary.DataStruct.IDAttribute
    {
        /// <summary>
        /// Tag kinds that PhotoTag.tag can hold, for telling camera shots from album pictures.
        /// </summary>
        public const String TAG_CAMERA = "camera";
        public const String TAG_ALBUM = "album";

        public String display_name;
        public String mime_type;
        public String size;
        public String title;
        public DateTime datetaken;
        public double timestamp;
        public String description;
        public String path;
        public String latitude;
        public String longitude;
        public String orientation;
        public String thumbnail_Path;
        public String local_Path;
        public String heigth;
        public String width;
        public String date_added;
        public String date_modified;
        public List<PhotoTag> tags;

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy and the original share the same tags
        /// list and PhotoTag objects; adding a tag to one shows in both.
        /// </summary>
        public PhoneImage Clone()
        {
            PhoneImage newImage = (PhoneImage)this.MemberwiseClone();
            return newImage;
        }

        public PhoneImage()
        {
            // DateTime.MinValue stands for an unknown taken date, and tags starts as an empty list
            // so callers can add tags without a null check.
            datetaken = DateTime.MinValue;
            tags = new List<PhotoTag>();
        }
    }
}
