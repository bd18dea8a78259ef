/*
 * Main window code-behind: its panels bind to the injected view models, and its buttons call the
 * shared Connection. Ping and Connect act on the Server selected in ServerList and do nothing when
 * nothing is selected.
 */
using BrinoLia.UI.Models;
using BrinoLia.UI.Services;
using BrinoLia.UI.Tools;
using BrinoLia.UI.ViewModels;
using BrinoLia.UI.ViewModels.Connections;
using System.Windows;

namespace BrinoLia.UI.Windows
{
    public partial class MainWindow : Window
    {
        private readonly Connection connection;

        public MainWindow(RadarRouting radarRouting, Connection connection, DnsSettingsViewModel dnsSettings, NotificationViewModel notifications)
        {
            InitializeComponent();
            this.connection = connection;
            ServersPanel.DataContext = connection;
            DnsPanel.DataContext = dnsSettings;
            NotificationPanel.DataContext = notifications;
            // The list is fetched once the window has loaded, so construction does not wait on the
            // gateway.
            Loaded += async (sender, e) => ServerList.ItemsSource = await radarRouting.GetServerList();
        }

        private async void Ping_Click(object sender, RoutedEventArgs e)
        {
            if (ServerList.SelectedItem is Server server)
            {
                PingText.Text = $"{await connection.PingTheUrlAsync(server)} ms";
            }
        }

        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            if (ServerList.SelectedItem is Server server)
            {
                // GetConfig comes before Start, the same order the tests follow.
                await connection.GetConfig(server);
                await connection.Start();
            }
        }

        private async void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // The gateway session ends before the connection stops; after that, the gateway
            // refuses keep-alives for the session.
            await connection.DisconnectUser();
            await connection.Stop();
        }
    }
}
