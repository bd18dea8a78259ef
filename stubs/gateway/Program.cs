// Stand-in for the VPN gateway, a server that can't be had here. It serves, over HTTPS on
// 127.0.0.1:443, the calls that BrinoLia.UI makes; stubs/setup.sh points the gateway host names
// at this machine and makes the certificate it uses. Servers, socials, messages, the kill-switch
// status and the update version come from gateway.json beside it.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway.json")))!;
var certificate = X509Certificate2.CreateFromPemFile("/usr/local/share/ca-certificates/brinolia-gateway.crt", "/etc/ssl/private/brinolia-gateway.key");

var builder = WebApplication.CreateBuilder(args);
// Keys are sent as written, as the gateway sends them.
builder.Services.ConfigureHttpJsonOptions(json => json.SerializerOptions.PropertyNamingPolicy = null);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
var app = builder.Build();

static string NewKey()
{
    // A WireGuard key: 32 random bytes, clamped as Curve25519 private keys are.
    var key = RandomNumberGenerator.GetBytes(32);
    key[0] &= 248;
    key[31] = (byte)((key[31] & 127) | 64);
    return Convert.ToBase64String(key);
}

var update = data["update"]!;
var servers = data["servers"]!.AsArray().Select(server => server!).ToList();
var serverKeys = servers.ToDictionary(server => (string)server["region"]!, _ => NewKey());
var sessions = new ConcurrentDictionary<string, Session>();
var nextWgid = 0;

app.MapGet("/", () => "BrinoLia gateway");

app.MapGet("/list", (HttpRequest request) => new
{
    isSuccess = true,
    message = "",
    result = servers.Select(server => new
    {
        dns = server["dns"],
        domain = $"https://{request.Host}/getWGKey/{server["region"]}",
        loc = (string)server["loc"]!,
        ping_ip = (string)server["ping_ip"]!,
    }),
});

// Each key request opens a session with its own ids, address and keys.
app.MapGet("/getWGKey/{region}", (string region, HttpRequest request) =>
{
    if (!serverKeys.TryGetValue(region, out var publicKey))
    {
        return Results.NotFound(new { isSuccess = false, message = "unknown region" });
    }
    var wgid = Interlocked.Increment(ref nextWgid);
    var uid = Guid.NewGuid().ToString("N");
    var session = new Session($"10.8.{wgid / 250}.{wgid % 250 + 2}/32");
    sessions[$"{uid}/{wgid}"] = session;
    return Results.Ok(new
    {
        isSuccess = true,
        message = "",
        result = new
        {
            ip = session.Ip,
            private_key = NewKey(),
            psk = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
            settings = new { endpoint = $"{request.Host.Host}:51820", public_key = publicKey },
            uid,
            wgid,
        },
    });
});

app.MapGet("/getSettings", () => new { isSuccess = true, message = "", result = new { routes = (string)data["routes"]! } });

app.MapGet("/keepalive/{uid}/{wgid:int}", (string uid, int wgid) =>
{
    if (!sessions.TryGetValue($"{uid}/{wgid}", out var session))
    {
        return Results.NotFound(new { isSuccess = false, message = "unknown session" });
    }
    var keepAlives = Interlocked.Increment(ref session.KeepAlives);
    return Results.Ok(new { isSuccess = true, message = "", result = new { uid, wgid, ip = session.Ip, keepalives = keepAlives } });
});

app.MapGet("/disconnect/{uid}/{wgid:int}", (string uid, int wgid) =>
    sessions.TryRemove($"{uid}/{wgid}", out _)
        ? Results.Ok(new { isSuccess = true, message = "disconnected" })
        : Results.NotFound(new { isSuccess = false, message = "unknown session" }));

app.MapGet("/killswitch", () => new { isSuccess = true, result = new { type = (string)data["killswitch"]! } });

app.MapGet("/socials", () => new { isSuccess = true, result = data["socials"] });

// The messages newer than state, and the newest id as the new state.
app.MapGet("/notifications/w", (int state) =>
{
    var messages = data["messages"]!.AsArray().Where(message => (int)message!["id"]! > state).ToList();
    return new
    {
        StatusCode = "1",
        result = new
        {
            messages = messages.Select(message => new { date = (string)message!["date"]!, title = (string)message["title"]!, message = (string)message["message"]! }),
            newState = messages.Count == 0 ? state : messages.Max(message => (int)message!["id"]!),
        },
    };
});

app.MapGet("/update", (HttpRequest request) => new
{
    isSuccess = true,
    result = new { windows = new { currentversion = (string)update["currentversion"]!, link = $"https://{request.Host}/files/{update["file"]}" } },
});

app.MapGet("/files/{name}", (string name) => name == (string)update["file"]!
    ? Results.Bytes(Encoding.UTF8.GetBytes($"Stand-in installer for version {update["currentversion"]}\n"), "application/octet-stream")
    : Results.NotFound());

app.Run();

class Session(string ip)
{
    public string Ip { get; } = ip;
    public int KeepAlives;
}
