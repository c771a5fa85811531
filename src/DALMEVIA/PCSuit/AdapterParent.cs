/*
 * Base class for adapters that exchange byte commands with a connected phone and pick Android
 * table types by the phone's API level. Subclasses send through SendData, which hands the shared
 * connection service a callback bound to this instance. The service reports back through
 * DataTransferStatusCallbak, which reads a message id from the front of the payload and routes to
 * one of the four abstract handlers. The API level and the apiValue derived from it are static, so
 * SetAPILevel changes the behaviour of every adapter at once, and every table getter reads that
 * shared level. CancelNetworkTask stops the connection service for this callback and then runs the
 * subclass hook; the finalizer calls it as well.
 */
using CoreUtils.Consts;
using CoreUtils.Consts.AndroidDataTables;
using CoreUtils.Consts.AndroidOS;
using CoreUtils.Network.TCP;
using System;
using DALMEVIA.PCSuit.Network.ConnectionService;
using Type = CoreUtils.Consts.AndroidDataTables.Type;

namespace DALMEVIA.PCSuit
{
    public abstract class AdapterParent
    {
        /// <summary>
        /// Command building instance
        /// </summary>
        private CoreUtils.Network.ConnectionService.ICmdDataTableBuildService mCmdBuilder;

        /// <summary>
        /// SQL building instance
        /// </summary>
        private CoreUtils.Network.ConnectionService.ISQLDataTableBuildService mSQLBuilder;

        /// <summary>
        /// Global callack to show user an exception has happed.
        /// </summary>
        protected static PCSuitLibary.Delegates.GlobalExceptionCallback mGlobalException = null;

        /// <summary>
        /// Android system API revel
        /// </summary>
        protected static APILevel apiLevel = APILevel.unknown;

        /// <summary>
        /// API value of uri needed by update, delete, insert 
        /// </summary>
        protected static int apiValue = 5;

        #region interface

        public abstract void OnDataReceived(byte[] data);

        public abstract void OnDataReceivedError(int messageId);

        public abstract void OnDataSent(int messageId);

        public abstract void OnDataSendError(int messageId);

        public abstract void Refresh();

        #endregion

        /// <summary>
        /// Finalizers run on the garbage collector's thread at an unpredictable time, so this stop
        /// and cancellation can happen well after the adapter is dropped and can reach whichever
        /// connection the manager holds then.
        /// </summary>
        ~AdapterParent()
        {
            CancelNetworkTask();
        }

        /// <summary>
        /// Command build instance
        /// </summary>
        public CoreUtils.Network.ConnectionService.ICmdDataTableBuildService CmdBuilder
        {
            get
            {
                // Fetched lazily from the ConnectionMgr singleton and kept for the life of this
                // adapter; if the manager returns null, the next read tries again.
                if (mCmdBuilder == null)
                {
                    mCmdBuilder = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetCmdBuildService();
                }

                return mCmdBuilder;
            }
        }

        /// <summary>
        /// Data building instance
        /// </summary>
        public CoreUtils.Network.ConnectionService.ISQLDataTableBuildService SQLBuilder
        {
            get
            {
                if (mSQLBuilder == null)
                {
                    // Same lazy pattern as CmdBuilder: the first non-null service is cached per
                    // instance.
                    mSQLBuilder = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetSQLBuildService();
                }

                return mSQLBuilder;
            }
        }


        /// <summary>
        /// Set callback to show exception info which was thrown in PCSuitLibary.
        /// </summary>
        /// <param name="callback"></param>
        public static void SetGlobalExceptionCallback(PCSuitLibary.Delegates.GlobalExceptionCallback callback)
        {
            mGlobalException = callback;
        }

        /// <summary>
        /// Send and receive network data's callback.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="data"></param>
        public virtual void DataTransferStatusCallbak(CoreUtils.Network.TCP.IConnectionService.DataTransferStatus status, System.Byte[] data)
        {
            // -1 stays as the id when conversion throws, so the error handlers receive -1 for a
            // payload that could not be read.
            int messageId = -1;
            try
            {
                // The message id is the int stored at offset 0 of the payload.
                messageId = CoreUtils.Common.TypeConvert.Bytes2Int(data, 0);
            }
            catch (Exception e)
            {
                LogEx.ERROR("[General]", e.Message + e.StackTrace);
            }

            // ReceiveSuccess passes the whole payload, id bytes included, so the subclass parses
            // it itself; the other statuses pass only the id. Any status not listed here is
            // ignored.
            switch (status)
            {
                case IConnectionService.DataTransferStatus.ReceiveSuccess:
                    OnDataReceived(data);
                    break;
                case IConnectionService.DataTransferStatus.ReceiveError:
                    OnDataReceivedError(messageId);
                    break;
                case IConnectionService.DataTransferStatus.SendSuccess:
                    OnDataSent(messageId);
                    break;
                case IConnectionService.DataTransferStatus.SendError:
                    OnDataSendError(messageId);
                    break;
            }
        }


        /// <summary>
        /// Cancell network task when won't parse received data.
        /// Cancell all data sent task.
        /// </summary>
        public void CancelNetworkTask()
        {
            // The service is looked up on every call instead of being cached, so cancellation acts
            // on the connection the manager holds now.
            CoreUtils.Network.TCP.IConnectionService connectionservice = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetConnectionService();
            if (connectionservice != null)
            {
                // The delegate wraps this instance's DataTransferStatusCallbak, the same target
                // that SendData registers.
                connectionservice.Stop(new CoreUtils.Network.TCP.IConnectionService.DataTransferStatusCallbak(DataTransferStatusCallbak));
            }

            // Runs even when there is no connection service, so the subclass cleanup always
            // happens.
            DoNetworkTaskCancellation();
        }


