/*
 * Starts the WPF application by forcing software rendering, then creating and showing the main
 * window.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
namespace DownloadManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // This is set before any window exists, so the main window also renders without
            // hardware acceleration.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        }


    }

}
