/*
 * Abstract base for entries in a phone's file system: only subclasses can set its metadata
 * properties, and each subclass defines existence, name and deletion.
 */
using System;

namespace PCSuitLibary.PhoneFileSystem
{
    public abstract class PhoneFileSystemInfo
    {
        /// <summary>
        /// Nothing here assigns either path field, so subclasses must set them.
        /// </summary>
        protected string FullPath;
        protected string OriginalPath;
        
        public int iNode { get; protected set; }
        public string Owner { get; protected set; }
        public string OwnerGroup { get; protected set; }
        public int LinkCount { get; protected set; }
        public long Length { get; protected set; }
        public DateTime LastModifiedTime { get; protected set; }

        public abstract bool Exists { get; }

        public abstract String Name { get; }

        public abstract void Delete();
    }
}