        /// <summary>
        /// Do some adapter releated things.
        /// </summary>
        public virtual void DoNetworkTaskCancellation()
        {

        }

        /// <summary>
        /// Send data to DALMEVIA Suit phone
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual bool SendData(byte[] data)
        {
            // Returns false when no service exists; otherwise returns the service's result.
            // Replies arrive later and asynchronously through DataTransferStatusCallbak.
            CoreUtils.Network.TCP.IConnectionService connectionService = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetConnectionService();
            if (connectionService != null)
            {
                return connectionService.SendData(data, new IConnectionService.DataTransferStatusCallbak(DataTransferStatusCallbak));
            }

            return false;
        }



        /// <summary>
        /// Set Android OS API level for each request
        /// </summary>
        /// <param name="level"></param>
        public static void SetAPILevel(APILevel level)
        {
            apiLevel = level;
            // apiValue is recomputed straight away so both static fields agree for every adapter.
            SetApiValue();
        }

        /// <summary>
        /// 2.1 and 2.2 the value is 5
        /// </summary>
        protected static void SetApiValue()
        {
            // Example: Level_2_2 gives 6 and Level_4_0 gives 11. unknown and the levels below 1.6
            // break without assigning, so apiValue keeps its previous value (5 at startup); only
            // an enum value not listed falls to the default of 5.
            switch (apiLevel)
            {
                case APILevel.unknown:
                    break;
                case APILevel.Level_1:
                    break;
                case APILevel.Level_1_1:
                    break;
                case APILevel.Level_1_5:
                    break;
                case APILevel.Level_1_6:      //donut
                    apiValue = 3;
                    break;
                case APILevel.Level_2:
                    apiValue = 4;
                    break;
                case APILevel.Level_2_1:
                    apiValue = 5;
                    break;
                case APILevel.Level_2_2:
                    apiValue = 6;
                    break;
                case APILevel.Level_2_3:
                    apiValue = 7;
                    break;
                case APILevel.Level_3_0:
                    apiValue = 8;
                    break;
                case APILevel.Level_3_1:
                    apiValue = 9;
                    break;
                case APILevel.Level_3_2:
                    apiValue = 10;
                    break;
                case APILevel.Level_4_0:
                    apiValue = 11;
                    break;
                default:
                    apiValue = 5;
                    break;
            }
        }



        internal static int GetApiValue()
        {
            return apiValue;
        }

        internal static APILevel GetApiLevel()
        {
            return apiLevel;
        }




        /// <summary>
        /// Group name table name
        /// </summary>
        /// <returns></returns>
        protected Type GetGroupTable()
        {
            // Level_1_6 and Level_2 use the older per-kind contact tables. Every other level,
            // including unknown and Level_1, selects the newer table; the getters below all use
            // this same split.
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.Group;

                default:
                    return Type.Groups;
            }
        }


        /// <summary>
        /// Person name table name
        /// </summary>
        /// <returns></returns>
        protected Type GetPersonTable()
        {
            // Old levels keep people in the People table; all others use RawContacts.
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.People;

                default:
                    return Type.RawContacts;
            }
        }


        protected String GetPersonMineType()
        {
            // Returns a content URI string for the old levels and a MIME item type string for all
            // others, using the same level split as the table getters.
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return "content://contacts/people";

                default:
                    return "vnd.android.cursor.item/raw_contact";
            }
        }


        /// <summary>
        /// Organization name table name
        /// </summary>
        /// <returns></returns>
        protected Type GetCompanyTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.Organization;

                default:
                    // On newer levels, organizations, contact methods, group members, phones,
                    // photos, notes and names all map to the shared Data table, so the table type
                    // alone does not tell these row kinds apart.
                    return Type.Data;
            }
        }


        /// <summary>
        /// Contact methods table name
        /// </summary>
        /// <returns></returns>
        protected Type GetContactMethodsTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.ContactMethods;

                default:
                    return Type.Data;
            }
        }

        /// <summary>
        /// Group member name table name
        /// </summary>
        /// <returns></returns>
        protected Type GetGroupMemberTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.GroupMembership;

                default:
                    return Type.Data;
            }
        }


        /// <summary>
        /// Phone table name
        /// </summary>
        /// <returns></returns>
        protected Type GetPhoneTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.Phones;

                default:
                    return Type.Data;
            }
        }


        /// <summary>
        /// Person's photo table name
        /// </summary>
        /// <returns></returns>
        protected Type GetPhotoTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.PhotosMime;

                default:
                    return Type.Data;
            }
        }


        /// <summary>
        /// Person's not table name
        /// </summary>
        /// <returns></returns>
        protected Type GetNotesTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    // On old levels, notes live in the People table, the same table that
                    // GetPersonTable and GetNameTable return.
                    return Type.People;

                default:
                    return Type.Data;
            }
        }


        /// <summary>
        /// Name Data's content
        /// </summary>
        /// <returns></returns>
        protected Type GetNameTable()
        {
            switch (apiLevel)
            {
                case APILevel.Level_1_6:
                case APILevel.Level_2:
                    return Type.People;

                default:
                    return Type.Data;
            }
        }


    }
}
