// Aizvietotājs pakotnei Hardcodet.NotifyIcon.Wpf, kas šeit nav pieejama: tikai tie
// TaskbarIcon un BalloonIcon locekļi, ko programma izsauc; darbu veic H.NotifyIcon.Wpf.
using System;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// Ikona tiek parādīta uzreiz, arī ja tā ir tikai programmas resursos
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            Dispatcher.Invoke(() => ShowNotification(title, message, (NotificationIcon)symbol));
        }
    }
}
