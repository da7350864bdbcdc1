/*
 * IPC channel kinds, UDS or named pipe; UDS is the zero default.
 */
namespace ObleZo.Utilities.Enums;

public enum IPC_CHANNEL_TYPE
{
    UDS,
    NAMED_PIPE
}
