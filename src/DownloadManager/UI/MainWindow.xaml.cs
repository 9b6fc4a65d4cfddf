/*
 * Code-behind for the main window. It installs its view model as the data context and wires the
 * update, exit and load handlers. In portable mode, it hides the settings button and makes the
 * close button exit. Otherwise closing only minimizes the window and removes it from the taskbar,
 * so the process keeps running. When started minimized, the window hides itself once it has
 * loaded.
 */
using DownloadManager.UI.Core.Helpers;
using DownloadManager.UI.ViewModels;
using DownloadManager.UI.Views;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DownloadManager.UI
{
    public partial class MainWindow : BaseMainViewModel
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MainWindow));

        private MainWindowViewModel viewModel;

        /// <summary>
        /// The setter also replaces DataContext, so bindings follow whichever view model is
        /// assigned.
        /// </summary>
        public MainWindowViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                viewModel = value;
                DataContext = viewModel;
            }
        }
        
        public MainWindow()
        {
            InitializeComponent();
            ViewModel = new MainWindowViewModel();
            // Dispatcher.Invoke runs DoUpdate(true) on this window's thread, whichever thread
            // raises the update event.
            App.UpdaterInstance.CheckForUpdatesUpdateAvailable += (sender, e) => Dispatcher.Invoke(() => App.UpdaterInstance.DoUpdate(true));

            this.Loaded += MainWin_Loaded;
            ViewSettings.ExitButtonClicked += ViewSettings_ExitButtonClicked;

            if(App.IsPortbleApp)
            {
                btnSettingItemImage.IsEnabled = false;
                btnSettingItemImage.Visibility = Visibility.Hidden;
            }
            // Loads the partner's icon from the themes folder under the base directory. A missing
            // or unreadable file leaves the default icon in place.
            try
            {
                var uri = new Uri(App.CurrentDirectory + @"Themes/" + PartnerHelper.determinePartner() + @"/icon.ico");
                Icon = BitmapFrame.Create(uri);
            }
            catch (Exception)
            {
                return;
            }
        }

        private void ViewSettings_ExitButtonClicked(object sender, EventArgs e)
        {
            base.CloseApplication(true);
        }

        private void MinimizeButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PerformApplicationClose();
        }

        /// <summary>
        /// In portable mode the application closes. Otherwise the window is minimized and removed
        /// from the taskbar, and the process keeps running.
        /// </summary>
        void PerformApplicationClose()
        {
            if(App.IsPortbleApp)
            {
                base.CloseApplication(true);
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }
        
        /// <summary>
        /// Hides the window after minimizing it, so it stays invisible until something calls
        /// ShowWindow.
        /// </summary>
        private void MainWin_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.StartMinimized)
            {
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;

                this.Hide();
            }
        }

        /// <summary>
        /// Moves the window by the drag offsets, so dragging the thumb drags the whole window.
        /// </summary>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            this.Top = this.Top + e.VerticalChange;
            this.Left = this.Left + e.HorizontalChange;
        }
    }
}
