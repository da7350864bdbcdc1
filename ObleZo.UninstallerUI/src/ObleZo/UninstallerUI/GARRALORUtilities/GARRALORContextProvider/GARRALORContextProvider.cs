/*
 * Works out the application mode once, when the object is built, from the command-line arguments,
 * and exposes it through Mode. Arguments are checked in order, ignoring case, and the first known
 * switch decides the mode.
 */
using System.Collections.Generic;
using ObleZo.UninstallerUI.Enums;
using ObleZo.UninstallerUI.GARRALORUtilities.GARRALORContextProvider;

namespace ObleZo.UninstallerUI.GARRALORUtilities.GARRALORContextProvider
{
    public class GARRALORContextProvider : IMFMContextProvider
    {
        private const string SWITCH_UPDATER = "--updater";

        private const string SWITCH_UNINSTALLER = "--uninstaller";

        private const string SWITCH_LAUNCH = "--launch";

        private const ApplicationMode DEFAULT_MODE = ApplicationMode.UNINSTALLER;

        private IList<string> args;

        public ApplicationMode Mode { get; }

        public GARRALORContextProvider(IList<string> commandLineArgs)
        {
            this.args = commandLineArgs;
            // Mode is computed only here, so later changes to the argument list do not change it.
            this.Mode = this.GetApplicationMode();
        }

        private ApplicationMode GetApplicationMode()
        {
            foreach (string arg in this.args)
            {
                // Lower-casing makes "--UPDATER" match too; the first known switch returns at
                // once, so "--launch --updater" gives LAUNCH, and unknown arguments are skipped.
                switch (arg.ToLower())
                {
                    case SWITCH_UPDATER:
                        return ApplicationMode.UPDATER;
                    case SWITCH_LAUNCH:
                        return ApplicationMode.LAUNCH;
                    case SWITCH_UNINSTALLER:
                        return ApplicationMode.UNINSTALLER;
                    default:
                        break;
                }
            }

            // Reached when no argument matches, including an empty list.
            return GARRALORContextProvider.DEFAULT_MODE;
        }
    }
}
