/*
 * Reports whether uninstall permission exists, plus one bool per string key in
 * appUninstallStateList.
 */
using System.Collections.Generic;

namespace PCSuitLibary.Delegates
{
    public class UninstallSysAppInfo {
        public bool hasPermission;
        public Dictionary<string, bool> appUninstallStateList;
    }
}
