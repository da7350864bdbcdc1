/*
 * Parameterless message that asks for the updater preferences plist to be written.
 */
namespace ObleZo.ElevationProvider.Actors.Messages;

public class CreatePlist
{
    public CreatePlist() { }
}
