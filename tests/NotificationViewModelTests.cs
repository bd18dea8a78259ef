/*
 * Tests for NotificationViewModel, each starting from a new, empty settings folder. The gateway's
 * messages appear newest first, dismissing one drops it from the saved list, and a restart brings
 * back what was saved. Reloading restores every gateway message without repeats. The last test
 * reads the link that xdg-open was given from the file that XDG_OPEN_LOG names.
 */
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using BrinoLia.UI.ViewModels;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static BrinoLia.UI.Tests.GatewayFixture;

namespace BrinoLia.UI.Tests;

[Collection("gateway")]
public class NotificationViewModelTests
{
    // The gateway's messages, newest first.
    private static readonly string[] newestFirst = Data["messages"]
        .OrderByDescending(m => DateTime.ParseExact((string)m["date"], "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture))
        .Select(m => (string)m["title"]).ToArray();

    public NotificationViewModelTests()
    {
        NewUser();
    }

    private static async Task shows(NotificationViewModel viewModel, params string[] titles)
    {
        // SequenceEqual checks both order and count, so a wrong order or a duplicate keeps the
        // wait going.
        await Eventually(() => Task.FromResult(viewModel.NotificationModels.Select(n => n.Title).SequenceEqual(titles)));
    }

    private static Task persisted(int count)
    {
        // The saved state must equal the highest message id whatever the count, so dismissing
        // never lowers it.
        return Persisted(saved => saved.Notifications.Count == count && saved.NotificationsState == Data["messages"].Max(m => (int)m["id"]));
    }

    [Fact]
    public async Task MessagesAreShownDismissedAndReloaded()
    {
        var viewModel = new NotificationViewModel(new SettingsService(), new RadarRouting());
        await shows(viewModel, newestFirst);
        await persisted(3);

        // Dismisses the newest message, leaving two saved.
        viewModel.CheckNotificationCommand.Execute(viewModel.NotificationModels[0]);
        await persisted(2);

        // After a restart the saved messages come back, and the gateway has none newer.
        viewModel = new NotificationViewModel(new SettingsService(), new RadarRouting());
        await shows(viewModel, newestFirst.Skip(1).ToArray());

        // Reloading brings back the dismissed one and repeats none of those listed.
        viewModel.ReloadAllMessagesCommand.Execute(null);
        await shows(viewModel, newestFirst);

        viewModel.CheckAllCommand.Execute(null);
        Assert.Empty(viewModel.NotificationModels);
        await persisted(0);

        viewModel.ReloadAllMessagesCommand.Execute(null);
        await shows(viewModel, newestFirst);
    }

    [Fact]
    public async Task LinkOpensWhatTheGatewayNames()
    {
        var opened = Path.Combine(Directory.CreateTempSubdirectory().FullName, "opened");
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", opened);
        var viewModel = new NotificationViewModel(new SettingsService(), new RadarRouting());

        viewModel.VirastyCommand.Execute(null);

        await Eventually(() => Task.FromResult(File.ReadAllText(opened).Trim() == "https://" + (string)Data["socials"][2]["link"]));
    }
}
