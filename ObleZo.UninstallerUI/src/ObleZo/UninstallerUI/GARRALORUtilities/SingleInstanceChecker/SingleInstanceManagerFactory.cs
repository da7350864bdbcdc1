/*
 * Keeps the uninstaller UI to one running process per scope by holding a lock file open. The
 * factory hands out a LockFileSingleInstanceManager. The caller can first ask
 * CheckIfOtherInstanceRunning, then call StartManagingSingleInstance to take and keep the lock,
 * and StopManagingSingleInstance to release it. The lock stream is the only state, and while it is
 * set the manager reports no other instance.
 */
using System.IO.Abstractions;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.UninstallerUI.GARRALORUtilities.SingleInstanceChecker
{
    public class SingleInstanceManagerFactory
    {
        private readonly ISystemInfo systemInfo;
        private readonly IFileSystem fileSystem;
        private readonly IBuildInfo buildInfo;
        private readonly Serilog.ILogger logger;

        public SingleInstanceManagerFactory(ISystemInfo systemInfo, IFileSystem fileSystem, IBuildInfo buildInfo, Serilog.ILogger logger)
        {
            this.systemInfo = systemInfo;
            this.fileSystem = fileSystem;
            this.buildInfo = buildInfo;
            this.logger = logger;
        }

        public ISingleInstanceManager Create()
        {
            return new LockFileSingleInstanceManager(fileSystem, buildInfo, logger);
        }
    }

    /// <summary>
    /// One instance per scope: the running instance holds its scope's lock file open with no
    /// sharing, so the system refuses it to every other process until this one ends.
    /// </summary>
    public class LockFileSingleInstanceManager : ISingleInstanceManager
    {
        private readonly IFileSystem fileSystem;
        private readonly IBuildInfo buildInfo;
        private readonly Serilog.ILogger logger;
        /// <summary>
        /// Null until StartManagingSingleInstance succeeds, and null again after
        /// StopManagingSingleInstance.
        /// </summary>
        private Stream lockStream;

        public LockFileSingleInstanceManager(IFileSystem fileSystem, IBuildInfo buildInfo, Serilog.ILogger logger)
        {
            this.fileSystem = fileSystem;
            this.buildInfo = buildInfo;
            this.logger = logger;
        }

        /// <summary>
        /// USER scope: one file per program and user in the temporary folder.
        /// </summary>
        private string GetLockFilePath(InstanceScope scope)
        {
            // For example, a build named App at USER scope gives <temp>/App.USER.<user name>.lock.
            return fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), $"{buildInfo.Name}.{scope}.{Environment.UserName}.lock");
        }

        private Stream TryLock(InstanceScope scope)
        {
            try
            {
                return fileSystem.FileStream.New(GetLockFilePath(scope), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // An IOException, such as the sharing violation from another holder, becomes null;
                // other exceptions, such as access denied, propagate.
                return null;
            }
        }

        public bool CheckIfOtherInstanceRunning(InstanceScope scope)
        {
            if (lockStream != null)
            {
                return false;
            }

            // The probe is disposed at the end of the method, so a check never keeps the lock; a
            // free file is left created but unlocked.
            using var probe = TryLock(scope);
            return probe == null;
        }

        public void StartManagingSingleInstance(InstanceScope scope)
        {
            lockStream = TryLock(scope);
            // A failed attempt leaves lockStream null, so a later check or start tries again.
            if (lockStream == null)
            {
                throw new ApplicationException($"Another instance holds {GetLockFilePath(scope)}");
            }
            logger.Information("Holding the single instance lock {Path}", GetLockFilePath(scope));
        }

        public void StopManagingSingleInstance()
        {
            lockStream?.Dispose();
            lockStream = null;
        }
    }
}
