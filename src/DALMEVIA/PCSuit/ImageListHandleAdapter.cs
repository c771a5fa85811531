/*
 * Keeps a list of a phone's images and their thumbnails, and runs edit, delete and set-wallpaper
 * requests, either by sending commands over the device connection or, for local and folder
 * connections, by working on files directly. Each request goes out with a message id that is
 * recorded in a pending list for its kind of operation. Replies come in through OnDataReceived to
 * OnData, which finds the operation by the list that holds the id and passes the result to
 * CompletedOperation. CompletedOperation raises the matching completed event only once that
 * pending list is empty, so a query finishes only after the list reply and every later thumbnail
 * batch have been answered. The list reply fills phoneImageDict and a stack of images that still
 * need thumbnails, and SendThumbnailQueryCmd drains that stack two images at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Data;

using CoreUtils.Common;
using CoreUtils.Consts;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Cache;
using DALMEVIA.PCSuit.Network.ConnectionService;
using DALMEVIA.PCSuit.Network.ConnectionService.SD;

using PCSuitLibary.UserLog;
using PCSuitLibary.CloudServer;
using Newtonsoft.Json;

using System.Drawing;
using CoreUtils;
using System.Drawing.Imaging;
using PCSuitLibary.UserLog.Data;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// A single shared instance is reached through GetInstance. Exceptions caught anywhere in this
    /// class go to AdapterParent.mGlobalException when it is set.
    /// </summary>
    internal class ImageListHandleAdapter : AdapterParent
    {
        #region Event
        /// <summary>
        /// Query listeners get StillQuerying events while the list and thumbnails arrive, and a
        /// Finished event once no query message is pending or when a network error is reported.
        /// </summary>
        private EventHandler<PhoneImageQueryEventArgs> queryDataCompleted = null;

        public event EventHandler<PhoneImageQueryEventArgs> QueryDataCompleted
        {
            // Synchronized makes add and remove take the instance lock, so subscriptions from
            // different threads are serialized while the delegate field is rewritten.
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { queryDataCompleted += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { queryDataCompleted -= value; }
        }

        /// <summary>
        /// Raised after every pending delete id has been answered, or directly after local files
        /// are deleted.
        /// </summary>
        private EventHandler<PhoneImageStatusEventArgs> deleteDataCompleted = null;

        public event EventHandler<PhoneImageStatusEventArgs> DeleteDataCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { deleteDataCompleted += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { deleteDataCompleted -= value; }
        }

        /// <summary>
        /// Raised after every pending edit id has been answered, or directly after local files are
        /// renamed.
        /// </summary>
        private EventHandler<PhoneImageStatusEventArgs> editDataCompleted = null;

        public event EventHandler<PhoneImageStatusEventArgs> EditDataCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { editDataCompleted += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { editDataCompleted -= value; }
        }

        private EventHandler<PhoneImageStatusEventArgs> normalActionCompleted = null;

        public event EventHandler<PhoneImageStatusEventArgs> NormalActionCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { normalActionCompleted += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { normalActionCompleted -= value; }
        }

        /// <summary>
        /// Raised when the pending set-wallpaper request is answered or its message fails.
        /// </summary>
        private EventHandler<PhoneImageStatusEventArgs> setWallpaperCompleted = null;

        public event EventHandler<PhoneImageStatusEventArgs> SetWallpaperCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { setWallpaperCompleted += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { setWallpaperCompleted -= value; }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Shared device status. It is read to choose between the Android command path, the local
        /// file path and the network-error report.
        /// </summary>
        private CacheMultiDeviceStatus phoneSys = null;
        /// <summary>
        /// Used for local renames. Its presence also decides whether the local edit and delete
        /// paths run.
        /// </summary>
        private LocalDiskConnectionHelper localDiskModel = null;
        /// <summary>
        /// Thumbnail folder under the external temp path. It keeps a trailing separator so that
        /// file names can be appended to it directly.
        /// </summary>
        private string imageThumbnailsDirctory = null;

        /// <summary>
        /// Pending ids for query messages: the image list request and each thumbnail batch. A query
        /// completes when this list is empty.
        /// </summary>
        private List<int> queryMessageID = null;
        /// <summary>
        /// Pending edit ids. The list is created on the first edit and kept across calls.
        /// </summary>
        private List<int> editMessageID = null;
        /// <summary>
        /// Pending delete ids. The list is created on the first delete and kept across calls.
        /// </summary>
        private List<int> deleteMessageID = null;
        /// <summary>
        /// Replaced by a new list on each SetWallPaper call.
        /// </summary>
        private List<int> setWallpaperMessageID = null;
        /// <summary>
        /// Maps each query message id to General (image list) or Thumbnail, so OnData knows how to
        /// read the reply. It is recreated together with queryMessageID for every Android query.
        /// </summary>
        private Hashtable messageIDMapDatatableType = null;

        /// <summary>
        /// Images known from the phone, keyed by _id. A new or changed row replaces its entry.
        /// Refresh or a forced query starts the dictionary empty.
        /// </summary>
        private Dictionary<string, PhoneImage> phoneImageDict = null;
        /// <summary>
        /// Images still waiting for a thumbnail request. OnDataForList fills it and
        /// SendThumbnailQueryCmd pops it, so the image pushed last is requested first.
        /// </summary>
        private Stack<PhoneImage> phoneThumbnailStack = null;
        /// <summary>
        /// Makes thumbnails for local files, constructed with the thumbnail folder.
        /// </summary>
        private PhotoMaker maker = null;

        private static ImageListHandleAdapter instance = null;
        #endregion

        #region Function
        /// <summary>
        /// Creates the instance on the first call and registers it with AdapterWatcher at that
        /// point. Later calls return the same object.
        /// </summary>
        public static ImageListHandleAdapter GetInstance()
        {
            if (instance == null)
            {
                instance = new ImageListHandleAdapter();
                AdapterWatcher.GetInstance().AddAdapterItem(instance);
            }
            return instance;
        }

        /// <summary>
        /// Prepares the helpers and the thumbnail folder. An exception is logged, and any field not
        /// reached before it stays null.
        /// </summary>
        private ImageListHandleAdapter()
            : base()
        {
            try
            {
                phoneSys = CacheMultiDeviceStatus.GetInstance();
                localDiskModel = new LocalDiskConnectionHelper();
                // Example: a temp path of C:\Temp gives C:\Temp\Image\ on Windows.
                imageThumbnailsDirctory = Path.Combine(Config.GetExternalTempPath(), "Image") + Path.DirectorySeparatorChar;
                maker = new PhotoMaker(imageThumbnailsDirctory);
                phoneImageDict = new Dictionary<string, PhoneImage>();

                // The folder must exist before OnDataForThumbnail saves JPEG files into it.
                if (!Directory.Exists(imageThumbnailsDirctory))
                {
                    Directory.CreateDirectory(imageThumbnailsDirctory);
                }

                if (phoneSys.GetConnectedStatus() == DeviceConnectionStatus.Connected_Local)
                {
                    // do no thing for local now.
                }
                else
                {
                    phoneSys.GetConnectedStatus();
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Image]", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for replies that come from the connection.
        /// </summary>
        public override void OnDataReceived(byte[] data)
        {
            OnData(data);
        }

        /// <summary>
        /// A receive failure resolves the pending operation for this id with an Error status.
        /// </summary>
        public override void OnDataReceivedError(int messageId)
        {
            OnGlobalError(messageId);
        }

        public override void OnDataSent(int messageId)
        {
            // A sent request waits for its reply.
        }

        public override void OnDataSendError(int messageId)
        {
            // A send failure is reported the same way as a receive failure.
            OnGlobalError(messageId);
        }

        public override void Refresh()
        {
            // A fresh dictionary makes the next list reply treat every row as new, so every tagged
            // image is queued again for a thumbnail.
            phoneImageDict = new Dictionary<string, PhoneImage>();
        }

        /// <summary>
        /// Removes operationID from the pending list and raises the event only when that leaves the
        /// list empty. An id that isn't in the list does nothing. Example: edits 7 and 8 are
        /// pending. The reply to 7 leaves [8] and raises nothing. The reply to 8 empties the list,
        /// and editDataCompleted fires carrying only that reply's code and status.
        /// </summary>
        private void CompletedOperation(ref List<int> identification, int operationID, FileTransferStatusCode code, string status, List<PhoneImage> imageList, EventHandler<PhoneImageQueryEventArgs> queryEvent, EventHandler<PhoneImageStatusEventArgs> normalEvent)
        {
            bool bIsOK = false;
            lock (identification)
            {
                if (identification != null && identification.Contains(operationID))
                {
                    identification.Remove(operationID);
                    if (identification.Count == 0)
                    {
                        bIsOK = true;
                    }
                }
            }

            if (bIsOK)
            {
                // Query results go through the thumbnail cache's GetCacheList. Failure paths pass
                // a null list.
                if (queryEvent != null)
                {
                    queryEvent(this,
                        new PhoneImageQueryEventArgs()
                        {
                            statusCode = code,
                            statusString = status,
                            imageList = CacheThumbnailSyn.GetInstance().GetCacheList(imageList),
                            thumbnailStatus = ImageThumbnailStatus.Finished
                        });
                }
                if (normalEvent != null)
                {
                    normalEvent(this,
                        new PhoneImageStatusEventArgs()
                        {
                            statusCode = code,
                            statusString = status
                        });
                }
                if (queryEvent == null && normalEvent == null)
                {
                    LogEx.TRACE("[Image]", "DataCompleted function is null");
                }
            }
        }

        /// <summary>
        /// Reports an Error for a failed message. It takes the first matching kind in the order
        /// query, edit, delete, set wallpaper. If no list holds the id, nothing is raised.
        /// </summary>
        private void FilterAndCallBack(int messageId, bool isQuery, bool isEdit, bool isDelete, bool isSetWallpaper)
        {
            if (isQuery)
            {
                CompletedOperation(ref queryMessageID, messageId, FileTransferStatusCode.Error, PCSuitLibary.Properties.ResourceLibary.Image_Query_Failed, null, queryDataCompleted, null);
            }
            else if (isEdit)
            {
                CompletedOperation(ref editMessageID, messageId, FileTransferStatusCode.Error, PCSuitLibary.Properties.ResourceLibary.Image_Edit_Failed, null, null, editDataCompleted);
            }
            else if (isDelete)
            {
                CompletedOperation(ref deleteMessageID, messageId, FileTransferStatusCode.Error, PCSuitLibary.Properties.ResourceLibary.Image_Delete_Failed, null, null, deleteDataCompleted);
            }
            else if (isSetWallpaper)
            {
                CompletedOperation(ref setWallpaperMessageID, messageId, FileTransferStatusCode.Error, PCSuitLibary.Properties.ResourceLibary.Image_Set_Wallpaper_Failed, null, null, setWallpaperCompleted);
            }
        }

        /// <summary>
        /// Checks each pending list under its own lock. A list that hasn't been created yet counts
        /// as no match.
        /// </summary>
        private void FilterByMessageId(int messageId, out bool isQuery, out bool isEdit, out bool isDelete, out bool isSetWallpaper)
        {
            isQuery = false;
            isEdit = false;
            isDelete = false;
            isSetWallpaper = false;

            if (queryMessageID != null)
            {
                lock (queryMessageID)
                {
                    if (queryMessageID.Contains(messageId))
                    {
                        isQuery = true;
                    }
                }
            }
            if (editMessageID != null)
            {
                lock (editMessageID)
                {
                    if (editMessageID.Contains(messageId))
                    {
                        isEdit = true;
                    }
                }
            }
            if (deleteMessageID != null)
            {
                lock (deleteMessageID)
                {
                    if (deleteMessageID.Contains(messageId))
                    {
                        isDelete = true;
                    }
                }
            }
            if (setWallpaperMessageID != null)
            {
                lock (setWallpaperMessageID)
                {
                    if (setWallpaperMessageID.Contains(messageId))
                    {
                        isSetWallpaper = true;
                    }
                }
            }
        }

        private void OnGlobalError(int messageId)
        {
            bool isQuery = false;
            bool isEdit = false;
            bool isDelete = false;
            bool isSetWallpaper = false;

            FilterByMessageId(messageId, out isQuery, out isEdit, out isDelete, out isSetWallpaper);
            FilterAndCallBack(messageId, isQuery, isEdit, isDelete, isSetWallpaper);
        }

        /// <summary>
        /// Decodes a reply into its message id, error flag and table, then routes it. A null table
        /// or an error of -1 is a failure for the matching operation. Otherwise the kind of
        /// operation decides how the table is read. An id found in no list leads to no event.
        /// </summary>
        public void OnData(byte[] data)
        {
            DataTable table = null;
            try
            {
                int messageId;
                int error;
                // Whatever table is decoded here is disposed in the finally block, whichever
                // branch runs.
                TypeConvert.ByteToData(data, out messageId, out error, out table);

                bool isQuery, isEdit, isDelete, isSetWallpaper;
                FilterByMessageId(messageId, out isQuery, out isEdit, out isDelete, out isSetWallpaper);

                if (table == null)
                {
                    string message = messageId.ToString() + ":" + PCSuitLibary.Properties.ResourceLibary.Received_DataTable_Null + "\n";
                    LogEx.WARN("[Image]", "Trace from Model: Null Table Exception: " + message);
                    FilterAndCallBack(messageId, isQuery, isEdit, isDelete, isSetWallpaper);
                }
                else if (error == -1)
                {
                    string message = messageId.ToString() + ": " + PCSuitLibary.Properties.ResourceLibary.Unsuccess_Operation + " \n";
                    LogEx.ERROR("[Image]", "Trace from Model: DataTableHeaderType.Type.Exception: " + message);
                    // On error, row 0 holds the error type in column 0 and the details in column
                    // 1.
                    LogEx.ERROR("[Image]", "DataTable Error Type: " + TypeConvert.BinaryObjectToString(table.Rows[0][0]));
                    LogEx.ERROR("[Image]", "DataTable Error Info: " + TypeConvert.BinaryObjectToString(table.Rows[0][1]));
                    FilterAndCallBack(messageId, isQuery, isEdit, isDelete, isSetWallpaper);
                }
                else
                {
                    if (isQuery == true)
                    {
                        bool bIsGetDataInfo = false;
                        // message starts as null, and C# string += with a null operand yields an
                        // empty string. So a General or Thumbnail reply handled without exception
                        // text leaves message as "" and gives Success. An id with no type entry
                        // leaves message null and gives Error.
                        string message = null;
                        AndroidDataTables.Type type = AndroidDataTables.Type.Exception;
                        lock (messageIDMapDatatableType)
                        {
                            if (messageIDMapDatatableType != null && messageIDMapDatatableType.ContainsKey(messageId))
                            {
                                bIsGetDataInfo = true;
                                type = (AndroidDataTables.Type) messageIDMapDatatableType[messageId];
                            }
                        }

                        if (bIsGetDataInfo)
                        {
                            if (type == AndroidDataTables.Type.General)
                            {
                                message += OnDataForList(table);
                            }
                            else if (type == AndroidDataTables.Type.Thumbnail)
                            {
                                message += OnDataForThumbnail(table);
                            }
                        }

                        // The list handler has already queued the first thumbnail batch and added
                        // its id, so removing this id normally leaves the list non-empty. Example:
                        // list id 10 is pending, OnDataForList sends 11, so the list is [10, 11].
                        // Removing 10 leaves [11] and raises nothing. The reply to 11 sends no
                        // further batch, and removing 11 empties the list and raises Finished.
                        CompletedOperation(ref queryMessageID, messageId, (message == "") ? FileTransferStatusCode.Success : FileTransferStatusCode.Error, message, new List<PhoneImage>(phoneImageDict.Values), queryDataCompleted, null);
                    }
                    else if (isEdit)
                    {
                        CompletedOperation(ref editMessageID, messageId, FileTransferStatusCode.Success, null, null, null, editDataCompleted);
                    }
                    else if (isDelete)
                    {
                        CompletedOperation(ref deleteMessageID, messageId, FileTransferStatusCode.Success, null, null, null, deleteDataCompleted);
                    }
                    else if (isSetWallpaper)
                    {
                        // A non-null first cell gives Success; a null cell gives Failed.
                        string str = TypeConvert.BinaryObjectToString(table.Rows[0][0]);
                        CompletedOperation(ref setWallpaperMessageID, messageId, (str != null) ? FileTransferStatusCode.Success : FileTransferStatusCode.Failed, null, null, null, setWallpaperCompleted);
                    }
                }
            }
            #region Catch Exception
            catch (Exception ex)
            {
                // Exceptions here go to the shared handler only.
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }
            }
            #endregion
            finally
            {
                if(table != null)
                {
                    table.Dispose();
                }
            }           
        }

        /// <summary>
        /// Turns the image list reply into PhoneImage entries and keeps those in a camera or album
        /// folder. It then raises a StillQuerying event with every known image and starts the
        /// thumbnail requests. It returns collected exception text, or null when every row was
        /// read.
        /// </summary>
        private string OnDataForList(DataTable table)
        {
            // if has data, set the data.
            string strException = null;
            // A null or empty table skips everything and returns null. No thumbnail id is added,
            // so the query completes at once with whatever phoneImageDict already holds.
            if (table != null && table.Rows.Count > 0)
            {
                // The stack is rebuilt for every list reply, so only rows from this reply are
                // queued for thumbnails.
                phoneThumbnailStack = new Stack<PhoneImage>();
                try
                {
                    PhotoLog photoLog = new PhotoLog();
                    photoLog.count = table.Rows.Count;
                    // Records the number of returned rows in the user action log.
                    UserActionLog.GetInstance().AddLog(new LogDataItem(photoLog.GetClassName(), Newtonsoft.Json.JsonConvert.SerializeObject(photoLog)), false);

                    // Get the current time in milli
                    double currentMillis = (DateTime.Now - TypeConvert.GetStandardLocalTime()).TotalMilliseconds;

                    for (int i = 0; i < table.Rows.Count; ++i)
                    {
                        PhoneImage item = new PhoneImage();
                        // Column positions read here: 0 id, 1 name, 2 MIME type, 3 size, 4 title,
                        // 5 date taken, 6 description, 7 path, 8 and 9 latitude and longitude, 10
                        // orientation, 11 date added, 12 date modified.
                        item._id = TypeConvert.BinaryObjectToString(table.Rows[i][0]);
                        item.display_name = TypeConvert.BinaryObjectToString(table.Rows[i][1]);
                        item.mime_type = TypeConvert.BinaryObjectToString(table.Rows[i][2]);
                        item.size = TypeConvert.BinaryObjectToString(table.Rows[i][3]);
                        item.title = TypeConvert.BinaryObjectToString(table.Rows[i][4]);

                        item.description = TypeConvert.BinaryObjectToString(table.Rows[i][6]);
                        item.path = TypeConvert.BinaryObjectToString(table.Rows[i][7]);
                        item.latitude = TypeConvert.BinaryObjectToString(table.Rows[i][8]);
                        item.longitude = TypeConvert.BinaryObjectToString(table.Rows[i][9]);
                        item.orientation = TypeConvert.BinaryObjectToString(table.Rows[i][10]);
                        item.date_added = TypeConvert.BinaryObjectToString(table.Rows[i][11]);
                        item.date_modified = TypeConvert.BinaryObjectToString(table.Rows[i][12]);

                        // A date_taken of "0" falls back to date_modified, and then to date_added,
                        // when that value isn't "0".
                        string date_taken = TypeConvert.BinaryObjectToString(table.Rows[i][5]);
                        if (date_taken == "0" && item.date_modified != "0")
                        {
                            date_taken = item.date_modified;
                        }
                        else if (date_taken == "0" && item.date_added != "0")
                        {
                            date_taken = item.date_added;
                        }
                        else
                        {
                            LogEx.TRACE("[Image]", " Name " + item.display_name + "'s time is 0");
                        }

                        // Phone paths are matched with FilterPath. Images outside the camera and
                        // album folders get no tags and are not added.
                        GetTags(item, FilterPath);

                        if (item.tags.Count > 0)
                        {
                            // A date that doesn't parse leaves timestamp at zero, the value
                            // TryParse sets on failure.
                            if (Double.TryParse(date_taken, out item.timestamp))
                            {
                                // currentMillis is the current time in milliseconds measured from
                                // TypeConvert.GetStandardLocalTime, so a later date is capped at
                                // the current value.
                                if (item.timestamp > currentMillis)
                                {
                                    item.timestamp = currentMillis;
                                }
                            }

                            // A known id is replaced and requeued only when its date_modified
                            // changed. This way a query that isn't forced fetches thumbnails only
                            // for new or modified images.
                            if (phoneImageDict.ContainsKey(item._id))
                            {
                                PhoneImage expectedItem = phoneImageDict[item._id];
                                if (expectedItem.date_modified != item.date_modified)
                                {
                                    phoneImageDict[item._id] = item;
                                    phoneThumbnailStack.Push(item);
                                }
                            }
                            else
                            {
                                phoneImageDict[item._id] = item;
                                phoneThumbnailStack.Push(item);
                            }
                        }
                    }
                }
                #region Catch Exception
                catch (Exception ex)
                {
                    if (AdapterParent.mGlobalException != null)
                    {
                        AdapterParent.mGlobalException(ex);
                    }
                    // null += text gives the text, so the return value carries the message and
                    // OnData reports Error.
                    strException += ex.Message;
                }
                #endregion

                {
                    // Raised even after an exception, giving listeners the whole dictionary before
                    // any thumbnails arrive.
                    if (queryDataCompleted != null)
                    {
                        queryDataCompleted(this, new PhoneImageQueryEventArgs()
                        {
                            imageList = new List<PhoneImage>(phoneImageDict.Values),
                            statusCode = FileTransferStatusCode.Success,
                            statusString = null,
                            thumbnailStatus = ImageThumbnailStatus.StillQuerying
                        });
                    }
                }

                // Starts the thumbnail chain. Each thumbnail reply calls this again until the
                // stack holds no uncached image.
                SendThumbnailQueryCmd();
            }
            return strException;
        }

        /// <summary>
        /// Case-insensitive substring test of the phone path against each scope folder. A null or
        /// empty path is never in scope.
        /// </summary>
        private bool FilterPath(string path, string[] scope)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            foreach (var folder in scope)
            {
                if (path.ToLower().Contains(folder.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets item.tags to a camera tag, an album tag or both, using the given scope test. The
        /// album tag carries the user's album path setting. A null item or an empty path returns
        /// without setting tags.
        /// </summary>
        private void GetTags(PhoneImage item, InScopeFunc inScope)
        {
            if (item == null || string.IsNullOrEmpty(item.path))
            {
                return;
            }

            List<PhotoTag> tags = new List<PhotoTag>();

            if (inScope(item.path, MediaFormats.Photo.cameraScanDirectories))
            {
                tags.Add(new PhotoTag() { tag = "camera", name = PCSuitLibary.Properties.ResourceLibary.Camera, data = null });
            }

            if (inScope(item.path, MediaFormats.Photo.albumScanDirectories))
            {
                tags.Add(new PhotoTag() { tag = "album", name = PCSuitLibary.Properties.ResourceLibary.Album, data = UserSettings.GetKeyValue(UserSettings.Type.AlbumPath) });
            }

            item.tags = tags;
        }

        /// <summary>
        /// Lets GetTags use either phone-path matching or local-path matching.
        /// </summary>
        public delegate bool InScopeFunc(string path, string[] scope);

        /// <summary>
        /// Sends one thumbnail request for up to two stacked images whose paths aren't in the
        /// thumbnail cache, and registers its id as a Thumbnail query.
        /// </summary>
        private void SendThumbnailQueryCmd()
        {
            try
            {
                // Unfilled slots stay null. When only one uncached image is left, the second id
                // and path are sent as null.
                string[] imageIdValues = new string[2];
                string[] imagePathValues = new string[2];

                PhoneImage item = null;
                bool hasQueryImage = false;
                if (phoneThumbnailStack != null)
                {
                    // At most two uncached images go into one request. An image whose path is
                    // already cached is popped and skipped without taking a slot, so a request is
                    // sent while any uncached image is left. Example: the stack holds 3 uncached
                    // images, giving requests of 2 and then 1.
                    for (int i = 0; i < 2 && phoneThumbnailStack.Count > 0; ++i)
                    {
                        item = phoneThumbnailStack.Pop();
                        if (!CacheThumbnailSyn.GetInstance().Contains(item.path.Replace('/', '\\')))
                        {
                            imageIdValues[i] = item._id;
                            imagePathValues[i] = item.path;
                            hasQueryImage = true;
                        }
                        else
                        {
                            --i;
                        }
                    }
                }

                #region Send Request
                // Nothing is sent when the stack is empty or every remaining image is cached. That
                // lets the pending query list empty and the query finish.
                if (hasQueryImage)
                {
                    int messageId = -1;
                    byte[] data_cmd = CmdBuilder.BuildGetImageThumbnailCmd(imageIdValues, imagePathValues, ref messageId);
                    if (messageId != -1)
                    {
                        // The id is recorded before sending so that OnData can classify the reply.
                        // If sending fails, the id is withdrawn so it doesn't keep the pending
                        // list from emptying.
                        lock (queryMessageID)
                        {
                            queryMessageID.Add(messageId);
                        }
                        lock (messageIDMapDatatableType)
                        {
                            messageIDMapDatatableType.Add(messageId, AndroidDataTables.Type.Thumbnail);
                        }

                        if (!SendData(data_cmd))
                        {
                            lock (queryMessageID)
                            {
                                queryMessageID.Remove(messageId);
                            }
                            lock (messageIDMapDatatableType)
                            {
                                messageIDMapDatatableType.Remove(messageId);
                            }
                        }
                    }
                }
                #endregion

            }
            #region Catch Exception
            catch (Exception ex)
            {
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }
            }
            #endregion
        }

        /// <summary>
        /// Saves each thumbnail in the reply as a JPEG with a random numeric name in the thumbnail
        /// folder and links it to its known image. It then feeds those images to the thumbnail
        /// cache, raises StillQuerying with them and asks for the next batch. It always returns
        /// null, so OnData reports Success for the batch.
        /// </summary>
        private string OnDataForThumbnail(DataTable table)
        {
            // if has data, set the data.
            try
            {
                List<string> imageIdList = new List<string>();
                if (table != null && table.Rows.Count > 0)
                {
                    Random random = new Random();
                    string imageId = null;
                    PhoneImage item = null;

                    List<PhoneImage> thumbnailImageList = new List<PhoneImage>();
                    for (int i = 0; i < table.Rows.Count; ++i)
                    {
                        // Column 0 is the image id and column 1 holds the encoded image bytes.
                        imageId = TypeConvert.BinaryObjectToString(table.Rows[i][0]);

                        using (Image image = TypeConvert.Bytes2Image(TypeConvert.BinaryObjectToBytes(table.Rows[i][1])))
                        {
                            #region Load image from table
                            if (image != null)
                            {
                                try
                                {
                                    string imagePath = imageThumbnailsDirctory + random.Next() + ".jpg";
                                    image.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);

                                    // A row whose id is no longer in phoneImageDict still gets a
                                    // file saved, but the file is not linked or reported.
                                    if (phoneImageDict.ContainsKey(imageId))
                                    {
                                        item = phoneImageDict[imageId];
                                        item.thumbnail_Path = imagePath;
                                        if (imagePath != null)
                                        {
                                            thumbnailImageList.Add(item);
                                            imageIdList.Add(imageId);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one image is logged and the remaining rows are
                                    // still processed.
                                    LogEx.ERROR("[Image]", ex.Message + ex.StackTrace);
                                }
                            }
                            #endregion
                        }
                    }

                    CacheThumbnailSyn.GetInstance().FeedData(thumbnailImageList);
                }

                if (queryDataCompleted != null)
                {
                    queryDataCompleted(this, new PhoneImageQueryEventArgs()
                    {
                        imageList = CacheThumbnailSyn.GetInstance().GetImagesByIds(imageIdList),
                        statusCode = FileTransferStatusCode.Success,
                        statusString = null,
                        thumbnailStatus = ImageThumbnailStatus.StillQuerying
                    });
                }

                SendThumbnailQueryCmd();
            }
            #region Catch Exception
            catch (Exception ex)
            {
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }
            }
            #endregion
            return null;
        }

        /// <summary>
        /// Sends a set-wallpaper command for path. True means the command was sent, not that it was
        /// applied; the outcome arrives later through SetWallpaperCompleted.
        /// </summary>
        public bool SetWallPaper(string path)
        {
            bool retCode = false;
            int messageId = -1;
            byte[] data_cmd = null;

            data_cmd = CmdBuilder.BuildSetWallpaperCmd(path, ref messageId);
            if (messageId != -1)
            {
                // A new list on each call drops any earlier pending wallpaper id, so only the
                // newest request's reply raises the event.
                setWallpaperMessageID = new List<int>();
                lock (setWallpaperMessageID)
                {
                    setWallpaperMessageID.Add(messageId);
                }

                // send the request.
                if (!SendData(data_cmd))
                {
                    lock (setWallpaperMessageID)
                    {
                        setWallpaperMessageID.Remove(messageId);
                    }
                    retCode = false;
                }
                else
                {
                    retCode = true;
                }

            }
            else
            {
                retCode = false;
            }

            return retCode;
        }

        /// <summary>
        /// Runs the query on a thread-pool thread and returns at once, with results coming through
        /// QueryDataCompleted. Without a forced refresh, known images keep their entries and are
        /// requeued for thumbnails only if they changed.
        /// </summary>
        public void QueryImageList(bool isForceRefresh)
        {
            if (isForceRefresh)
            {
                phoneImageDict = new Dictionary<string, PhoneImage>();
            }

            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadRemoveQueryImageList), null);
        }

        public void QueryImageList()
        {
            // The overload without arguments always forces a refresh.
            QueryImageList(true);
        }
        
        /// <summary>
        /// Chooses a path by connection type. An Android connection sends the list query, local and
        /// Android folder connections scan files, and any other status reports a network error.
        /// </summary>
        private void ThreadRemoveQueryImageList(object state)
        {
            try
            {
                DeviceConnectionStatus status = this.phoneSys.GetConnectedStatus();
                if (status == DeviceConnectionStatus.Connected_Android)
                {
                    // Both tracking structures are replaced for each query. Replies to an earlier
                    // query then match no list, and OnData raises no event for them.
                    queryMessageID = new List<int>();
                    messageIDMapDatatableType = new Hashtable();

                    int messageId = -1;
                    byte[] cmdBytes = SQLBuilder.BuildQueryRawData(AndroidDataTables.ImageList.URI, AndroidDataTables.ImageList.QueryProjection, (string)null, (string[])null, (string)null, AndroidDataTables.ImageList.QueryProjectionTypes, ref messageId);
                    if (messageId != -1)
                    {
                        lock (queryMessageID)
                        {
                            queryMessageID.Add(messageId);
                        }
                        lock (messageIDMapDatatableType)
                        {
                            messageIDMapDatatableType.Add(messageId, AndroidDataTables.Type.General);
                        }

                        if (!SendData(cmdBytes))
                        {
                            lock (queryMessageID)
                            {
                                queryMessageID.Remove(messageId);
                            }
                            lock (messageIDMapDatatableType)
                            {
                                messageIDMapDatatableType.Remove(messageId);
                            }
                        }
                    }
                }
                else if (status == DeviceConnectionStatus.Connected_Local || status == DeviceConnectionStatus.Connected_Android_Floder)
                {
                    LocalConnectionImageList();
                }
                else
                {
                    OnNetwork();
                }
            }
            #region Catch Exception
            catch (Exception ex)
            {
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }

                // On failure the query event gets Error and a null list, with thumbnailStatus left
                // at its default.
                if (queryDataCompleted != null)
                {
                    queryDataCompleted(this, new PhoneImageQueryEventArgs()
                    {
                        statusCode = FileTransferStatusCode.Error,
                        statusString = null,
                        imageList = null
                    });
                }
            }
            #endregion
        }

        /// <summary>
        /// Reports NetowrkError through the query event with Finished. The edit and delete paths
        /// call it as well, so their fallback outcome appears as a query event.
        /// </summary>
        private void OnNetwork()
        {
            if (queryDataCompleted != null)
            {
                queryDataCompleted(this, new PhoneImageQueryEventArgs()
                {
                    statusCode = FileTransferStatusCode.NetowrkError, // for network not available.
                    statusString = null,
                    imageList = null,
                    thumbnailStatus = ImageThumbnailStatus.Finished
                });
            }
        }

        private List<FileInfo> GetLocalFileList()
        {
            // Collects local files that have photo extensions from the current scan folders.
            return LocalDiskConnectionHelper.GetLocalFileList(MediaFormats.Photo.currentScanDirectories, MediaFormats.Photo.extensions);
        }

        /// <summary>
        /// Builds the image list from local files without any device messages. Ids are hashes of
        /// the full path and thumbnails come from PhotoMaker. Listeners get a StillQuerying event
        /// after every second file and a Finished event at the end.
        /// </summary>
        private void LocalConnectionImageList()
        {
            List<FileInfo> list = GetLocalFileList();

            List<PhoneImage> imageList = new List<PhoneImage>();
            if (list != null)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    try
                    {
                        FileInfo finfo = list[i];

                        PhoneImage item = new PhoneImage();
                        // The same path always yields the same id, so a local image keeps its id
                        // across scans.
                        item._id = GetLocalGuid(finfo.FullName);

                        item.path = finfo.FullName;
                        item.display_name = finfo.Name;
                        string title = null;
                        if (finfo.Name != null)
                        {
                            title = finfo.Name;
                            if (finfo.Extension != null)
                            {
                                // Cuts the name at the last occurrence of the extension. Example:
                                // photo.jpg with the extension .jpg gives the title photo.
                                int pos = finfo.Name.LastIndexOf(finfo.Extension);
                                if (pos != -1)
                                {
                                    title = finfo.Name.Substring(0, pos);
                                }
                            }
                        }

                        item.title = title;
                        item.size = finfo.Length.ToString();
                        // Local files use their creation time as the date taken.
                        item.datetaken = finfo.CreationTime;
                        item.timestamp = DateUtil.GetMilliTimeStamp(item.datetaken);

                        // Local paths are matched with FilterPhotoByPath, which maps the phone
                        // scan folders onto the disk.
                        GetTags(item, FilterPhotoByPath);

                        if (item.tags.Count <= 0)
                        {
                            // continue also skips the progress check below, so an untagged file at
                            // an even index raises no progress event.
                            continue;
                        }

                        if (maker != null)
                        {
                            string imagePath = maker.MakePhoto(item.path);
                            item.thumbnail_Path = imagePath;
                        }

                        // Thumbnail_Path is set only when maker exists. An exception in this block
                        // drops the file and moves on to the next one.
                        imageList.Add(item);
                    }
                    #region Catch Exception
                    catch (Exception ex)
                    {
                        if (AdapterParent.mGlobalException != null)
                        {
                            AdapterParent.mGlobalException(ex);
                        }
                    }
                    #endregion

                    // Progress fires at even indexes above zero. Example: five files, i from 0 to
                    // 4, raise StillQuerying after i = 2 and i = 4, then Finished. Every event
                    // passes the same growing list object.
                    if (queryDataCompleted != null && i > 0)
                    {
                        if ((i % 2) == 0)
                        {
                            queryDataCompleted(this, new PhoneImageQueryEventArgs()
                            {
                                statusCode = FileTransferStatusCode.Success,
                                imageList = imageList,
                                statusString = null,
                                thumbnailStatus = ImageThumbnailStatus.StillQuerying
                            });
                        }
                    }
                }
            }

            if (queryDataCompleted != null)
            {
                queryDataCompleted(this, new PhoneImageQueryEventArgs()
                {
                    statusCode = FileTransferStatusCode.Success,
                    imageList = imageList,
                    statusString = null,
                    thumbnailStatus = ImageThumbnailStatus.Finished
                });
            }
        }

        /// <summary>
        /// The local counterpart of FilterPath. It matches phone scan folders against paths on
        /// disk, and a null or empty path is never in scope.
        /// </summary>
        private bool FilterPhotoByPath(string path, string[] scope)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            foreach (var folder in scope)
            {
                // Phone scan folders are mapped onto the local tree by dropping "/sdcard" and
                // turning the slashes into the system's separator. Example: "/sdcard/DCIM/Camera"
                // becomes "\DCIM\Camera" on Windows and is matched case-insensitively anywhere in
                // the local path.
                if (folder.Contains("/sdcard"))
                {
                    string extpart = folder.Replace("/sdcard", "");
                    if (path.ToLower().Contains(extpart.Replace('/', Path.DirectorySeparatorChar).ToLower()))
                    {
                        return true;
                    }
                }
                else
                {
                    // A folder without /sdcard only has its slashes converted before the match.
                    if (path.ToLower().Contains(folder.Replace('/', Path.DirectorySeparatorChar).ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the MD5 of the name's bytes in Encoding.Default as hex text: 16 hash bytes
        /// become 32 lowercase hex characters.
        /// </summary>
        private string GetLocalGuid(string name)
        {
            MD5 md5 = MD5.Create();
            byte[] buffer = md5.ComputeHash(Encoding.Default.GetBytes(name));
            StringBuilder builder = new StringBuilder();
            foreach (byte b in buffer)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Queues the edit on a thread-pool thread. Completion comes through EditDataCompleted.
        /// </summary>
        public void EditImageList(List<PhoneImage> imageList)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundEditImageWork), imageList);
        }

        /// <summary>
        /// Queues the deletion on a thread-pool thread. Completion comes through
        /// DeleteDataCompleted.
        /// </summary>
        public void DeleteImageList(List<PhoneImage> idList)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundDeleteImageWork), idList);
        }

        /// <summary>
        /// On Android, each item with an id becomes its own update message, and the completed event
        /// waits until all of their replies are in. For local and folder connections, each file is
        /// renamed to its display_name and Success is raised at once.
        /// </summary>
        private void BackgroundEditImageWork(object state)
        {
            try
            {
                List<PhoneImage> data = (List<PhoneImage>)state;
                if (data != null)
                {
                    DeviceConnectionStatus status = this.phoneSys.GetConnectedStatus();
                    if (status == DeviceConnectionStatus.Connected_Android)
                    {
                        string uriString;
                        string[] reckeys;
                        byte[] cmdBytes;
                        foreach (PhoneImage item in data)
                        {
                            if (item._id != null)
                            {
                                int messageId = -1;
                                // The update URI addresses one row by appending the item's _id to
                                // the image table URI.
                                uriString = AndroidDataTables.ImageList.URI + "/" + item._id;
                                reckeys = new string[]{item.display_name, item.title, item.path, item.date_modified, item.description};
                                cmdBytes = SQLBuilder.BuildUpdateRawData(uriString, AndroidDataTables.ImageList.InsertUpdateContents, reckeys, (string)null, (string[])null, AndroidDataTables.ImageList.InsertUpdateContentTypes, ref messageId, false);
                                if (messageId != -1)
                                {
                                    if (editMessageID == null)
                                    {
                                        editMessageID = new List<int>();
                                    }
                                    lock (editMessageID)
                                    {
                                        editMessageID.Add(messageId);
                                    }

                                    if (!SendData(cmdBytes))
                                    {
                                        lock (editMessageID)
                                        {
                                            editMessageID.Remove(messageId);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                LogEx.ERROR("[Image]", "Item.id is null!!!");
                            }
                        }
                    }
                    else if (status == DeviceConnectionStatus.Connected_Local || status == DeviceConnectionStatus.Connected_Android_Floder)
                    {
                        if (localDiskModel != null)
                        {
                            foreach (PhoneImage item in data)
                            {
                                // Rename takes the path by reference, so it can replace item.path
                                // with the new location.
                                localDiskModel.Rename(ref item.path, item.display_name);
                            }

                            if (editDataCompleted != null)
                            {
                                editDataCompleted(this, new PhoneImageStatusEventArgs()
                                {
                                    statusCode = FileTransferStatusCode.Success,
                                    statusString = null
                                });
                            }
                        }
                        else
                        {
                            OnNetwork();
                        }
                    }
                    else
                    {
                        OnNetwork();
                    }
                }
            }
            #region Catch Exception
            catch (Exception ex)
            {
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }
                // An exception raises Error on the edit event, even if some messages were already
                // sent.
                if (editDataCompleted != null)
                {
                    editDataCompleted(this, new PhoneImageStatusEventArgs()
                    {
                        statusCode = FileTransferStatusCode.Error,
                        statusString = null
                    });
                }
            }
            #endregion
        }

        /// <summary>
        /// Works like the edit method. On Android each item is removed from phoneImageDict and gets
        /// one delete message. For local and folder connections the files are deleted and Success
        /// is raised.
        /// </summary>
        private void BackgroundDeleteImageWork(object state)
        {
            try
            {
                List<PhoneImage> data = (List<PhoneImage>)state;
                if (data != null)
                {
                    DeviceConnectionStatus status = this.phoneSys.GetConnectedStatus();
                    if (status == DeviceConnectionStatus.Connected_Android)
                    {
                        string uriString;
                        byte[] cmdBytes;
                        foreach (PhoneImage item in data)
                        {
                            if (item._id != null)
                            {
                                // The entry is removed before the message is sent, so query
                                // results stop listing it right away.
                                if (phoneImageDict.ContainsKey(item._id))
                                {
                                    phoneImageDict.Remove(item._id);
                                }
                                int messageId = -1;
                                // The delete URI addresses one row by appending the item's _id to
                                // the image table URI.
                                uriString = AndroidDataTables.ImageList.URI + "/" + item._id;
                                cmdBytes = SQLBuilder.BuildDeleteRawData(uriString, (string)null, (string[])null, ref messageId);
                                if (messageId != -1)
                                {
                                    if (deleteMessageID == null)
                                    {
                                        deleteMessageID = new List<int>();
                                    }
                                    lock (deleteMessageID)
                                    {
                                        deleteMessageID.Add(messageId);
                                    }
                                }
                                if (!SendData(cmdBytes))
                                {
                                    lock (deleteMessageID)
                                    {
                                        deleteMessageID.Remove(messageId);
                                    }
                                }
                            }
                            else
                            {
                                LogEx.ERROR("[Image]", "Item.id is null!!!");
                            }
                        }
                    }
                    else if (status == DeviceConnectionStatus.Connected_Local || status == DeviceConnectionStatus.Connected_Android_Floder)
                    {
                        if (localDiskModel != null)
                        {
                            foreach (PhoneImage item in data)
                            {
                                // Null items and items with a null path are skipped.
                                if (item != null && item.path != null)
                                {
                                    FileUtil.SafeFileDelete(item.path);
                                }
                            }

                            if (deleteDataCompleted != null)
                            {
                                deleteDataCompleted(this, new PhoneImageStatusEventArgs()
                                {
                                    statusCode = FileTransferStatusCode.Success,
                                    statusString = null
                                });
                            }
                        }
                        else
                        {
                            OnNetwork();
                        }
                    }
                    else
                    {
                        OnNetwork();
                    }
                }
            }
            #region Catch Exception
            catch (Exception ex)
            {
                if (AdapterParent.mGlobalException != null)
                {
                    AdapterParent.mGlobalException(ex);
                }
                if (deleteDataCompleted != null)
                {
                    deleteDataCompleted(this, new PhoneImageStatusEventArgs()
                    {
                        statusCode = FileTransferStatusCode.Error,
                        statusString = null
                    });
                }
            }
            #endregion
        }
        #endregion
    }
}
