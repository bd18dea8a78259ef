using BrinoLia.UI.Interfaces;
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using BrinoLia.UI.ViewModels;
using BrinoLia.UI.ViewModels.Connections;
using BrinoLia.UI.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace BrinoLia.UI
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var services = new ServiceCollection();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<RadarRouting>();
            // Built with the RadarRouting, so its status polling runs.
            services.AddSingleton(provider => new Connection(provider.GetRequiredService<RadarRouting>()));
            services.AddSingleton<DnsSettingsViewModel>();
            services.AddSingleton<NotificationViewModel>();
            services.AddSingleton<UpdaterViewModel>();
            services.AddTransient<UpdaterWindow>();
            services.AddSingleton<MainWindow>();
            var serviceProvider = services.BuildServiceProvider();

            // The view models call the gateway from their constructors, so they are resolved
            // only once a working gateway is chosen.
            await serviceProvider.GetRequiredService<RadarRouting>().FindWorkingDomain();
            // Shown first: UpdaterViewModel makes MainWindow the owner of UpdaterWindow.
            serviceProvider.GetRequiredService<MainWindow>().Show();
            await serviceProvider.GetRequiredService<UpdaterViewModel>().CheckForUpdate();
        }
    }
}
