using Quanero.HttpClient.Interface;

namespace Quanero.HttpClient.Interface
{
    public interface IHttpClient
    {
        /// <summary>Sends the request and answers once the headers have arrived.</summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}

namespace Quanero.HttpClient
{
    /// <summary>Sends through the "DEFAULT" client, which carries the registry's headers and the proxy.</summary>
    public class SystemNetHttpClient(IHttpClientFactory httpClientFactory) : IHttpClient
    {
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) =>
            httpClientFactory.CreateClient("DEFAULT").SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
    }

    public interface IHttpHeadersRegistry
    {
        IReadOnlyDictionary<string, ISet<string>> Headers { get; }
    }

    public class HttpHeadersRegistry(Dictionary<string, ISet<string>> headers) : IHttpHeadersRegistry
    {
        public IReadOnlyDictionary<string, ISet<string>> Headers { get; } = headers;
    }

    /// <summary>Adds the registry's headers to each request that does not carry them yet.</summary>
    public class HttpHeaderHandler(IHttpHeadersRegistry httpHeadersRegistry) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            foreach (var (name, values) in httpHeadersRegistry.Headers)
            {
                if (!request.Headers.Contains(name))
                    request.Headers.TryAddWithoutValidation(name, values);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
