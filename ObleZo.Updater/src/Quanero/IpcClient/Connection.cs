/*
 * Builds the gRPC channels that reach local peer processes without TCP. GrpcChannelFactory chooses
 * a handler by platform: NamedPipeOptions on Windows, SocketOptions elsewhere. It passes the
 * connection end point as the pipe name or the socket path. Each handler is a SocketsHttpHandler
 * whose ConnectCallback opens that pipe or socket for each new connection. This makes the channel
 * address only nominal. GrpcConnectionOptionsProvider supplies the two end points, one for the
 * tray app and one for the elevation provider.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using Grpc.Net.Client;
using GrpcConstant = ObleZo.Utilities.Constant.Grpc;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.GrpcConfig;
using Quanero.Sharable.NamedPipeOptions;
using Quanero.Sharable.SocketOptions;

namespace Quanero.Sharable.SocketOptions
{
    public interface ISocketOptions
    {
        HttpMessageHandler CreateHandler(string socketPath);
    }

    /// <summary>Connects each HTTP/2 connection to a Unix domain socket.</summary>
    public class SocketOptions : ISocketOptions
    {
        public HttpMessageHandler CreateHandler(string socketPath) => new SocketsHttpHandler
        {
            ConnectCallback = async (_, cancellationToken) =>
            {
                // Unix domain sockets carry no protocol number, hence ProtocolType.Unspecified.
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(socketPath), cancellationToken);
                    // ownsSocket is true, so disposing the stream when the connection closes also
                    // closes the socket.
                    return new NetworkStream(socket, true);
                }
                catch
                {
                    // If the connect fails or is cancelled, the socket is released before the
                    // exception goes back to the handler.
                    socket.Dispose();
                    throw;
                }
            }
        };
    }
}

namespace Quanero.Sharable.NamedPipeOptions
{
    public interface INamedPipeOptions
    {
        HttpMessageHandler CreateHandler(string pipeName);
    }

    /// <summary>Connects each HTTP/2 connection to a named pipe of this machine (Windows).</summary>
    public class NamedPipeOptions : INamedPipeOptions
    {
        public HttpMessageHandler CreateHandler(string pipeName) => new SocketsHttpHandler
        {
            ConnectCallback = async (_, cancellationToken) =>
            {
                // "." names the local machine; PipeOptions.Asynchronous lets the HTTP/2 reads and
                // writes run asynchronously on the pipe.
                var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                await pipe.ConnectAsync(cancellationToken);
                return pipe;
            }
        };
    }
}

namespace Quanero.IpcClient
{
    public interface IGrpcConnectionOptionsProvider
    {
        IGrpcConnectionOptions Tray { get; }

        IGrpcConnectionOptions MFEP { get; }
    }

    /// <summary>The end points of the tray app and of the elevation provider (MFEP).</summary>
    public class GrpcConnectionOptionsProvider : IGrpcConnectionOptionsProvider
    {
        public IGrpcConnectionOptions Tray { get; } = new GrpcConnectionOptions(GrpcConnectionOptions.TrayEndPointName);

        public IGrpcConnectionOptions MFEP { get; } = new GrpcConnectionOptions(GrpcConstant.CONNECTION_END_POINT);
    }

    public interface IGrpcChannelFactory
    {
        GrpcChannel CreateChannel(IGrpcConnectionOptions connectionOptions);
    }

    /// <summary>A channel to a peer over its Unix socket on Mac, its named pipe on Windows.</summary>
    public class GrpcChannelFactory(ISystemInfo systemInfo, ISocketOptions socketOptions, INamedPipeOptions namedPipeOptions) : IGrpcChannelFactory
    {
        public GrpcChannel CreateChannel(IGrpcConnectionOptions connectionOptions)
        {
            // Any platform other than WIN takes the Unix socket path.
            var handler = systemInfo.Platform == PLATFORM.WIN
                ? namedPipeOptions.CreateHandler(connectionOptions.ConnectionEndPoint)
                : socketOptions.CreateHandler(connectionOptions.ConnectionEndPoint);
            // The http scheme gives unencrypted HTTP/2 over the pipe or socket. The host name is
            // never resolved, because ConnectCallback ignores it and decides where to connect.
            return GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions { HttpHandler = handler });
        }
    }
}
