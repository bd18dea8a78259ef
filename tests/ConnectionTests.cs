/*
 * Integration tests for Connection against a running gateway. Each connecting test starts a
 * connection on the first listed server, then reads the session's ids back out of the disconnect
 * address so it can call the gateway itself. Together the tests cover the written config file,
 * timer keep-alives, disconnecting, the kill-switch status and ping times.
 */
using BrinoLia.UI.Models;
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static BrinoLia.UI.Tests.GatewayFixture;

namespace BrinoLia.UI.Tests;

/// <summary>
/// Tests in one xUnit collection share the GatewayFixture and never run in parallel with one
/// another.
/// </summary>
[Collection("gateway")]
public class ConnectionTests
{
    private readonly RadarRouting radarRouting = new RadarRouting();

    private async Task<(Connection connection, Server server)> connect()
    {
        var connection = new Connection(radarRouting);
        var server = (await radarRouting.GetServerList()).First();
        await connection.GetConfig(server);
        await connection.Start();
        return (connection, server);
    }

    /// <summary>
    /// The session's ids, read back from the address that a disconnect would call.
    /// </summary>
    private static (string uid, int wgid, string gateway) session(Connection connection)
    {
        // For a path such as /disconnect/abc/7 the segments are "/", "disconnect/", "abc/" and
        // "7". Index 2 without its slash is therefore the uid, and index 3 is the wgid.
        var parts = new Uri(connection.DisconnectUserString()).Segments;
        // GetLeftPart with Authority keeps the scheme and host of the server's URL and drops the
        // path.
        return (parts[2].TrimEnd('/'), int.Parse(parts[3]), new Uri(connection.SelectedServer.Url).GetLeftPart(UriPartial.Authority));
    }

    [Fact]
    public async Task ConnectWritesTheIssuedConfigAndKeepsTheSessionAlive()
    {
        var (connection, server) = await connect();
        var (uid, wgid, gateway) = session(connection);

        // Each keep-alive the test sends counts too; more than those means the timer's reached it.
        var ownCalls = 0;
        JObject alive = null;
        await Eventually(async () =>
        {
            ownCalls++;
            alive = JObject.Parse(await radarRouting.KeepAliveUser(uid, wgid, gateway));
            return (int)alive["result"]["keepalives"] > ownCalls;
        });
        // The config file is read only after Stop, so the test relies on the file outlasting the
        // connection.
        await connection.Stop();

        // Each value is everything after the first '=', so base64 padding survives: "PresharedKey
        // = ab==" gives "ab==". A repeated key would make ToDictionary throw.
        var config = File.ReadAllLines(connection.configFile).Where(l => l.Contains(" = ")).ToDictionary(l => l.Split('=')[0].Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
        Assert.Equal(32, Convert.FromBase64String(config["PrivateKey"]).Length);
        Assert.Equal((string)alive["result"]["ip"], config["Address"]);
        Assert.Equal(server.Dns, config["DNS"]);
        Assert.Equal(32, Convert.FromBase64String(config["PublicKey"]).Length);
        Assert.Equal(32, Convert.FromBase64String(config["PresharedKey"]).Length);
        Assert.Equal(new Uri(server.Url).Host + ":51820", config["Endpoint"]);
        Assert.Equal((string)Data["routes"], config["AllowedIPs"]);
    }

    [Fact]
    public async Task DisconnectEndsTheSession()
    {
        var (connection, _) = await connect();
        var (uid, wgid, gateway) = session(connection);
        Assert.Equal($"{gateway}:443/disconnect/{uid}/{wgid}", connection.DisconnectUserString());

        await connection.DisconnectUser();
        await connection.Stop();

        // The gateway refuses keep-alives for a session it no longer knows.
        await Assert.ThrowsAsync<HttpRequestException>(() => radarRouting.KeepAliveUser(uid, wgid, gateway));
    }

    [Fact]
    public async Task StatusCodeFollowsTheKillSwitch()
    {
        var connection = new Connection(radarRouting);

        // StatusCode changes in the background, so the test polls until it matches the gateway's
        // kill-switch value.
        await Eventually(() => Task.FromResult(connection.StatusCode == (int)Data["killswitch"]));
    }

    [Fact]
    public async Task PingGivesMillisecondsOr999WhenItThrows()
    {
        var connection = new Connection();

        // Loopback must answer in under 999 ms, and a .invalid name never resolves, which yields
        // exactly 999.
        Assert.InRange(await connection.PingTheUrlAsync(new Server { PingIP = "127.0.0.1" }), 0, 998);
        Assert.Equal(999, await connection.PingTheUrlAsync(new Server { PingIP = "no-such-host.invalid" }));
    }
}
