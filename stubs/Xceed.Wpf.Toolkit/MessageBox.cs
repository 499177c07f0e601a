// Aizvietotājs pakotnei Extended.Wpf.Toolkit, kas šeit nav pieejama: tikai programmas
// izsauktais MessageBox.Show; darbu veic System.Windows.MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
