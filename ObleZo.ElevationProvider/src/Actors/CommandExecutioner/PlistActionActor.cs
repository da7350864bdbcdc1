/*
 * Writes the updater preferences plist on request with the UpdateCheck key set to "true". It
 * replies with a ResponseCreatePlist carrying either SUCCESS or the failure message.
 */
namespace ObleZo.ElevationProvider.Actors.CommandExecutioner;

using Akka.Actor;
using Akka.DependencyInjection;
using ObleZo.Utilities.Abstract;
using Akka.Event;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.ElevationProvider.Abstracts;
using ObleZo.Utilities.Constant;

public class PlistActionActor : ReceiveActor
{
    private const string UpdateEnableDisableKeyName = "UpdateCheck";
    private readonly IPListHelper plistHelper;
    private readonly IElevationProviderPathHelper pathHelper;
    private readonly ILoggingAdapter log = Context.GetLogger();

    public PlistActionActor(IPListHelper plistHelper, IElevationProviderPathHelper pathHelper)
    {
        this.plistHelper = plistHelper;
        this.pathHelper = pathHelper;
        Receive<CreatePlist>(this.HandleCreatePlist);
    }

    private void HandleCreatePlist(CreatePlist msg)
    {
        log.Info("Creating Plist");
        try
        {
            // The plist gets only this one entry, and its value is handed to Save as the string
            // "true".
            var plistData = new Dictionary<string, string>
            {
                {UpdateEnableDisableKeyName, "true"},
            };
            // Save receives the whole dictionary and the target path. Any exception it throws
            // becomes an error reply.
            this.plistHelper.Save(plistData, this.pathHelper.UpdaterPreferencesPlistFilePath);
        }
        catch (Exception e)
        {
            log.Error(e, "Error occurred while creating preferences plist");
            Sender.Tell(new ResponseCreatePlist(e.Message, ErrorCodes.UNCATEGORIZED_ERROR_CODE));
            // Returning here keeps the success reply below from being sent as a second reply after
            // the error reply.
            return;
        }

        Sender.Tell(new ResponseCreatePlist(string.Empty, ErrorCodes.SUCCESS));
    }

    public static Props GetProps(ActorSystem actorSystem)
    {
        return DependencyResolver.For(actorSystem).Props<PlistActionActor>();
    }
}
