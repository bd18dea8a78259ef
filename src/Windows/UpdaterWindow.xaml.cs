/*
 * Only loads its XAML; it is registered transient, so each resolve gives a new window.
 */
using System.Windows;

namespace BrinoLia.UI.Windows
{
    public partial class UpdaterWindow : Window
    {
        public UpdaterWindow()
        {
            InitializeComponent();
        }
    }
}
