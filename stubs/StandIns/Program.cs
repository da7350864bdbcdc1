// Stand-in servers for this machine (not the real services):
//   POST /heap, POST /adobe      analytics endpoints: each body is appended as one line to
//                                <record folder>/heap.jsonl or adobe.jsonl
//   GET  /updates/<file>         update server: serves the files of the update folder
//                                (the manifest XML and the installer zip)
//   tray gRPC server             on its Unix socket: each notification is appended as one line
//                                of JSON to <record folder>/tray.jsonl and acknowledged
// Settings (command line --Key=value or environment): Urls (default http://127.0.0.1:5080),
// RecordFolder (default ./standins-record), UpdateFolder (default ./standins-updates),
// QUANERO_SOCKET_DIR (folder of the tray socket).
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.FileProviders;
using Quanero.Sharable.GrpcConfig;
using TrayGrpcServices;

var builder = WebApplication.CreateBuilder(args);
var urls = builder.Configuration["Urls"] ?? "http://127.0.0.1:5080";
var recordFolder = Path.GetFullPath(builder.Configuration["RecordFolder"] ?? "standins-record");
var updateFolder = Path.GetFullPath(builder.Configuration["UpdateFolder"] ?? "standins-updates");
var traySocket = new GrpcConnectionOptions(GrpcConnectionOptions.TrayEndPointName).ConnectionEndPoint;
Directory.CreateDirectory(recordFolder);
Directory.CreateDirectory(updateFolder);
if (File.Exists(traySocket))
    File.Delete(traySocket);

builder.Services.AddGrpc();
builder.Services.AddSingleton(new Recorder(recordFolder));
builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var url in urls.Split(';'))
    {
        var uri = new Uri(url);
        kestrel.Listen(System.Net.IPAddress.Parse(uri.Host == "localhost" ? "127.0.0.1" : uri.Host), uri.Port);
    }
    kestrel.ListenUnixSocket(traySocket, listen => listen.Protocols = HttpProtocols.Http2);
});

var app = builder.Build();
var recorder = app.Services.GetRequiredService<Recorder>();
app.MapPost("/heap", async (HttpRequest request) => await recorder.AppendBody("heap.jsonl", request));
app.MapPost("/adobe", async (HttpRequest request) => await recorder.AppendBody("adobe.jsonl", request));
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(updateFolder),
    RequestPath = "/updates",
    ServeUnknownFileTypes = true
});
app.MapGrpcService<TrayStandIn>();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"stand-ins ready: {urls}, tray socket {traySocket}, records in {recordFolder}"));
app.Run();

/// <summary>Appends what the stand-ins receive to files, one line each.</summary>
public class Recorder(string folder)
{
    private readonly object gate = new();

    public async Task<IResult> AppendBody(string file, HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var body = (await reader.ReadToEndAsync()).ReplaceLineEndings(" ");
        Append(file, body);
        return Results.Ok();
    }

    public void Append(string file, string line)
    {
        lock (gate)
            File.AppendAllText(Path.Join(folder, file), line + Environment.NewLine);
    }
}

/// <summary>The tray app's server: records each notification and acknowledges it.</summary>
public class TrayStandIn(Recorder recorder) : Tray.TrayBase
{
    public override Task<TrayAcknowledgement> NotifyUpdateState(UpdateState request, ServerCallContext context) => Record(request);

    public override Task<TrayAcknowledgement> NotifyUpdateDownloadResponse(UpdateDownloadResponse request, ServerCallContext context) => Record(request);

    public override Task<TrayAcknowledgement> NotifyUpdateInstallResponse(UpdateInstallResponse request, ServerCallContext context) => Record(request);

    private Task<TrayAcknowledgement> Record(IMessage message)
    {
        var formatter = new JsonFormatter(JsonFormatter.Settings.Default.WithFormatDefaultValues(true));
        recorder.Append("tray.jsonl", $"{{\"type\":\"{message.Descriptor.Name}\",\"message\":{formatter.Format(message)}}}");
        return Task.FromResult(new TrayAcknowledgement { Received = true });
    }
}
