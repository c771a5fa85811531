/*
 * Wraps the adb.exe that sits beside the application in one process-wide instance that lists
 * attached Android devices, picks one as the work device, and installs, removes, copies and starts
 * packages on it. Every operation goes through Execute, which adds "-s <work device>" when asked,
 * runs adb with a timeout and returns its standard output, falling back to its error output when
 * the former is empty, or null on failure. GetDevicesStatus refreshes three shared device lists
 * from "adb devices", and SetWorkDevice, Push, Pull and the state queries depend on that refresh.
 * A work device must be set before any device-bound call, or that call returns null or false. The
 * install methods raise the shared timeout for their own call and restore it afterward.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using DALMEVIA.PCSuit;
using System.Resources;

namespace DALMEVIA.PCSuit
{
    public sealed class AdbService
    {
        /// <summary>
        /// Result of a device scan; an online handset outranks any online emulator, and
        /// ALL_DEVICES_OFFLINE is returned only when at least one device is listed but none of them
        /// is online.
        /// </summary>
        internal enum ADB_STATUS
        {
            HANDSET_ONLINE,
            EMULATOR_ONLINE,
            NO_DEVICES,
            ALL_DEVICES_OFFLINE,
        }

        /// <summary>
        /// Returned by IsUpdateNeeded, which yields only NOT_INSTALLED, NOT_LATEST and LATEST.
        /// </summary>
        internal enum APK_STATE
        {
            NOT_INSTALLED,
            NOT_LATEST,
            LATEST,
            NO_DEVICE
        }
        /// <summary>
        /// Outcome of InstallNoOverWrite; ALREADY_EXISTS is reported apart from FAIL and leaves
        /// Error unchanged, and NOFILE means the local file was missing so adb was never run.
        /// </summary>
        internal enum INSTALL_STATE
        {
            ALREADY_EXISTS,
            SUCCESS,
            NOFILE,
            FAIL
        }
        //port for netconnection
        const int WORK_PORT = 10101;

        /// <summary>
        /// Serial that every device-bound command targets through "-s"; while it is null, Execute
        /// returns null for those commands. It is assigned only inside SetWorkDevice, and always to
        /// a name spelled exactly as adb listed it.
        /// </summary>
        string mWorkDevice = null;
        /// <summary>
        /// Every online or offline device from the last scan; GetDevicesStatus clears and refills
        /// it each time, so a reference returned by GetAvailableDevices sees new contents after the
        /// next scan.
        /// </summary>
        readonly List<Device> availableDevices = new List<Device>();

        //the installation errors reported to the user
        readonly string[] errors = { "INSTALL_FAILED_ALREADY_EXISTS",
                                 "INSTALL_FAILED_INVALID_APK",
                                 "INSTALL_FAILED_INVALID_URI",
                                 "INSTALL_FAILED_INSUFFICIENT_STORAGE",
                                 "INSTALL_FAILED_DUPLICATE_PACKAGE",
                                 "INSTALL_FAILED_NO_SHARED_USER",
                                 "INSTALL_FAILED_UPDATE_INCOMPATIBLE",
                                 "INSTALL_FAILED_SHARED_USER_INCOMPATIBLE",
                                 "INSTALL_FAILED_MISSING_SHARED_LIBRARY",
                                 "INSTALL_FAILED_REPLACE_COULDNT_DELETE",
                                 "INSTALL_FAILED_DEXOPT",
                                 "INSTALL_FAILED_OLDER_SDK",
                                 "INSTALL_FAILED_CONFLICTING_PROVIDER",
                                 "INSTALL_FAILED_NEWER_SDK",
                                 "INSTALL_FAILED_TEST_ONLY",
                                 "INSTALL_FAILED_CPU_ABI_INCOMPATIBLE",
                                 "INSTALL_FAILED_MISSING_FEATURE",
                                 "INSTALL_PARSE_FAILED_NOT_APK",
                                 "INSTALL_PARSE_FAILED_BAD_MANIFEST",
                                 "INSTALL_PARSE_FAILED_UNEXPECTED_EXCEPTION",
                                 "INSTALL_PARSE_FAILED_NO_CERTIFICATES",
                                 "INSTALL_PARSE_FAILED_INCONSISTENT_CERTIFICATES",
                                 "INSTALL_PARSE_FAILED_CERTIFICATE_ENCODING",
                                 "INSTALL_PARSE_FAILED_BAD_PACKAGE_NAME",
                                 "INSTALL_PARSE_FAILED_BAD_SHARED_USER_ID",
                                 "INSTALL_PARSE_FAILED_MANIFEST_MALFORMED",
                                 "INSTALL_PARSE_FAILED_MANIFEST_EMPTY"
		};

        /// <summary>
        /// Online and offline subsets of availableDevices holding the same Device objects;
        /// GetDevicesStatus uses them to choose its result.
        /// </summary>
        readonly List<Device> mOfflineDevices = new List<Device>();
        readonly List<Device> mOnLineDevices = new List<Device>();

        /// <summary>
        /// Milliseconds Execute waits for adb to exit. Install, InstallNoOverWrite and UnInstall
        /// set it to 60000 and their finally blocks set it back to 20000, so any other call made
        /// meanwhile on this shared instance also gets the longer wait.
        /// </summary>
        int mDefaultTimeout= 20000;
        public enum DEVICE_TYPE
        {
            HANDSET,
            EMULATOR,
            UNKNOWN
        }
        /// <summary>
        /// One row of "adb devices" output: name is the serial with the state text removed, and
        /// type is EMULATOR when the serial contains "emulator", HANDSET otherwise.
        /// </summary>
        public class Device
        {
            public enum STATE
            {
                ONLINE,
                OFFLINE,
                UNKNOWED,
                NOTSET
            }
            public String name;
            /// <summary>
            /// NOTSET and UNKNOWN remain only until GetDevicesStatus fills in a parsed row; every
            /// listed device ends with ONLINE or OFFLINE and HANDSET or EMULATOR.
            /// </summary>
            public STATE state=STATE.NOTSET;
            public DEVICE_TYPE type = DEVICE_TYPE.UNKNOWN;
        };

        //the singlton
        private static readonly AdbService instance = new AdbService();

        /// <summary>
        /// The private constructor plus the static readonly field make Instance the only object, so
        /// the device lists, work device, timeout and Error are shared by all callers.
        /// </summary>
        private AdbService() { }

        /// <summary>
        /// User-facing message from the last failed install, looked up in resources by the adb
        /// error code, or "Time out" when adb did not exit in time; successful calls do not clear
        /// it.
        /// </summary>
        public string Error { get; private set; }

        internal static AdbService Instance
        {
            get
            {
                return instance;
            }
        }

        //To forward a port from PC to handset
        private bool Forward(int port)
        {
            // Binds the same port number on both sides, e.g. WORK_PORT gives "forward tcp:10101
            // tcp:10101", and Execute then prefixes the work device.
            String cmd = "forward tcp:" + port + " tcp:" + port;

            String ret = Execute(cmd,true);
            // Null covers a missing work device as well as any failure caught inside Execute.
            if (ret == null)
                return false;

            //this is an error caused by handset's adb, normal in this case, should be friendly with users.
            if (ret.Contains("error: device not found"))
            {
                LogEx.TRACE("[ADB]", ret[1] + "");
                // A missing device is raised as DeviceOffLine instead of returning false, so the
                // caller has to catch it; StartUp does this with its general catch.
                throw new DeviceOffLine();
            }
            else if (ret.Contains("error: can not bind socket"))
            {
                LogEx.TRACE("[ADB]", "error: the forwarded failed because of adb error");
                return false;
            }

            // Any other output, including an empty one, counts as a successful forward.
            return true;
        }

        internal bool RestartAdb()
        {
            // Neither command is device-prefixed, so this works with no work device; their output
            // is ignored and true is returned whenever Execute does not throw.
            Execute("kill-server", false);
            Execute("start-server", false);
            return true;
        }

        public void KillADBs()
        {
            // Matches by process name only, so every running adb process is ended whichever
            // program started it; Process.Kill can throw if a process has already exited or cannot
            // be accessed.
            Process[] processes = Process.GetProcesses();

            foreach (Process pro in processes)
            {
                if (pro.ProcessName == "adb")
                {
                    pro.Kill();
                }
            }
        }
        

        internal APK_STATE IsUpdateNeeded(String pkg,Int64 len,DateTime d)
        {
	        // Compares only the byte size in the device's directory listing with len, e.g. a line
	        // "-rw-r--r-- system system 12345 ..." with len 12345 gives LATEST. The exact file
	        // name is tried first, then pkg followed by any suffix; a null from Shell counts as
	        // not found.
	        String ret= Shell("ls -l  /data/app/"+pkg+".apk");

            if (ret == null || ret.Contains("No such file or directory"))
            {
                LogEx.TRACE("[ADB]", "the daemon apk is not found in the handset, so the new apk will be installed");
                ret = Shell("ls -l  /data/app/" + pkg + "*.apk");

                if (ret == null || ret.Contains("No such file or directory"))
                    return APK_STATE.NOT_INSTALLED;
            }

            

            // The third whitespace-separated field must be digits; Match takes the first place in
            // the output where this fits, so when the wildcard lists several files the first one
            // decides, and no match at all yields NOT_LATEST.
            Regex sizeRegex = new Regex(@"\w+\s+\w+\s+(\d+)\s+.*");
            Match m = sizeRegex.Match(ret);
            if (m.Success)
            {
                Int64 size = Convert.ToInt64(m.Groups[1].Value);
                if (len == size)
                {
                    return APK_STATE.LATEST;
                }
            }

            return APK_STATE.NOT_LATEST;
        }

        
        
        internal  string Shell(String cmd)
        {
            // Runs on the work device; null comes back when no work device is set or adb failed,
            // and the catches restart the adb server before returning null.
            cmd = "shell " + cmd;
            try
            {
                return Execute(cmd, true);
            }
            catch (ADBProblem ex)
            {
                RestartAdb();
                return null;
            }
            catch (ADBTimeOut ex)
            {
                RestartAdb();
                return null;
            }
        }

        internal bool Install(String pkg)
        {
            // The local file is checked first so adb is never run on a missing path; this false
            // return leaves Error unchanged.
            if (!File.Exists(pkg))
            {
                LogEx.TRACE("[ADB]", "the file: " + pkg + " can not be found");
                return false;
            }

            string ret=null;
            try
            {
                // -r reinstalls over an existing package; the path is quoted so a path with spaces
                // stays one argument.
                String cmd ="install -r \"" + pkg + "\"";

                // Installing can outlast the default wait, so the limit is raised here, and
                // finally restores it on every exit path, including the early returns and
                // exceptions.
                mDefaultTimeout = 60000;

                ret = Execute(cmd, true);
                if (ret == null)
                    return false;

                // adb reports success only by the word Success in its output; any other text is
                // treated as a failure.
                if (ret.Contains("Success"))
                {
                    LogEx.TRACE("[ADB]", "installed "+pkg+" successfully");
                    return true;
                }


                //update the error info for user
                bool update = false;

                // The first code in the errors array that appears in the output is used as the
                // resource key for the message, e.g. output containing INSTALL_FAILED_OLDER_SDK
                // reads the resource of that name; output matching none gets the generic
                // unknown-error text.
                foreach (String err in errors)
                {
                    if (ret.Contains(err))
                    {
                        Error = Properties.ResourceCommunication.ResourceManager.GetString(err);
                        update = true;
                        break;
                    }
                }

                if (!update)
                {
                    Error = Properties.ResourceCommunication.INSTALL_FAILED_UNKOWNED_ERROR;
                }

                LogEx.TRACE("[ADB]", "installation failed: " + ret);
                
            }
            catch (Exception ex)
            {
                // Exceptions raised before Execute's own try, such as a missing adb.exe, arrive
                // here and are only logged, leaving Error as it was.
                LogEx.TRACE("[ADB]", "installation failed: " + ex.Message);
            }
            finally
            {
                mDefaultTimeout = 20000;
            }

            return false;
        }

        internal INSTALL_STATE InstallNoOverWrite(string pkg)
        {
            if (!File.Exists(pkg))
            {
                LogEx.TRACE("[ADB]", "the file: " + pkg + " can not be found");
                return INSTALL_STATE.NOFILE;
            }

            string ret = null;
            try
            {
                // Without -r an existing package is refused; that case returns ALREADY_EXISTS
                // before the error mapping, so Error is not updated for it.
                String cmd = "install \"" + pkg + "\"";

                mDefaultTimeout = 60000;

                ret = Execute(cmd, true);
                if (ret == null)
                    return INSTALL_STATE.FAIL;

                if (ret.Contains("Success"))
                {
                    LogEx.TRACE("[ADB]", "installed " + pkg + " successfully");
                    return INSTALL_STATE.SUCCESS;
                }
                else if (ret.Contains("INSTALL_FAILED_ALREADY_EXISTS"))
                {
                    return INSTALL_STATE.ALREADY_EXISTS;
                }


                //update the error info for user
                bool update = false;

                foreach (String err in errors)
                {
                    if (ret.Contains(err))
                    {
                        Error = Properties.ResourceCommunication.ResourceManager.GetString(err);
                        update = true;
                        break;
                    }
                }

                if (!update)
                {
                    Error = Properties.ResourceCommunication.INSTALL_FAILED_UNKOWNED_ERROR;
                }

                LogEx.TRACE("[ADB]", "installation failed: " + ret);

            }
            catch (Exception ex)
            {
                LogEx.TRACE("[ADB]", "installation failed: " + ex.Message);
                return INSTALL_STATE.FAIL;
            }
            finally
            {
                mDefaultTimeout = 20000;
            }

            return INSTALL_STATE.FAIL;
        }

        internal bool UnInstall(String pkg)
        {
            String ret = null;
            try
            {
                // pkg is a package name on the device rather than a local file, so there is no
                // file check and the name is passed unquoted.
                String cmd = "uninstall " + pkg;

                mDefaultTimeout = 60000;

                 ret = Execute(cmd, true);
                if (ret == null)
                    return false;

                // Failures are only logged; unlike the install methods, this method never sets
                // Error.
                if (ret.Contains("Success"))
                {
                    LogEx.TRACE("[ADB]", "uninstalled " + pkg + " successfully");
                    return true;
                }

                LogEx.TRACE("[ADB]", "uninstallation failed: " + ret);

                return false;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[ADB]", "uninstallation failed: " + ex.Message);
               
            }
            finally
            {
                mDefaultTimeout = 20000;
            }

            return false;
        }

        internal bool Kill(string apk)
        {
            return false;
        }

        ///////////////////////////////////////////////////////
        //status related of ADB
        ///////////////////////////////////////////////////////
        public String WrokingDevice
        {
            get
            {
                return mWorkDevice;
            }
            // Assignment goes through SetWorkDevice, so a name adb does not list leaves the work
            // device null instead of storing the assigned value.
            set
            {
                SetWorkDevice(value);
            }
        }

        /// <summary>
        /// Starts an activity on the working device and forwards the work port.
        /// </summary>
        /// <param name="intent">Specify a full component class name of the form com.foo/.FooActivity</param>
        /// <returns></returns>
        internal bool StartUp(String intent)
        {
            // "am start -n" launches the named component on the work device; output containing
            // "Error" or "error" is treated as a failed launch.
            String cmd = "shell am start -n " + intent;

            String ret = Execute(cmd, true);

            if (ret == null)
	            return false;

            if (ret.Contains("Error") || ret.Contains("error"))
            {
	            return false;
            }


            Thread.Sleep(200);


            //port forwarding should rebound whatever the daemon running previously, 
            //otherwise it probably causes a trouble where the port is unreached smoothly.
            try {
                AdbService adbService = AdbService.Instance;
                // One retry after restarting the adb server; a DeviceOffLine or any other
                // exception from either attempt ends in the catch below and returns false.
                if(!adbService .Forward(WORK_PORT))
                {
                    TCPLog.e("Error: the 1st forwarding failed. Try again...");
                    adbService.RestartAdb();

                    if (!adbService.Forward(WORK_PORT))
                    {
                        TCPLog.e("Error: the 2nd forwarding failed. Abort...");
                        return false;
                    }
                }

            }catch(Exception ex){
                TCPLog.e("adb forward failed:"+ex.Message );
                return false;
            }


            //wait the socket service of handset to be started
                Thread.Sleep(800);

            return true;
        }

        //copy to the handset: adb push local remote
        // for example: adb push c:\local.apk /data/app/daemon.apk
        internal bool Push(String local,String remote)
        {
            // The scan only checks that some handset or emulator is online, not that it is the
            // work device, and it refreshes the device lists before adb copies anything.
            if (!UPDateDevicesStatus())
                return false;

            // The paths are quoted so that paths with spaces reach adb as one argument each.
            String cmd = "push \"" + local + "\" \"" + remote + "\"";

            String ret = Execute(cmd, true);

            if (ret == null)
	            return false;

            // Success is judged by the absence of "failed" in the output, so an empty output also
            // counts as success.
            if (ret.Contains("failed"))
            {

	            return false;

            }


            return true;
        }

        //copy from the handset:
        //adb pull remote local
        // for example:  adb pull /data/app/daemon.apk c:\local.apk
        internal bool Pull(String local, String remote)
        {
            if (!UPDateDevicesStatus())
                return false;

            // The parameters arrive as local then remote, while adb expects remote first, so the
            // command swaps them.
            String cmd = "pull \"" + remote + "\" \"" + local + "\"";

            String ret = Execute(cmd, true);


            if (ret == null)
	            return false;

            // Only output containing the transfer summary "bytes in" counts as success; any other
            // text, including an empty one, is a failure.
            if (ret.Contains("bytes in"))
            {

	            return true;
            }
            else
	            return false;
        }

        /// <summary>
        /// currently, it does not support the ip format
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        internal bool ConnectTo(String ip,int port)
        {
            return false;
        }

        //format the result of devices command
        /**
         27ee0393        device
        emulator-5554   device
        */
        private string[] Format(string str)
        {
            // Collapses blank lines, strips the trailing line break and splits on newline, which
            // leaves a \r on every line except the last. E.g. "List of devices
            // attached\r\n27ee0393\tdevice\r\n\r\n" loses the "\n\r" of the blank line to the
            // first pattern and the final "\r\n" to the second, giving "List of devices
            // attached\r" and "27ee0393\tdevice".
            string pattern = "\\n\\s*\\r";
            Regex r = new Regex(pattern);
            String ret = r.Replace(str, ""); ;
            pattern = "[\\s]*\\r\\n$";
            r = new Regex(pattern);
            ret = r.Replace(ret, "");

            string[] strarr = ret.Split('\n');

            return strarr;
        }

        //execute adb command
        private String Execute(String cmd,bool usingDevice)
        {
            // An empty command throws BadCommand and a missing adb.exe throws AdbNotExist; both
            // are raised before the try, so they reach the caller, while every later failure comes
            // back as null.
            if (String.IsNullOrEmpty(cmd))
            {
                LogEx.TRACE("[ADB]", "WARNING: empty command line");
                throw new BadCommand(cmd);
            }

            //check the existence of ADB.exe
            if (!IsADBexist())
            {
                LogEx.TRACE("[ADB]", "ERROR: can not find adb.exe");
                throw new AdbNotExist();
            }

            try
            {
                //add the prefix of target device
                if (usingDevice)
                {
                    // Device-bound commands need a work device, and without one null is returned
                    // before adb starts; with one set, e.g. "shell ls" becomes "-s 27ee0393 shell
                    // ls".
                    if (mWorkDevice == null)
                    {
                        LogEx.TRACE("[ADB]", "ERROR: wrokDevice is null");
                        return null;
                    }
                    else
                        cmd = "-s " + mWorkDevice + " " + cmd;

                }

                LogEx.TRACE("[ADB]", "cmd: adb " + cmd);

                // adb.exe is launched from the application folder with no window and with both
                // output streams redirected so they can be read here.
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Application.StartupPath, "adb.exe"), cmd);
                startInfo.ErrorDialog = false;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;

                Process myAdbCommand = new Process();
                myAdbCommand.StartInfo = startInfo;
                if (myAdbCommand.Start())
                {
                    int count = 0;
                    String str = "";

                    //warning: when adb wait the response from the handset, it might be stopped, 
                    //then the process maybe never return; 

                    // Both pipes are read while adb runs, so a long output cannot fill a pipe and
                    // block adb before it exits.
                    var stdout = myAdbCommand.StandardOutput.ReadToEndAsync();
                    var stderr = myAdbCommand.StandardError.ReadToEndAsync();
                    // Waits at most mDefaultTimeout milliseconds; on timeout Error becomes "Time
                    // out", and the ADBTimeOut raised is caught by this method's own catch, so the
                    // caller receives null.
                    bool ret = myAdbCommand.WaitForExit(mDefaultTimeout);

                    if (ret == false)
                    {
                        LogEx.TRACE("[ADB]", "ERROR: waiting for adb response time out");
                        Error = "Time out";
                        throw new ADBTimeOut();
                    }

                    // Output is rebuilt line by line with \r\n endings, which Format and the
                    // device patterns rely on; more than 100 lines raises ADBProblem, which the
                    // catch below also turns into null.
                    StringReader output = new StringReader(stdout.Result);
                    while (output.Peek() >= 0)
                    {
                        str += output.ReadLine()+"\r\n";
                        count++;
                        if(count>100)
                        {
                            LogEx.TRACE("[ADB]", "Error: more than 100 line read in Execute :"+str);
                            throw new ADBProblem();
                        }
                            
                    }
                    LogEx.TRACE("[ADB]", str);
                    // When standard output is empty, the error stream is returned instead, so
                    // failure text written there still reaches the callers' Contains checks.
                    if (String.IsNullOrEmpty(str))
                    {
                        str = stderr.Result;
                    }

                    myAdbCommand.Close();

                    return str;
                }

                
                return null;
            }
            catch (System.Exception e)
            {
                LogEx.TRACE("[ADB]", "Error happened when start: adb.exe " + cmd);
                return null;
            }
        }

        private bool IsADBexist()
        {
            bool ret = File.Exists(Application.StartupPath + "\\adb.exe");
            return ret;
        }

        //update devices status:sucess or not
        internal bool UPDateDevicesStatus()
        {
            // True when at least one device is online, logging which kind; the scan also refreshes
            // availableDevices as a side effect, which SetWorkDevice and GetWrokDeviceState rely
            // on.
            ADB_STATUS ret = GetDevicesStatus();

            switch (ret)
            {
                case ADB_STATUS.HANDSET_ONLINE:
                    LogEx.TRACE("[ADB]", "a handset is online");
                    return true;
                   
                case ADB_STATUS.EMULATOR_ONLINE:
                    LogEx.TRACE("[ADB]", "a emulator is online");
		            return true;
                    
                case ADB_STATUS.NO_DEVICES:
                    LogEx.TRACE("[ADB]", "no handset and emulator available");
                    break;
                case ADB_STATUS.ALL_DEVICES_OFFLINE:
                    LogEx.TRACE("[ADB]", "all devices are offline");
                    break;
            }

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="device">: name of the handset or emulator to be set as the worked device</param>
        internal void SetWorkDevice(String device)
        {
	        //first, update the device list
	        LogEx.TRACE("[ADB]","Enter: SetWrokDevice as:"+device);

            // Null clears the work device without running adb; any other name first triggers a
            // fresh scan.
            if ( device==null )
            {
	            mWorkDevice = null;
	            return;
            }


	        GetAvailableDevices();

	        if (availableDevices.Count < 1)
	        {
		        mWorkDevice = null;
		        LogEx.TRACE("[ADB]","Error: avalable devices list is empty, so set workDivice as null");
		        return;
	        }

	        bool founded = false;
	        String s = null;

	        //find the device in the available devices list
	        //then set workDevice to the device allocated by user
            foreach(Device it in availableDevices)
	        {
                // The comparison ignores case and the stored name keeps the listed spelling, e.g.
                // "EMULATOR-5554" stores "emulator-5554" when that serial is listed; offline
                // devices can be chosen too.
                if (device != null && it.name.ToLower() == device.ToLower())
		        {
			        founded = true;
                    s = it.name;
			        break;
		        }
	        }

	        if (founded)
	        {
		        mWorkDevice = s;
		        return;
	        }

	        LogEx.TRACE("[ADB]","Error: device "+device+" is not found in valable devices list, so set workDivice as null");
        	
	        mWorkDevice= null;

        }

        //fetch the state of device by adb
        internal Device.STATE GetWrokDeviceState()
        {
	        // Rescans and reports ONLINE or OFFLINE for the work device; no work device, a device
	        // no longer listed, or one in a state the scan skips all give UNKNOWED.
	        if (mWorkDevice != null)
	        {
		        UPDateDevicesStatus();

                bool founded = false;
                Device.STATE state = Device.STATE.UNKNOWED;
		

		        foreach(Device it in availableDevices)
		        {
			        if (it.name.ToLower() == mWorkDevice.ToLower())
			        {
				        founded = true;
				        state = it.state;
				        break;
			        }
		        }
		        if (founded)
		        {
			        return state;
		        }
	         }

    	    return Device.STATE.UNKNOWED;
        }

        internal String GetWorkDevice()
        {
	        return mWorkDevice;
        }

        internal List<Device> GetAvailableDevices()
        {
	        // Returns the shared field after a rescan rather than a copy, so its contents change
	        // on the next scan.
	        GetDevicesStatus();

	        return availableDevices;
        }

       /**
	    * Get the status of different devices sucha as handset/emulator/device
	    * 
	    * @return
	    */
        private ADB_STATUS GetDevicesStatus()
	    {
		    // All three lists are cleared first, so a failed or empty adb call leaves them empty.
		    availableDevices.Clear();
		    mOnLineDevices.Clear();
		    mOfflineDevices.Clear();
        	
		    // Not device-prefixed, so the scan works before any work device is chosen.
		    String ret = Execute("devices" ,false);

		    if (ret == null)
		    {
			    LogEx.TRACE("[ADB]","no handset or emulator available");
			    return ADB_STATUS.NO_DEVICES;
		    }

		    string[]  lines = Format(ret); //splited by '\r\n'

		    // Fewer than two lines means there is only the header or nothing, i.e. no device rows.
		    if (lines.Length < 2)
		    {
			    LogEx.TRACE("[ADB]","no handset or emulator available");
			    return ADB_STATUS.NO_DEVICES;
		    }

		    // onlinePattern also matches "device" with no tab before it. Its Replace leaves the serial
		    // and strips the state. Lines in other states, such as "unauthorized", are skipped.
		    String onlinePattern="\\t*device[\\r]?$";
		    String offlinePattern="\\toffline[\\r]?$";


            Regex onlineRegex = new Regex(onlinePattern);
            Regex offlineRegex = new Regex(offlinePattern);

            // Index 0 holds the "List of devices attached" header and is skipped.
            for (int i = 1; i < lines.Length; i++)
            {
                Device d = new Device();

                if (onlineRegex.IsMatch(lines[i]))
			    {
				    String serial = onlineRegex.Replace(lines[i],"");
				    d.name=serial;
                    d.state = Device.STATE.ONLINE;
			    }
			    else if (offlineRegex.IsMatch(lines[i]))
			    {
				    String serial = offlineRegex.Replace(lines[i],"");

				    d.name=serial;
                    d.state = Device.STATE.OFFLINE;
			    }
			    else
				    continue;

                // Type comes only from the serial text, so any serial containing "emulator" is
                // treated as an emulator.
                if (d.name.Contains("emulator"))
                {
                    d.type = DEVICE_TYPE.EMULATOR;
                }
                else
                {
                    d.type = DEVICE_TYPE.HANDSET;
                }

                availableDevices.Add(d);

                if (d.state == Device.STATE.ONLINE)
                    mOnLineDevices.Add(d);
                else 
                    mOfflineDevices.Add(d);

            }//end of for

            // No online device gives ALL_DEVICES_OFFLINE if any offline one exists, else
            // NO_DEVICES. Any online handset gives HANDSET_ONLINE. Otherwise every online device
            // is an emulator, and EMULATOR_ONLINE is returned whether or not one named with 5554
            // exists; the two loops only change what is logged.
            if (mOnLineDevices.Count < 1)
            {
                if (mOfflineDevices.Count > 0)
                {
                    LogEx.TRACE("[ADB]", "ERROR: all devices are offline !!!");
                    return ADB_STATUS.ALL_DEVICES_OFFLINE;
                }
                else
                {
		            LogEx.TRACE("[ADB]","ERROR: no devices online !!!");
		            return ADB_STATUS.NO_DEVICES;
                }
            }
            else
            {
	            for(int i=0;i<mOnLineDevices.Count;i++)
	            {
		            if(mOnLineDevices[i].type == DEVICE_TYPE.HANDSET)
		            {
			            LogEx.TRACE("[ADB]","there is a handset available:"+mOnLineDevices[i].name);
			            return ADB_STATUS.HANDSET_ONLINE;
		            }
                }
	            for(int i=0;i<mOnLineDevices.Count;i++)
	            {
        		    if (mOnLineDevices[i].type == DEVICE_TYPE.EMULATOR && mOnLineDevices[i].name.Contains("5554"))
			            {
				            LogEx.TRACE("[ADB]","emulator-554 is selected:"+mOnLineDevices[i].name);  
				            return ADB_STATUS.EMULATOR_ONLINE;
			            }
		            }

	            LogEx.TRACE("[ADB]","there is a emulator available:"+mOnLineDevices[0].name);
	            return ADB_STATUS.EMULATOR_ONLINE;

            }

	    }

    }
}
