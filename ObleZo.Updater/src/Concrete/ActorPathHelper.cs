/*
 * Exposes one fixed actor path, under the user guardian, for DTAppClientActor.
 */
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Enums;

namespace ObleZo.Updater.Concrete;

public class ActorPathHelper : IActorPathHelper
{    
    public string DTAppClientActor { get; } = "user/IPCSupervsior/IPCDTAppClientActor";

  
}
