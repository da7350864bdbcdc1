/*
 * Environment names; an unassigned value of this enum is DEVELOPMENT, the zero member.
 */
namespace ObleZo.Utilities.Enums;

public enum ENVIRONMENT
{
    DEVELOPMENT,
    PRODUCTION,
    PREPRODUCTION,
    STAGING,
    DHAULAGIRI,
    SRE,
    MANASLU,
    BETA,
    GOKYO
}
