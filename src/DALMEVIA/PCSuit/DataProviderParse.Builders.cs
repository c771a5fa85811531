/*
 * Implements the two command-building interfaces on DataProviderParse, so each request becomes a
 * serialized byte message. Every explicit interface method forwards to the class's own builder.
 * GetAppList is built here: it writes a header with the message id, the request type and a
 * one-by-one table size, then its single field. The message id passes by ref so that the caller
 * learns the id the header used, since replies are matched on it.
 */
using CoreUtils.Network.ConnectionService;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// The builders as the adapters ask for them (ConnectionMgr hands out one instance without a
    /// connection of its own).
    /// </summary>
    internal partial class DataProviderParse : ICmdDataTableBuildService, ISQLDataTableBuildService
    {
        internal DataProviderParse()
        {
        }

        /// <summary>
        /// App list request: one field, "1" for the system apps and "0" for the user's.
        /// </summary>
        internal byte[] GetAppList(bool isSys, ref int messageID)
        {
            // A new serializer for every call, so nothing written for an earlier message is
            // carried into this one.
            this.mTable = new SerializeAndUnSerialize();
            // The header promises 1 row and 1 column, which matches the one AddString that
            // follows. These sizes must agree with the fields written, or the receiver cannot
            // parse the message.
            mTable.AddHeader(ref messageID, (int)DataTableHeaderType.Type.GetAppList, 1, 1);
            mTable.AddString(isSys ? "1" : "0");
            return mTable.GetBytes();
        }

        /// <summary>
        /// Explicit implementations can be reached only through the interface types. Each one
        /// forwards its arguments unchanged, including the ref message id.
        /// </summary>
        byte[] ICmdDataTableBuildService.BuildGetAppsCmd(bool isSys, ref int messageId)
        {
            return GetAppList(isSys, ref messageId);
        }

        byte[] ICmdDataTableBuildService.BuildGetImageThumbnailCmd(string[] ids, string[] paths, ref int messageId)
        {
            return GetImageThumbnail(ids, paths, ref messageId);
        }

        byte[] ICmdDataTableBuildService.BuildSetWallpaperCmd(string path, ref int messageId)
        {
            return SetWallpaper(path, ref messageId);
        }

        byte[] ICmdDataTableBuildService.BuildGetSystemInfoCmd(ref int messageId)
        {
            return RequestSystemInfo(ref messageId);
        }

        byte[] ISQLDataTableBuildService.BuildQueryRawData(string uri, string[] projection, string selection, string[] args, string order, string[] dataTypes, ref int messageId)
        {
            return Query(uri, projection, selection, args, order, dataTypes, ref messageId);
        }

        byte[] ISQLDataTableBuildService.BuildUpdateRawData(string uri, string[] keys, string[] values, string where, string[] selectionArgs, string[] dataTypes, ref int messageId, bool isRemoveNull)
        {
            return Update(uri, keys, values, where, selectionArgs, dataTypes, ref messageId, isRemoveNull);
        }

        byte[] ISQLDataTableBuildService.BuildDeleteRawData(string uri, string where, string[] selectionArgs, ref int messageId)
        {
            return Delete(uri, where, selectionArgs, ref messageId);
        }
    }
}
