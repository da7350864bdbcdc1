/*
 * Integer result codes: 0 for success, 1 for uncategorized errors, and 10 for unauthorised RPC
 * requests.
 */
namespace ObleZo.Utilities.Constant
{
    public static class ErrorCodes
    {
        public static readonly int UNCATEGORIZED_ERROR_CODE = 1;

        public static readonly int SUCCESS = 0;

        public static readonly int UNAUTHORISED_REQUEST_FOR_RPC = 10;
    }
}
