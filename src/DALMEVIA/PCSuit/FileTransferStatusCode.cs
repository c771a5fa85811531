namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Signed result code of a file transfer. Zero is success and every failure is negative.
    /// </summary>
    public enum FileTransferStatusCode
    {
        /// <summary>
        /// 本次任务成功完成。
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// the transfer was not successful
        /// </summary>
        UNSUCCESS = -1,

        /// <summary>
        /// data transfer is canceled by user. the operation can be retried
        /// </summary>
        USERSTOP = -11,

        /// <summary>
        /// sd card not present
        /// </summary>
        SD_NOTPRESENT = -10,

        /// <summary>
        /// can't open remote file to pull
        /// </summary>
        PULL_ERROR_OPEN = -101,

        /// <summary>
        /// local file create error
        /// </summary>
        PULL_ERROR_CREATE = -102,

        /// <summary>
        /// exception while reading from remote or writing into local file
        /// </summary>
        PULL_ERROR_EXCEPT = -103,

        /// <summary>
        /// unknown error while reading from remote or writing into local file
        /// </summary>
        PULL_ERROR_UNKNOWN = -104,

        /// <summary>
        /// remote file open error
        /// </summary>
        PUSH_ERROR_OPEN = -102,

        /// <summary>
        /// can't write to remote file
        /// </summary>
        PUSH_ERROR_WRITE = -103,

        /// <summary>
        /// exception while reading from local or writing into remote file
        /// </summary>
        PUSH_ERROR_EXCEPT = -104,

        /// <summary>
        /// local file not exists to push
        /// </summary>
        PUSH_ERROR_SOURSE_NOT_EXIST = -106,

        /// <summary>
        /// local and remote resource is the same
        /// </summary>
        PUSH_ERROR_SAME_FILE = -107,

        /// <summary>
        /// remote file exists
        /// </summary>
        PUSH_ERROR_EXIST = -108,

        /// <summary>
        /// timeout
        /// </summary>
        PUSH_ERROR_TIMEOUT = -109,

        /// <summary>
        /// connection abort.
        /// </summary>
        PUSH_ERROR_DISCONNECT = -110,

        /// <summary>
        /// unknown error occured in pc module
        ///</summary>
        ERROR_UNKNOWN = -100,

        /// <summary>
        /// network error
        /// </summary>
        ERROR_NETWORK = -105,

        /// <summary>
        /// no enough memory to alloc buffer
        /// </summary>
        ADD_TASK_NO_ENOUGH_MEMORY = -201,

        /// <summary>
        /// invalid argument
        /// </summary>
        INVALID = -200,

        // The names ImageListHandleAdapter reports with.
        Success = SUCCESS,
        Error = ERROR_UNKNOWN,
        Failed = UNSUCCESS,
        NetowrkError = ERROR_NETWORK,
    }
}
