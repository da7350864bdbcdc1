/*
 * Declares operations to check for another running instance in a given InstanceScope, and to start
 * or stop single-instance management.
 */
using Quanero.Sharable.Common.Enums;

namespace ObleZo.UninstallerUI.GARRALORUtilities.SingleInstanceChecker
{
    public interface ISingleInstanceManager
    {
        bool CheckIfOtherInstanceRunning(InstanceScope scope);
        void StartManagingSingleInstance(InstanceScope scope);
        void StopManagingSingleInstance();
    }
}
