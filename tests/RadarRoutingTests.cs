/*
 * Tests for RadarRouting against a running gateway: picking a host that answers, building the
 * server list, social links and the update offer. Expected values come from the gateway's data
 * file as GatewayFixture reads it.
 */
using BrinoLia.UI.Tools;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static BrinoLia.UI.Tests.GatewayFixture;

namespace BrinoLia.UI.Tests;

[Collection("gateway")]
public class RadarRoutingTests
{
    private readonly RadarRouting radarRouting = new RadarRouting();

    [Fact]
    public async Task FindWorkingDomainTakesTheFirstHostThatAnswers()
    {
        // WRoute is static, so it is reset first; otherwise a value left by another test could
        // make this test pass.
        RadarRouting.WRoute = "unset.example";

        await radarRouting.FindWorkingDomain();

        Assert.Equal("Gw.vpnservice.example", RadarRouting.WRoute);
    }

    [Fact]
    public async Task ServerListComesFromTheGateway()
    {
        await radarRouting.GetServerList();
        // A second call, as on a refresh, gives the list again and not twice over.
        var servers = await radarRouting.GetServerList();
        Assert.Equal(Data["servers"].Count(), servers.Count);
        var radarDns = await radarRouting.GetRadarDns();

        foreach (var expected in Data["servers"])
        {
            var dns = expected["dns"].ToObject<string[]>();
            var server = servers.First(s => s.Url.EndsWith("/getWGKey/" + expected["region"]));
            // The location must match ignoring case, yet must begin with an upper-case letter.
            Assert.Equal((string)expected["loc"], server.Location, ignoreCase: true);
            Assert.True(char.IsUpper(server.Location[0]));
            // The first DNS address becomes the primary.
            Assert.Equal(dns[0], server.Dns);
            // A single address is both primary and secondary.
            Assert.Equal(dns[^1], server.SecondaryDns);
            Assert.Equal((string)expected["ping_ip"], server.PingIP);
            // GetRadarDns must list each server's URL with its DNS addresses in the same order.
            Assert.Contains(radarDns.result, r => r.domain == server.Url && r.dns.SequenceEqual(dns));
        }
    }

    [Fact]
    public async Task SocialLinksComeFromTheGatewayOrTheDefaultSite()
    {
        var socials = await radarRouting.GetAllSocialMedia();

        // Names come in the gateway's order. A known name gives its link, and an unknown one gives
        // the default site.
        Assert.Equal(Data["socials"].Select(s => (string)s["name"]), socials.result.Select(s => s.name));
        Assert.Equal((string)Data["socials"][1]["link"], await radarRouting.GetSelectedSocialMedia("panco"));
        Assert.Equal("www.vpnservice.example", await radarRouting.GetSelectedSocialMedia("no such network"));
    }

    [Fact]
    public async Task UpdateIsOfferedFromTheGateway()
    {
        var update = await radarRouting.GetUpdateResponse();

        Assert.Equal((string)Data["update"]["currentversion"], update.result.windows.currentversion);
        // The update link is the /update path on the chosen gateway host.
        Assert.Equal("https://Gw.vpnservice.example/update", radarRouting.GetUpdateLink());
        // The offered link must download a non-empty file through the shared client.
        var installer = await RadarHttpClient.GetInstance().Client.GetByteArrayAsync(update.result.windows.link);
        Assert.NotEmpty(installer);
    }
}
