/*
 * Code-behind for a settings page with three panels (settings, about, feedback), where only one
 * panel is visible at a time. The constructor loads stored user settings into the controls. Most
 * change handlers then call SaveSettings, which copies the accelerator choice, core count, two
 * checkboxes and folder text into Properties.Settings.Default and saves them. The run-at-startup
 * checkbox goes to InstallerService instead. Links open pages through Process.Start, and the exit
 * link raises ExitButtonClicked for the owner.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using DownloadManager.UI.Commands;
using DownloadManager.UI.Core.Services;
using DownloadManager.UI.Properties;
using log4net;
using Microsoft.Win32;
using CheckBox = System.Windows.Controls.CheckBox;

namespace DownloadManager.UI.Views
{
    public partial class SettingsView
    {
        /// <summary>
        /// One logger shared by all instances. Load and save failures are logged here instead of
        /// being rethrown, so the page keeps working.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(SettingsView));

        public static readonly DependencyProperty BackClickProperty = DependencyProperty.Register("BackClick",
            typeof(RelayCommand), typeof(SettingsView), new UIPropertyMetadata(null));

        /// <summary>
        /// Setting controls in LoadSettings fires the Checked and SelectionChanged handlers. While
        /// this is true, SaveSettings returns early, so half-loaded values are not written back.
        /// Each view keeps its own flag, true until it finishes constructing.
        /// </summary>
        private bool _isInstantiating = true;
        /// <summary>
        /// Raised by the exit link. Owners subscribe to close or hide the page.
        /// </summary>
        public event EventHandler ExitButtonClicked;

        public SettingsView()
        {
            InitializeComponent();
            // Construction starts on the settings panel, using the same three-way toggle as the
            // navigation handlers.
            AboutGrid.Visibility = Visibility.Hidden;
            SettingsGrid.Visibility = Visibility.Visible;
            FeedbackGrid.Visibility = Visibility.Hidden;
            // If LoadSettings throws partway, it logs the error and construction continues.
            // Controls set before the failure keep their loaded values, and the rest keep their
            // XAML values.
            LoadSettings();
            _isInstantiating = false;
        }

        public RelayCommand BackClick
        {
            get { return (RelayCommand) GetValue(BackClickProperty); }
            set { SetValue(BackClickProperty, value); }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Returns to the settings panel by hiding the about and feedback grids.
            AboutGrid.Visibility = Visibility.Hidden;
            SettingsGrid.Visibility = Visibility.Visible;
            FeedbackGrid.Visibility = Visibility.Hidden;
        }

        private void FeedbackTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Delegates to the send-feedback handler, so both feedback links open the same page.
            SendFeedbackTextblock_MouseDown(sender, e);
        }

        private void AboutTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AboutGrid.Visibility = Visibility.Visible;
            SettingsGrid.Visibility = Visibility.Hidden;
            FeedbackGrid.Visibility = Visibility.Hidden;
        }

        private void PrivacyPolicyTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each link handler passes a fixed web address to Process.Start.
            var calmevikPrivacyPolicyUrl = "https://www.calmevik.example/privacy-policy";
            Process.Start(calmevikPrivacyPolicyUrl);
        }

        private void EulaTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var calmevikEulaUrl = "https://www.calmevik.example/terms-of-use";
            Process.Start(calmevikEulaUrl);
        }

        private void SendFeedbackTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var feedbackUrl = "https://www.calmevik.example/give-feedback?product=dc";
            Process.Start(feedbackUrl);
        }

        private void SaveDownloadsToFolderCheckBox_ToggleChecked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;

            // A null (indeterminate) or false check state hides the folder panel, and only true
            // shows it. Hidden keeps the panel's layout space reserved.
            PanelDownloadFolder.Visibility = !cb.IsChecked.HasValue || !cb.IsChecked.Value
                ? Visibility.Hidden
                : Visibility.Visible;

            SaveSettings();
        }


        private void TextBoxDefaultDownloadFolder_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The using block disposes the Windows Forms dialog. Cancelling leaves the text box
            // and the stored settings unchanged.
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    TextBoxDefaultDownloadFolder.Text = folderBrowserDialog.SelectedPath;
                    SaveSettings();
                }
            }
        }

        private void AutoLaunchDownloadsCheckBox_ToggleChecked(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void RunAtStartupCheckBox_ToggleChecked(object sender, RoutedEventArgs e)
        {
            // A null check state counts as false.
            bool canRunOnStartup = RunAtStartupCheckBox.IsChecked != null && RunAtStartupCheckBox.IsChecked.Value;
            // This setting goes to InstallerService rather than SaveSettings. It does not check
            // _isInstantiating, so it also runs when LoadSettings sets the checkbox.
            InstallerService.RunOnStartUp(canRunOnStartup, "Calmevik Download Companion");
        }

        private void DownloadAcceleratorComboBox_Selected(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void SaveSettings()
        {
            if (_isInstantiating)
            {
                return;
            }

            try
            {
                // Index 0 saves true. Any other index saves false, including -1 when nothing is
                // selected.
                Properties.Settings.Default.DownloadAccelerator = DownloadAcceleratorComboBox.SelectedIndex == 0;
                // Stores the index plus one, so index 3 saves 4 and no selection saves 1.
                // LoadSettings reverses this with Cores - 1.
                Properties.Settings.Default.Cores = CoresComboBox.SelectedIndex >= 0
                    ? CoresComboBox.SelectedIndex + 1
                    : 1;
                Properties.Settings.Default.AutoLaunchDownloads = AutoLaunchDownloadsCheckBox.IsChecked != null &&
                                                                  AutoLaunchDownloadsCheckBox.IsChecked.Value;
                Properties.Settings.Default.SaveDownloadsToFolder = SaveDownloadsToFolderCheckBox.IsChecked != null &&
                                                                    SaveDownloadsToFolderCheckBox.IsChecked.Value;
                Properties.Settings.Default.DefaultSavingFolder = TextBoxDefaultDownloadFolder.Text;
                // Writes all five values in one save. Any exception is logged and the UI carries
                // on.
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        private void LoadSettings()
        {
            try
            {
                // Mirror of the save mapping: true selects index 0 and false selects index 1.
                DownloadAcceleratorComboBox.SelectedIndex = Properties.Settings.Default.DownloadAccelerator ? 0 : 1;
                // A stored value of 4 selects index 3.
                CoresComboBox.SelectedIndex = Properties.Settings.Default.Cores - 1;
                AutoLaunchDownloadsCheckBox.IsChecked = Properties.Settings.Default.AutoLaunchDownloads;
                RunAtStartupCheckBox.IsChecked = Properties.Settings.Default.RunOnStartup;
                SaveDownloadsToFolderCheckBox.IsChecked = Properties.Settings.Default.SaveDownloadsToFolder;
                // A null or empty stored folder falls back to the registry path. That fallback is
                // only persisted when a later change triggers SaveSettings.
                TextBoxDefaultDownloadFolder.Text =
                    string.IsNullOrEmpty(Properties.Settings.Default.DefaultSavingFolder)
                        ? GetDefaultDownloadFolderPath()
                        : Properties.Settings.Default.DefaultSavingFolder;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        private string GetDefaultDownloadFolderPath()
        {
            // Reads a GUID-named value under the current user's Shell Folders key. The
            // empty-string default comes back when the key exists but lacks that value.
            var downloadFolderPath = Registry.GetValue(
                "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders",
                "{374DE290-123F-4565-9164-39C4925E467B}",
                string.Empty).ToString();
            return downloadFolderPath;
        }

        public string Version
        {
            get
            {
                // Built on every read from the executing assembly, then prefixed with "Version ".
                var version = ApplicationService.GetCurrentVersion(Assembly.GetExecutingAssembly());
                return "Version " + version;
            }
        }

        private void ExitTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscribers nothing happens. Otherwise handlers receive this view as sender.
            if (ExitButtonClicked != null)
                ExitButtonClicked(this, new EventArgs());
        }
    }
}
