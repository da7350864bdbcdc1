/*
 * Interfaces the updater resolves to learn its run mode, to request or force a process exit, and
 * to get an actor path.
 */
using ObleZo.Updater.Enums;

namespace ObleZo.Updater.Abstracts
{
    public interface IUpdaterContextProvider
    {
        ApplicationMode Mode { get; }
    }

    public interface IEnvironmentExitHelper
    {
        void RequestExit();

        void Exit(int exitCode);
    }

    public interface IActorPathHelper
    {
        string DTAppClientActor { get; }
    }
}
