/*
 * Sets up where the gRPC web host listens and passes one-way requests to a callback.
 * GrpcServerHelper registers a Kestrel configuration that listens on a named pipe on Windows and
 * on a Unix socket file elsewhere, at the same end point and with HTTP/2 only. GrpcInterceptor
 * runs around every unary call and awaits the callback for FireAndForget requests before the
 * service handler runs.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using GrpcServices;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Quanero.GrpcServer.Interface;
using Quanero.GrpcServer.WebBuilderWrapper;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.GrpcConfig;

namespace Quanero.GrpcServer;

public class GrpcServerHelper(ISystemInfo systemInfo) : IGrpcServerHelper
{
    public void ConfigureListeningOptions(IGrpcConnectionOptions options, IWebHostBuilderWrapper webHostBuilderWrapper)
    {
        var endPoint = options.ConnectionEndPoint;
        // The lambda runs when Kestrel's options are built, so the platform check and the file
        // delete happen then, not during this call.
        webHostBuilderWrapper.ConfigureKestrel(kestrel =>
        {
            if (systemInfo.Platform == PLATFORM.WIN)
            {
                kestrel.ListenNamedPipe(endPoint, listen => listen.Protocols = HttpProtocols.Http2);
                return;
            }

            // A socket file left by an earlier run would make the bind fail.
            if (File.Exists(endPoint))
            {
                File.Delete(endPoint);
            }

            kestrel.ListenUnixSocket(endPoint, listen => listen.Protocols = HttpProtocols.Http2);
        });
    }
}

/// <summary>Hands each FireAndForget request to the server's callback before the service answers it.</summary>
public class GrpcInterceptor(IAsyncCallback callback) : Interceptor
{
    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        if (request is FireAndForgetRequest fireAndForgetRequest)
        {
            await callback.ExecuteAsync(fireAndForgetRequest);
        }

        return await continuation(request, context);
    }
}
