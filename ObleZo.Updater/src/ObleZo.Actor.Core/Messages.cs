/*
 * Message types for the updater's actors: empty signals, a download request carrying the
 * application details, and a single-instance check whose reply says whether another instance runs.
 */
using ObleZo.Utilities.Model;

namespace ObleZo.Actor.Core.Messages
{
    public class Start
    {
    }

    public class TerminateApplicationMsg
    {
    }

    public class StartCheckUpdateManagerMsg
    {
    }

    public class CheckUpdateEnableMsg
    {
    }

    public class StartDownloadMsg
    {
        public Application AppDetail { get; set; }
    }
}

namespace ObleZo.Actor.Core.Messages.SingleInstanceManager
{
    public record RequestInstanceCheck(ObleZo.Utilities.Enums.InstanceScope Scope, byte Mode);

    public record ResponseInstanceCheck(bool IsRunning);
}
