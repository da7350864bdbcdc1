/*
 * Boolean result holder for a plugin action, exposed both as a public field and through a getter.
 */
namespace ObleZo.ElevationProvider.Actors.Messages.Plugin;

public class PluginResponse
{
    public bool status;
    public PluginResponse(bool status)
    {
        this.status = status;
    }

    public bool GetStatus()
    {
        return status;
    }
}
