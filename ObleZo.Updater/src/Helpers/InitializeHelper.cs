/*
 * Provides startup helpers. One builds the HTTP message handler for outgoing requests and applies
 * a proxy read from a file when that proxy validates. The other two register the hosted service
 * that matches the application mode on Mac or on Windows.
 */
using Microsoft.Extensions.DependencyInjection;
using ObleZo.Updater.Enums;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using System.Net;


namespace ObleZo.Updater.Helpers;

public static class InitializeHelper
{
    /// <summary>
    /// A new handler is created on each call and handed to the caller.
    /// </summary>
    public static HttpMessageHandler InitializeHttpClient(IServiceProvider serviceProvider)
    {
        var commonUtility = serviceProvider.GetRequiredService<ICommonUtility>();
        var handler = new HttpClientHandler();

        var proxyFilePath = commonUtility.ProxyFilePath();
            
        var proxy = commonUtility.ReadCredentialsFromFile(proxyFilePath);

        // When validation fails, the handler keeps its default proxy settings.
        if (commonUtility.ValidateProxyObject(proxy))
        {
            var webProxy = new WebProxy(proxy.Url)
            {
                Credentials = new NetworkCredential(proxy.Username, proxy.Password)
            };

            handler.Proxy = webProxy;
            handler.UseProxy = true;
        }

        return handler;
    }

    public static IServiceCollection AddHostedServiceForMac(this IServiceCollection services, ApplicationMode mode)
    {
        // Mac supports three modes, and UPDATER or any other value throws NotSupportedException
        // during registration.
        return mode switch
        {
            ApplicationMode.CHECKUPDATE => services.AddHostedService<CheckUpdateService>(),
            ApplicationMode.CRITICALUPDATE => services.AddHostedService<CriticalUpdateService>(),
            ApplicationMode.INSTALLUPDATE => services.AddHostedService<InstallUpdateService>(),
            _ => throw new NotSupportedException("Mode not supported"),
        };
    }

    public static IServiceCollection AddHostedServiceForWin(this IServiceCollection services, ApplicationMode mode)
    {
        // Windows has no CRITICALUPDATE service, so that mode throws here, as UPDATER does.
        return mode switch
        {
            ApplicationMode.CHECKUPDATE => services.AddHostedService<CheckUpdateService>(),
            ApplicationMode.INSTALLUPDATE => services.AddHostedService<InstallWinUpdatesService>(),
            _ => throw new NotSupportedException("Mode not supported"),
        };
    }

}
