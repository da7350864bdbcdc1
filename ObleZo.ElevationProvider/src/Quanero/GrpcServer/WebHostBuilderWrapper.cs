/*
 * Puts one ASP.NET Core web host builder behind IWebHostBuilderWrapper. Each method passes
 * straight to the single builder created in the field and returns it, so every Configure,
 * ConfigureServices and ConfigureKestrel call adds to the same host that Build then creates.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Quanero.GrpcServer.WebBuilderWrapper
{
    public interface IWebHostBuilderWrapper
    {
        IWebHostBuilder Configure(Action<IApplicationBuilder> configureApp);

        IWebHostBuilder ConfigureServices(Action<IServiceCollection> configureServices);

        IWebHostBuilder ConfigureKestrel(Action<KestrelServerOptions> options);

        IWebHost Build();
    }

    /// <summary>The gRPC server's own web host, logging through Serilog's static logger.</summary>
    public class WebHostBuilderWrapper : IWebHostBuilderWrapper
    {
        /// <summary>
        /// Created once per wrapper instance; Serilog's logging provider is added before any other
        /// configuration.
        /// </summary>
        private readonly IWebHostBuilder builder = new WebHostBuilder().ConfigureLogging(logging => logging.AddSerilog());

        public IWebHostBuilder Configure(Action<IApplicationBuilder> configureApp) => builder.Configure(configureApp);

        public IWebHostBuilder ConfigureServices(Action<IServiceCollection> configureServices) => builder.ConfigureServices(configureServices);

        public IWebHostBuilder ConfigureKestrel(Action<KestrelServerOptions> options) => builder.ConfigureKestrel(options);

        public IWebHost Build() => builder.Build();
    }
}
