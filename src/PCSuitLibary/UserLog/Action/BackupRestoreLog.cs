/*
 * Tags one backup or restore action with its kind from the nested Type enum. The constructor
 * requires a kind, so NotSet appears only if it is passed explicitly.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class BackupRestoreLog:UserLogBase
    {
        public enum Type
        {
            NotSet,
            Backup,
            Restore,
            Backup_Settings,
            Restore_Settings
        }
        public Type type;
        public BackupRestoreLog(Type type)
        {
            this.type = type;
        }
        public override string GetClassName()
        {
            return "backuprestore";
        }
    }
}
