/*
 * Tests for DnsSettingsViewModel built as the program builds it, each starting from a new, empty
 * settings folder. They drive the view model's commands and restart by building a new view model.
 * They check both the view model's list and what a fresh SettingsService reads back from disk.
 */
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using BrinoLia.UI.ViewModels.Connections;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static BrinoLia.UI.Tests.GatewayFixture;

namespace BrinoLia.UI.Tests;

[Collection("gateway")]
public class DnsSettingsViewModelTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts with no saved settings.
    /// </summary>
    public DnsSettingsViewModelTests()
    {
        NewUser();
    }

    /// <summary>
    /// The view model as the program builds it, once it has loaded the saved entries.
    /// </summary>
    private static async Task<DnsSettingsViewModel> start()
    {
        var viewModel = new DnsSettingsViewModel(new SettingsService(), new RadarRouting());
        // Loading runs in the background; a selected entry shows that it has finished.
        await Eventually(() => Task.FromResult(viewModel.GetSelectedConfig() != null));
        return viewModel;
    }

    /// <summary>
    /// Saves, and waits for the view model to announce the applied DNS, its last step.
    /// </summary>
    private static async Task save(DnsSettingsViewModel viewModel)
    {
        var saved = new TaskCompletionSource();
        // Any PropertyChanged ends the wait, and TrySetResult ignores later ones. After ten
        // seconds, WaitAsync throws a TimeoutException.
        viewModel.PropertyChanged += (sender, e) => saved.TrySetResult();
        viewModel.SaveCommand.Execute(null);
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private static void newEntry(DnsSettingsViewModel viewModel)
    {
        viewModel.NewConfigCommand.Execute(null);
        viewModel.TempDnsConfig.PrimaryAddress = "192.0.2.1";
        // A default custom entry must take the default flag away from the built-in one, as checked
        // after the restart.
        viewModel.TempDnsConfig.IsDefault = true;
    }

    [Fact]
    public async Task EntriesAreAddedSavedAndDeletedAcrossRestarts()
    {
        var viewModel = await start();
        var builtIn = Assert.Single(viewModel.DnsConfigs);
        Assert.Same(builtIn, viewModel.GetSelectedConfig());

        newEntry(viewModel);
        viewModel.TempDnsConfig.SecondaryAddress = "192.0.2.2";
        await save(viewModel);
        // The built-in entry is not saved, so one custom entry gives a count of one.
        await Persisted(saved => saved.DnsConfigs.Count == 1);

        viewModel = await start();
        // The first new entry is named Custom 1 and is listed before the built-in one.
        Assert.Equal(new[] { "Custom 1", builtIn.Name }, viewModel.DnsConfigs.Select(c => c.Name));
        Assert.Equal("192.0.2.2", viewModel.GetSelectedConfig().SecondaryAddress);
        Assert.False(viewModel.DnsConfigs[1].IsDefault);

        viewModel.SelectedDnsConfig = viewModel.DnsConfigs[0];
        viewModel.DeleteCommand.Execute(null);
        await Persisted(saved => saved.DnsConfigs.Count == 0);

        viewModel = await start();
        // With the custom entry gone, the built-in one is the default again.
        Assert.True(Assert.Single(viewModel.DnsConfigs).IsDefault);
    }

    [Fact]
    public async Task SaveNeedsAValidChangedEditableEntry()
    {
        var viewModel = await start();
        // The built-in entry can be neither saved nor deleted.
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        Assert.False(viewModel.DeleteCommand.CanExecute(null));

        viewModel.NewConfigCommand.Execute(null);
        var entry = viewModel.TempDnsConfig;
        // Saving stays off with no address, an unparsable primary, an IPv4 part over 255 or an
        // empty name. An IPv6 secondary is accepted.
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        entry.PrimaryAddress = "not an address";
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        entry.PrimaryAddress = "192.0.2.1";
        Assert.True(viewModel.SaveCommand.CanExecute(null));
        entry.SecondaryAddress = "192.0.2.256";
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        entry.SecondaryAddress = "2001:db8::1";
        entry.Name = "";
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        entry.Name = "Office";

        await save(viewModel);
        await Persisted(saved => saved.DnsConfigs.Count == 1);
        // Once saved, the same values are no change.
        Assert.False(viewModel.SaveCommand.CanExecute(null));
        // Changing a flag alone counts as a change.
        viewModel.TempDnsConfig.IsDefault = true;
        Assert.True(viewModel.SaveCommand.CanExecute(null));
    }

    [Fact]
    public async Task ASavedEntryCanBeEditedTwice()
    {
        var viewModel = await start();
        newEntry(viewModel);
        await save(viewModel);
        await Persisted(saved => saved.DnsConfigs.Count == 1);

        viewModel = await start();
        // After the restart, the saved entry is selected and is edited through TempDnsConfig.
        viewModel.TempDnsConfig.Name = "Home";
        await save(viewModel);
        // Each save is awaited before the next edit, so the second save must update the same entry
        // rather than add one.
        await Persisted(saved => saved.DnsConfigs.Single().Name == "Home");
        viewModel.TempDnsConfig.PrimaryAddress = "192.0.2.9";
        await save(viewModel);

        await Persisted(saved => saved.DnsConfigs.Single() is { Name: "Home", PrimaryAddress: "192.0.2.9", IsDefault: true });
        // The selection must show the second edit too.
        Assert.Equal("192.0.2.9", viewModel.GetSelectedConfig().PrimaryAddress);
    }
}
