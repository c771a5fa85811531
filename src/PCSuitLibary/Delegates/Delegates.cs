/*
 * Declares the callback delegates that hand back results, progress and errors, plus the status
 * enums some of them carry. Several callbacks pass an error string alongside their data. The
 * contacts and SMS query callbacks also pass a status, so one callback type can report partial,
 * finished or failed work.
 */
using System;
using System.Collections.Generic;

using CoreUtils.Consts;
using PCSuitLibary.DataStruct;

namespace PCSuitLibary.Delegates
{
    public delegate void BasicCallback(string errorMessage);

    public delegate void BatcheDeleteSMSCallBack(bool isCancel, string errorCode);

    /// <summary>
    /// Carried by GetContactsCallback to tell whether the query behind the passed lists was still
    /// running or had finished; NotSet is the default 0.
    /// </summary>
    public enum CacheStatus
    {
        NotSet = 0,
        Querying = 1,
        QueryFinished = 2,
    }

    public delegate void ContactProgressCallback(TasksData progress);

    public delegate void EditGroupMemberCallback(ImportStatus status, string errorMessage, List<Contact.GroupMember> restList);

    public delegate void ExportCallback(ExportStatus status, string errorString);

    public enum ExportStatus
    {
        Success = 0,
        Error = 1,
        Invalid = 2,
    }

    public delegate void GetAppListCallback(string errorMessage, AppManInfo appList);

    public delegate void GetContactInfoCallback(string errorMessage, Contact contactInfo);

    public delegate void GetContactsCallback(string errorMessage, List<Contact> contacts, List<Group> groups, List<ContactAccount> accounts, CacheStatus queryStatus);

    public delegate void GetGroupsCallback(string errorMessage, List<Group> groups);

    public delegate void GetSMSCallback(string errorMessage, List<SMS> smsList, QuerySmsState state);

    public delegate void GetTablesDelegate(List<DataTableWithStatus> contacts);

    public delegate void GlobalExceptionCallback(System.Exception exception);

    public delegate void ImportCallback(ImportStatus status, string errorString);

    /// <summary>
    /// Unlike ExportStatus, this adds Canceled, so Invalid is 3 here but 2 there; don't compare the
    /// two enums by number.
    /// </summary>
    public enum ImportStatus
    {
        Success = 0,
        Error = 1,
        Canceled = 2,
        Invalid = 3,
    }

    public delegate void InsertContactCallback(string errorMessage, string newPersonID);

    public delegate void InsertMultiContactCallback(string errorMessage, List<string> newPersonIDs);

    public delegate void LoadAppViewHandle(bool isSwitch);

    public delegate void LoadViewHandle();

    public delegate void LoadWelcomeViewHandle(int component);

    public delegate void MoveContactListCallback(string errorMessage, List<Contact> movedContact);

    public delegate void NormalSMSCallBack(string errorCode);

    public delegate void NormalSystemNotificationCallBack(SystemNotification message);

    public delegate void ProgressCallBack(string message, int percentage);

    /// <summary>
    /// Status passed with GetSMSCallback; FirstPartReady lets a call report part of the list before
    /// AllReady. AllReady is 0, so default(QuerySmsState) reads as AllReady, while NotSet is 3.
    /// </summary>
    public enum QuerySmsState
    {
        AllReady = 0,
        FirstPartReady = 1,
        StillQuerying = 2,
        NotSet = 3,
    }

    public delegate void SMSProgressCallback(TasksData progress);

    public delegate void SendSMSCallBack(SMS sentSMS, string errorCode);

    public delegate void SystemInfoCallback(DeviceSystemInfo info);

    public delegate void UninstallSysAppCallback(UninstallSysAppInfo appUninstallState);

    public delegate void UpdateContactCallback(string errorMessage, Contact updatedContact);
}
