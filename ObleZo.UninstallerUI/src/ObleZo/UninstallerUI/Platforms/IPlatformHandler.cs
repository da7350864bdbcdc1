/*
 * Acts on a given ApplicationMode together with the string arguments passed alongside it.
 */
using ObleZo.UninstallerUI.Enums;

namespace ObleZo.UninstallerUI.Platforms
{
    public interface IPlatformHandler
    {
        void ProcessApplicationMode(ApplicationMode mode, string[] args);
    }
}
