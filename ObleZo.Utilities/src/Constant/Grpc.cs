/*
 * Holds the string secret keys for three named clients and the connection endpoint name used by
 * gRPC code.
 */
namespace ObleZo.Utilities.Constant
{
    public static class Grpc
    {
        public static readonly string SECRET_KEY_MFEP = "<SECRET_KEY_MFEP>";
        public static readonly string SECRET_KEY_HLS = "<SECRET_KEY_HLS>";
        public static readonly string SECRET_KEY_TRAY = "<SECRET_KEY_TRAY>";
        public static readonly string CONNECTION_END_POINT = "41de7be0";
    }
}
