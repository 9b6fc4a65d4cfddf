/*
 * Window code-behind that only loads its XAML-defined content.
 */
using System.Windows;

namespace DownloadManager.UI.Views
{
    public partial class TestWindow
    {
        public TestWindow()
        {
            InitializeComponent();
        }
    }
}
