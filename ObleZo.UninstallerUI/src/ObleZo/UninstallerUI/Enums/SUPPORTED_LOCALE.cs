/*
 * Enumerates the six locale codes, from EN to JA, that the program supports.
 */
namespace ObleZo.UninstallerUI.Enums
{
    public enum SUPPORTED_LOCALE
    {
        EN,
        DE,
        FR,
        ES,
        PT,
        JA
    }
}
