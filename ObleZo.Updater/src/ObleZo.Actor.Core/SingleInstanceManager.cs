using Akka.Actor;
using Akka.Event;
using ObleZo.Actor.Core.Messages.SingleInstanceManager;
using ObleZo.Utilities.Enums;

namespace ObleZo.Actor.Core
{
    public class SingleInstanceManager
    {
        /// <summary>
        /// Answers whether another process runs with the same scope and mode. The first check takes
        /// a lock file for that scope and mode and holds it while this actor lives, so later
        /// processes see it as running.
        /// </summary>
        public class Supervisor : ReceiveActor
        {
            private readonly ILoggingAdapter log = Context.GetLogger();
            private readonly Dictionary<string, FileStream> heldLocks = new();

            public Supervisor()
            {
                Receive<RequestInstanceCheck>(request => Sender.Tell(new ResponseInstanceCheck(!TryHoldLock(request))));
            }

            private bool TryHoldLock(RequestInstanceCheck request)
            {
                var lockPath = LockPath(request);
                if (heldLocks.ContainsKey(lockPath))
                    return true;
                try
                {
                    // FileShare.None takes an exclusive lock that other processes can't get while
                    // this stream is open.
                    heldLocks[lockPath] = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    return true;
                }
                catch (IOException ex)
                {
                    log.Info("SingleInstanceManager :: {0} is held by another process: {1}", lockPath, ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// A machine-wide lock lives in the shared temporary folder; a user's lock also carries
            /// the user name.
            /// </summary>
            private static string LockPath(RequestInstanceCheck request)
            {
                var folder = OperatingSystem.IsWindows()
                    ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    : "/tmp";
                var owner = request.Scope == InstanceScope.USER ? $"-{Environment.UserName}" : string.Empty;
                return Path.Join(folder, $"oblezo-updater-{request.Scope}{owner}-{request.Mode}.lock");
            }

            protected override void PostStop()
            {
                foreach (var heldLock in heldLocks.Values)
                    heldLock.Dispose();
                base.PostStop();
            }

            public static Props GetProps(ActorSystem actorSystem) => Props.Create(() => new Supervisor());
        }
    }
}
