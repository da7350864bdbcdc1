using Akka.Actor;
using Akka.DependencyInjection;
using Quanero.HttpClient.Interface;
using Quanero.RestClient.Actor.Messages;

namespace Quanero.RestClient.Actor.Messages
{
    public record RequestRest(HttpMethod Method, string Url);

    public record ResponseRest(HttpResponseMessage Response);
}

namespace Quanero.RestClient.Actor
{
    /// <summary>
    /// Performs the HTTP requests handed to it and answers each sender with the response, or with
    /// a Status.Failure carrying the error.
    /// </summary>
    public class RestClientSupervisorActor : ReceiveActor
    {
        public RestClientSupervisorActor(IHttpClient httpClient)
        {
            Receive<RequestRest>(request =>
                httpClient.SendAsync(new HttpRequestMessage(request.Method, request.Url))
                    .PipeTo(Sender, success: response => new ResponseRest(response)));
        }

        public static Props GetProps(ActorSystem actorSystem) =>
            DependencyResolver.For(actorSystem).Props<RestClientSupervisorActor>();
    }
}
