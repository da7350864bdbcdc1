/*
 * Two minimal gRPC services: Ping echoes the request message after "Pong ", so "abc" gives "Pong
 * abc", and FireAndForgetService answers every Send with Received set to true, whatever the
 * request holds.
 */
using Grpc.Core;
using GrpcServices;

namespace Quanero.GrpcServer.Service
{
    public class PingPongService : PingPong.PingPongBase
    {
        public override Task<PongResponse> Ping(PingRequest request, ServerCallContext context)
        {
            return Task.FromResult(new PongResponse { Message = "Pong " + request.Message });
        }
    }
}

namespace Quanero.GrpcServices.Service
{
    /// <summary>Acknowledges one-way events; GrpcInterceptor hands each to the server's callback.</summary>
    public class FireAndForgetService : FireAndForget.FireAndForgetBase
    {
        public override Task<FireAndForgetResponse> Send(FireAndForgetRequest request, ServerCallContext context)
        {
            return Task.FromResult(new FireAndForgetResponse { Received = true });
        }
    }
}
