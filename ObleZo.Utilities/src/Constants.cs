/*
 * Holds compile-time constants shared across the updater: the retry count, Realm database file
 * names, fixed macOS application and log paths, update download locations, response and command
 * names, and actor selection paths. Because these are const, their values are copied into each
 * assembly that uses them when it is compiled. Changing one therefore needs those assemblies
 * rebuilt, unlike the static readonly values in the Constant classes.
 */
namespace ObleZo.Utilities
{
	public static class Constants
	{

		public const int DefaultMaxNoOfRetries = 5;
		public const string CrudDbName = "Cruddb.realm";
		public const string AuditDbName = "Auditdb.realm";
		public const string VallaniaFontManagerAppName = "ObleZo Manager.app";
		public const string GARRALORAppPathMac = "/Applications/ObleZo/.Components/Manager/ObleZo Manager.app";
		/// <summary>
		/// This is the bundle path from the line above followed by /Contents/MacOS/ObleZo Manager.
		/// If either constant changes, the other must change to match.
		/// </summary>
		public const string GARRALORAppExecFilePath = "/Applications/ObleZo/.Components/Manager/ObleZo Manager.app/Contents/MacOS/ObleZo Manager";
		public const string MFEPLogPath = "/var/log/ObleZoMFEP/Log/MFEP.log";
		/// <summary>
		/// This equals UpdateDownloadDirectoryPathmac plus "/" plus UpdateDownloadPkgName, so keep
		/// the three values in step when editing any of them.
		/// </summary>
		public const string pkgpath = "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo/QUANEROInstaller.pkg";
		public const string UpdateCheckerPListPath = "/Library/Preferences/com.vallania.update-helper.plist";
		public const string VallaniaMainAppPathMac = "/Applications/ObleZo/Application/ObleZo.app";
		public const string VallaniaMainAppExecutablePathMac = "/Applications/ObleZo/Application/ObleZo.app/Contents/MacOS/ObleZo";
		public const string PListUpdateCheckKeyName = "UpdateCheck";
		public const string UpdateDownloadDirectoryPathmac = "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo";
		public const string UpdateDownloadZipFileName = "QUANEROInstaller.zip";
		public const string UpdateDownloadPkgName = "QUANEROInstaller.pkg";
		public const string ObleZoAppName = "ObleZo";
		public const string ClientConnectRequest = "CLIENT_CONNECT_REQUEST";
		public const string CriticalUpdateAvailableResponse = "CriticalUpdateAvailableResponse";
		public const string UpdateAvailableResponse = "UpdateAvailableResponse";
		public const string UpdateUptoDateResponse = "UpdateUptoDateResponse";
		public const string DownloadSuccessfulResponse = "DownloadSuccessfulResponse";
		public const string UpdateFailedResponse = "UpdateFailedResponse";
		public const string UpdateCheckerFailedResponse = "UpdateCheckerFailedResponse";
		public const string MFEPRunPackageCommand = "PKG_CMD1";
		public const string MFEPCreateUpdaterPListCommand = "UCE_CMD";
		public const string DownloadActorSelectionPath = "user/downloadManagerActor/downloadActor";
		public const string UpdaterIpcServerActorSelectionPath = "user/updaterIpcServiceActor";
		public const string InstallUpdateActorSelectionPath = "user/installUpdateManagerActor/InstallUpdateActor";

	}
}
