using System.Windows;

namespace BrinoLia.UI.Windows
{
    public static class BrinoLiaMessageBox
    {
        /// <summary>
        /// rightToLeft shows the text right-aligned and read right to left, as Persian text needs.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, bool rightToLeft)
        {
            var options = rightToLeft ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : MessageBoxOptions.None;
            return MessageBox.Show(text, caption, button, MessageBoxImage.None, MessageBoxResult.None, options);
        }
    }
}
