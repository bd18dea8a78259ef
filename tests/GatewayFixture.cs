using BrinoLia.UI.Models;
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BrinoLia.UI.Tests;

/// <summary>
/// Starts the gateway stand-in unless it already answers, and puts the xdg-open stand-in on the PATH.
/// </summary>
public sealed class GatewayFixture : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    public static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "gateway", "gateway.json")));
    private readonly Process gateway;

    public GatewayFixture()
    {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        if (Answers())
        {
            return;
        }
        gateway = Process.Start("dotnet", $"run --project \"{Path.Combine(Root, "stubs", "gateway")}\"");
        for (int i = 0; i < 240 && !Answers(); i++)
        {
            Thread.Sleep(500);
        }
    }

    private static bool Answers()
    {
        try
        {
            return RadarHttpClient.GetInstance().Client.GetAsync("https://gw.vpnservice.example/").Result.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public void Dispose()
    {
        gateway?.Kill(true);
    }

    /// <summary>
    /// Points the settings service at a new, empty folder: what a new user has.
    /// </summary>
    public static void NewUser()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    /// <summary>
    /// Waits up to ten seconds for what the view models and timers do without being awaited.
    /// </summary>
    public static async Task Eventually(Func<Task<bool>> condition)
    {
        for (int i = 0; i < 100; i++)
        {
            try
            {
                if (await condition())
                {
                    return;
                }
            }
            catch
            {
                // A file still being written or a request still failing: try again.
            }
            await Task.Delay(100);
        }
        Assert.True(await condition());
    }

    /// <summary>
    /// Waits until the settings, as a new start of the program reads them, meet the condition.
    /// </summary>
    public static Task Persisted(Func<AppSettings, bool> condition)
    {
        return Eventually(async () =>
        {
            var settings = new SettingsService();
            await settings.LoadAsync();
            return condition(settings.Current);
        });
    }
}

[CollectionDefinition("gateway")]
public class GatewayCollection : ICollectionFixture<GatewayFixture>
{
}
