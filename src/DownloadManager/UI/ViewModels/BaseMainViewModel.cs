using System;
using System.Windows;
using DownloadManager.UI.Core.Model;

namespace DownloadManager.UI.ViewModels
{
    /// <summary>
    /// The main window's base: brings the window back when another instance, the local service or
    /// the tray asks for it, and closes the application.
    /// </summary>
    public class BaseMainViewModel : Window
    {
        public event EventHandler ShowWindowTriggered;

        public void ShowWindow(string url, bool launchDownloads, string source)
        {
            this.Show();
            this.ShowInTaskbar = true;
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }

            this.Activate();
            this.ShowWindowTriggered?.Invoke(this, new WindowEventArgs { FileDownloadUrl = url, LaunchDownloads = launchDownloads, Source = source });
        }

        public void CloseApplication(bool shutdown)
        {
            this.Close();
            if (shutdown)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
