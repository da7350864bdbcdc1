/*
 * Downloads an asset and reports whether it arrived intact. DownloadSupervisor takes a
 * RequestAssetDownload and asks the REST client actor for a GET of the URL. It hands a successful
 * response to IAssetDownload, which streams the body into the destination file and hashes the file
 * as written. The supervisor then compares that hash with the expected checksum. Whatever happens
 * in between, the sender gets one ResponseAssetDownload: Success only when the checksums match,
 * Failed otherwise.
 */
using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Quanero.Download.Actor.Messages.Request;
using Quanero.Download.Actor.Messages.Response;
using Quanero.Download.Enums;
using Quanero.Download.Interface;
using Quanero.RestClient.Actor.Messages;
using Quanero.Sharable.Common.FileSystem;

namespace Quanero.Download.Enums
{
    public enum DownloadStatus
    {
        Success,
        Failed
    }
}

namespace Quanero.Download.Actor.Messages.Request
{
    /// <summary>Download the URL to the file; the file's MD5 must equal the checksum.</summary>
    public record RequestAssetDownload(string Url, string DestinationFile, string Checksum);
}

namespace Quanero.Download.Actor.Messages.Response
{
    public record ResponseAssetDownload(DownloadStatus Status);
}

namespace Quanero.Download.Interface
{
    public interface IAssetDownload
    {
        /// <summary>Writes the response's content to the file and returns the file's MD5 (hex).</summary>
        Task<string> SaveAsync(HttpResponseMessage response, string destinationFile);
    }

    public interface IContentDispositionParser
    {
    }
}

namespace Quanero.Download
{
    public class AssetDownload(IFileSystemHelper fileSystemHelper, IStreamWrapper streamWrapper, ICryptoHashWrapperFactory cryptoHashWrapperFactory) : IAssetDownload
    {
        public async Task<string> SaveAsync(HttpResponseMessage response, string destinationFile)
        {
            // Both the network stream and the file are disposed when this block ends, so the file
            // is flushed and closed before it is opened again for hashing.
            await using (var source = await response.Content.ReadAsStreamAsync())
            await using (var target = fileSystemHelper.CreateFile(destinationFile))
                await streamWrapper.CopyToAsync(source, target);

            // The hash is taken from the bytes now on disk, so a short or altered write shows up
            // as a checksum mismatch.
            await using var saved = fileSystemHelper.OpenRead(destinationFile);
            using var md5 = cryptoHashWrapperFactory.CreateMd5();
            // The hash comes back as lower-case hex, 32 characters for MD5, and the caller
            // compares it ignoring case.
            return md5.ComputeHash(saved);
        }
    }

    public class ContentDispositionParser : IContentDispositionParser
    {
    }
}

namespace Quanero.Download.Actor
{
    /// <summary>
    /// Downloads an asset through the REST client actor and answers the sender whether the file
    /// arrived with the expected checksum.
    /// </summary>
    public class DownloadSupervisor : ReceiveActor
    {
        /// <summary>
        /// This only bounds the wait for the REST actor's answer. The HTTP client answers once the
        /// headers arrive, so the body copy in SaveAsync is not under this limit.
        /// </summary>
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromMinutes(2);
        private readonly ILoggingAdapter log = Context.GetLogger();

        public DownloadSupervisor(IActorRef restClient, IAssetDownload assetDownload)
        {
            ReceiveAsync<RequestAssetDownload>(async request =>
            {
                // Sender is kept in a local so that the reply, sent after the awaits, goes to
                // whoever sent this request.
                var requester = Sender;
                var status = DownloadStatus.Failed;
                try
                {
                    var rest = await restClient.Ask<ResponseRest>(new RequestRest(HttpMethod.Get, request.Url), ResponseTimeout);
                    // EnsureSuccessStatusCode throws for a status outside 2xx, for example 404, so
                    // no file is written; the using disposes the response once the save is done.
                    using var response = rest.Response.EnsureSuccessStatusCode();
                    var checksum = await assetDownload.SaveAsync(response, request.DestinationFile);
                    // The comparison is ordinal and ignores case, so an expected "AB12" matches
                    // the hash wrapper's "ab12".
                    if (string.Equals(checksum, request.Checksum, StringComparison.OrdinalIgnoreCase))
                        status = DownloadStatus.Success;
                    else
                        log.Error("DownloadSupervisor :: checksum {0} of {1} is not the expected {2}", checksum, request.DestinationFile, request.Checksum);
                }
                catch (Exception ex)
                {
                    // This catches exceptions from the ask (including its timeout), from the
                    // status check and from saving, so status stays Failed and the reply below is
                    // still sent.
                    log.Error(ex, "DownloadSupervisor :: download of {0} failed", request.Url);
                }
                // The reply sits after the try/catch, so each request gets exactly one answer.
                requester.Tell(new ResponseAssetDownload(status));
            });
        }

        /// <summary>
        /// restClient is passed explicitly, while IAssetDownload is taken from the actor system's
        /// dependency injection container.
        /// </summary>
        public static Props GetProps(ActorSystem actorSystem, IActorRef restClient) =>
            DependencyResolver.For(actorSystem).Props<DownloadSupervisor>(restClient);
    }
}
