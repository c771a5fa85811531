/*
 * Loads a module type into its own AppDomain. Load resolves a folder from Config for this name and
 * version, and has the IFileFetcher fill it when the assembly's .dll is missing there. It then
 * creates a private domain rooted at that folder and instantiates the type inside it, returning
 * the unwrapped object. Each stage first checks the shared exit event and gives up once it is set.
 * Unload and Cleanup unload the domain, and Cleanup also deletes the folder.
 */
using System;
using System.IO;
using System.Threading;

namespace DALMEVIA.PCSuit.ModuleLoader {
	public class ModuleLoader {

		private readonly string mAssemblyName;
		private readonly string mAssemblyTypeName;
		private readonly ManualResetEvent mAppExitEvent;
		private readonly IFileFetcher mFileFetcher;
		private AppDomain mAppDomain;
		private string mUnarchivePath;
		private readonly string mAppDomainName;
		private readonly Version mAssemblyVersion;

		public object LoadedModule {
			get; private set;
		}

		public ModuleLoader(
			IFileFetcher fileFetcher,
			string assemblyName, 
			string assemblyTypeName, 
			Version assemblyVersion,
			ManualResetEvent appExitEvent) {
			mFileFetcher = fileFetcher;
			mAssemblyVersion = assemblyVersion;
			mAssemblyName = assemblyName;
			mAssemblyTypeName = assemblyTypeName;
			mAppExitEvent = appExitEvent;
			// A fresh GUID keeps the domain name distinct for each loader instance.
			mAppDomainName = string.Format("NorviTec_{0}", Guid.NewGuid());
		}

		private bool IsRunning {
			get {
				// A zero timeout means this only polls: it is true while the exit event is still
				// unset.
				return !mAppExitEvent.WaitOne(0, true);
			}
		}

		public object Load() {
		   LogEx.TRACE(LogTag.GENERAL, "ModuleLoader.Run");

		    if (!IsRunning) {
				//not running anymore while fetching
				return null;
			}
			
			mUnarchivePath = Config.GetAssemblyDownloadPath(mAssemblyName, mAssemblyVersion);
			// A DLL already present in the folder skips fetching, and that copy is loaded as is.
			if (!File.Exists(Path.Combine(mUnarchivePath, mAssemblyName + ".dll"))) {

				bool success = mFileFetcher.Fetch(mUnarchivePath);

				if (!success) {
					LogEx.ERROR(LogTag.GENERAL, "Failed to fetch archive");
					return null;
				}
			}

			try {
				if (IsRunning) {
					LoadedModule = FindProxiedServiceInAssemblies();
				}
			} catch(Exception) {
				// A failure while creating the type is swallowed here after Cleanup, and
				// LoadedModule keeps its prior value, which is null on a first call.
				Cleanup();
			}
			if (LoadedModule != null) {
				LogEx.TRACE(LogTag.GENERAL, String.Format("Successully loaded module: {0}", mUnarchivePath));
			} else {
				LogEx.ERROR(LogTag.GENERAL, "Failed to load module.");
			}
			return LoadedModule;
		}
        /// <summary>
        /// 卸载载入的程序集
        /// </summary>
		public void Unload() {
			if (mAppDomain == null) {
				return;
			}

			AppDomain.Unload(mAppDomain);
			mAppDomain = null;

			Cleanup();
		}

		private void Cleanup() {
			LogEx.TRACE(LogTag.GENERAL, "ModuleLoader.Cleanup");
			if (mAppDomain == null) {
				return;
			}

			try {
				AppDomain.Unload(mAppDomain);
				mAppDomain = null;
				if (!string.IsNullOrEmpty(mUnarchivePath)) {
					Directory.Delete(mUnarchivePath, true);
				}
			} catch (Exception) {
				LogEx.ERROR(LogTag.GENERAL, "ModuleLoader failed to cleanup");
			}
		}

		private AppDomain CreatePrivateAppDomain() {

			AppDomainSetup setup = new AppDomainSetup();
		    // ApplicationBase makes the new domain resolve assemblies from the unarchived folder.
		    setup.ApplicationBase = mUnarchivePath;
			
            AppDomain domain = AppDomain.CreateDomain(mAppDomainName, null, setup);

			return domain;
		}

		private object FindProxiedServiceInAssemblies() {
			// The domain is stored before instantiation so that, on failure, Cleanup can still
			// unload it and delete the folder.
			mAppDomain = CreatePrivateAppDomain();
			
			object service;
			try {
				service = mAppDomain.CreateInstanceAndUnwrap(mAssemblyName, mAssemblyTypeName);
				LogEx.TRACE(LogTag.GENERAL, string.Format("Successfully loaded assembly {0} and created type {1}", mAssemblyName, mAssemblyTypeName));
			} catch (System.Exception ex) {
				LogEx.ERROR(LogTag.GENERAL, string.Format("Failed to load assembly: {0}. See next event for exception.", mAssemblyName));
				LogEx.ERROR(LogTag.GENERAL, ex.ToString());
				throw;
			}
			return service;
		}
	};
}
