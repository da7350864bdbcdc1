using GrpcServices;
using Quanero.GrpcServer.WebBuilderWrapper;
using Quanero.Sharable.GrpcConfig;

namespace Quanero.GrpcServer.Interface
{
    public interface IGrpcServer
    {
        Task Start();

        Task Stop();

        /// <summary>Registers an object in the gRPC web host's own container; call before Start.</summary>
        void AddSingletonDependency<T>(T obj) where T : class;

        void RegisterCallbackToReceiveGrpcEvent(Func<FireAndForgetRequest, Task> grpcServerMessageReceivedEvent);
    }

    public interface IGrpcServerHelper
    {
        /// <summary>Makes Kestrel listen on the end point (Unix socket, or named pipe on Windows) with HTTP/2.</summary>
        void ConfigureListeningOptions(IGrpcConnectionOptions options, IWebHostBuilderWrapper webHostBuilderWrapper);
    }
}

namespace Quanero.GrpcServer
{
    public interface IAsyncCallback
    {
        Task ExecuteAsync(FireAndForgetRequest request);
    }
}
