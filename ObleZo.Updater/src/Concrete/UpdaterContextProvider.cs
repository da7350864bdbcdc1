/*
 * Picks the application mode once, at construction, from the command-line arguments and exposes it
 * read-only through Mode.
 */
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Enums;

namespace ObleZo.Updater.Concrete;

public class UpdaterContextProvider : IUpdaterContextProvider
{
    private const ApplicationMode DEFAULT_MODE = ApplicationMode.CHECKUPDATE;

    private const string SWITCH_LAUNCHER = "--launcher";
    private const string SWITCH_UNINSTALLER = "--uninstaller";
    private const string SWITCH_UPDATER = "--updater";
    private const string SWITCH_SERVICE = "--service";
    private const string SWITCH_CHECK_UPDATE = "--checkupdate";
    private const string SWITCH_INSTALL_UPDATE = "--installupdate";
    private const string SWITCH_INSTALL_CRITICALUPDATE = "--criticalupdate";
    
    private readonly IList<string> args;

    public UpdaterContextProvider(IList<string> commandLineArgs)
    {
        // The list is kept without copying, and a null list throws inside GetApplicationMode.
        args = commandLineArgs;
        Mode = GetApplicationMode();
    }

    public ApplicationMode Mode { get; }

    /// <summary>
    /// Scans the arguments in order and returns on the first case-insensitive match, skipping any
    /// other argument. For example, [--foo, --INSTALLUPDATE, --checkupdate] gives INSTALLUPDATE,
    /// and an empty list or no match gives CHECKUPDATE.
    /// </summary>
    private ApplicationMode GetApplicationMode()
    {
        foreach (var arg in args)
        {
            switch (arg.ToLower())
            {
                case SWITCH_UPDATER:
                    return ApplicationMode.UPDATER;
                case SWITCH_CHECK_UPDATE:
                    return ApplicationMode.CHECKUPDATE;
                case SWITCH_INSTALL_UPDATE:
                    return ApplicationMode.INSTALLUPDATE;
                case SWITCH_INSTALL_CRITICALUPDATE:
                    return ApplicationMode.CRITICALUPDATE;

            }
        }

        return DEFAULT_MODE;
    }
}
