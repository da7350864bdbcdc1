namespace Quanero.Sharable.GrpcConfig;

public interface IGrpcConnectionOptions
{
    /// <summary>The Unix socket path on Mac, the named pipe's name on Windows.</summary>
    string ConnectionEndPoint { get; }
}

/// <summary>
/// The end point of one gRPC server, computed alike by the server and its clients: a socket
/// named after the end point in the socket folder (the setting QUANERO_SOCKET_DIR, else /tmp).
/// </summary>
public class GrpcConnectionOptions(string endPointName) : IGrpcConnectionOptions
{
    /// <summary>The end point name of the tray app's server.</summary>
    public const string TrayEndPointName = "oblezo-tray";

    public string ConnectionEndPoint => OperatingSystem.IsWindows()
        ? endPointName
        : Path.Join(SocketFolder, endPointName);

    private static string SocketFolder =>
        Environment.GetEnvironmentVariable("QUANERO_SOCKET_DIR") is { Length: > 0 } folder ? folder : "/tmp";
}
