/*
 * Code-behind for a WPF view that exposes its inputs as dependency properties so a parent can bind
 * them. There are three command slots (cancel, download, open folder picker) and three strings
 * (URL, file name and file location). Hyperlink clicks inside the view are handed to
 * Process.Start.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DownloadManager.UI.Commands;

namespace DownloadManager.UI.Views
{
    public partial class AddItemView
    {
        /// <summary>
        /// Command properties default to null, so the matching button has no action until a binding
        /// or the owner supplies a RelayCommand.
        /// </summary>
        public static readonly DependencyProperty CancelClickProperty = DependencyProperty.Register("CancelClick",
            typeof(RelayCommand), typeof(AddItemView), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DownloadClickProperty = DependencyProperty.Register("DownloadClick",
            typeof(RelayCommand), typeof(AddItemView), new UIPropertyMetadata(null));

        public static readonly DependencyProperty OpenFolderPickerClickProperty =
            DependencyProperty.Register("OpenFolderPickerClick", typeof(RelayCommand), typeof(AddItemView),
                new UIPropertyMetadata(null));

        /// <summary>
        /// String properties default to an empty string rather than null, so readers can use them
        /// before any binding runs.
        /// </summary>
        public static readonly DependencyProperty FileLocationProperty = DependencyProperty.Register("FileLocation",
            typeof(string), typeof(AddItemView), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
            typeof(string), typeof(AddItemView), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string),
            typeof(AddItemView), new PropertyMetadata(string.Empty));

        public AddItemView()
        {
            InitializeComponent();
        }

        public RelayCommand CancelClick
        {
            // WPF bindings call SetValue directly and skip these CLR wrappers. Any logic added to
            // a getter or setter would not run for bound updates.
            get { return (RelayCommand) GetValue(CancelClickProperty); }
            set { SetValue(CancelClickProperty, value); }
        }

        public RelayCommand DownloadClick
        {
            get { return (RelayCommand) GetValue(DownloadClickProperty); }
            set { SetValue(DownloadClickProperty, value); }
        }

        public RelayCommand OpenFolderPickerClick
        {
            get { return (RelayCommand) GetValue(OpenFolderPickerClickProperty); }
            set { SetValue(OpenFolderPickerClickProperty, value); }
        }

        /// <summary>
        /// Bindable(true) marks the property as a binding target for designers. Runtime binding
        /// works through the dependency property either way.
        /// </summary>
        [Bindable(true)]
        public string FileLocation
        {
            get { return (string) GetValue(FileLocationProperty); }
            set { SetValue(FileLocationProperty, value); }
        }

        [Bindable(true)]
        public string FileName
        {
            get { return (string) GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        [Bindable(true)]
        public string Url
        {
            get { return (string) GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The navigation target is passed to Process.Start as text, so the link opens outside
            // this view instead of navigating within it.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
