namespace CoreUtils.Network.ConnectionService
{
    /// <summary>
    /// Builds agent commands; each gives the request's bytes and its message id (-1 when nothing
    /// was built).
    /// </summary>
    public interface ICmdDataTableBuildService
    {
        byte[] BuildGetAppsCmd(bool isSys, ref int messageId);

        byte[] BuildGetImageThumbnailCmd(string[] ids, string[] paths, ref int messageId);

        byte[] BuildSetWallpaperCmd(string path, ref int messageId);

        byte[] BuildGetSystemInfoCmd(ref int messageId);
    }

    /// <summary>
    /// Builds content-provider table requests.
    /// </summary>
    public interface ISQLDataTableBuildService
    {
        byte[] BuildQueryRawData(string uri, string[] projection, string selection, string[] args, string order, string[] dataTypes, ref int messageId);

        byte[] BuildUpdateRawData(string uri, string[] keys, string[] values, string where, string[] selectionArgs, string[] dataTypes, ref int messageId, bool isRemoveNull);

        byte[] BuildDeleteRawData(string uri, string where, string[] selectionArgs, ref int messageId);
    }
}
