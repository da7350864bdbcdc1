/*
 * Parameterless message that makes InitActor start the service.
 */
namespace ObleZo.ElevationProvider.Actors.Messages;

public class Init
{
    public Init() { }
}
