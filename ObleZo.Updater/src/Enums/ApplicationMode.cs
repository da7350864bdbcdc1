/*
 * Updater run modes, numbered from UPDATER as 0 to CRITICALUPDATE as 4.
 */
namespace ObleZo.Updater.Enums
{
    public enum ApplicationMode
    {
        UPDATER, CHECKUPDATE, DOWNLOADUPDATE, INSTALLUPDATE,CRITICALUPDATE
    }
}
