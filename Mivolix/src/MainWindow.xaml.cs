using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Mivolix
{
    /// <summary>
    /// Opens an image, shows it as VelreniaImageConv packs it for the chosen angle, format and
    /// filter, and saves the packed data.
    /// </summary>
    public partial class MainWindow : Window
    {
        VelreniaImageConv conv = new VelreniaImageConv();

        string fileName;

        public MainWindow()
        {
            InitializeComponent();
        }

        void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Images|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tif;*.tiff|All files|*.*";
            if (dlg.ShowDialog(this) == true)
            {
                // new Uri in ImageLoad needs an absolute path.
                fileName = Path.GetFullPath(dlg.FileName);
                Reload();
            }
        }

        void Settings_Changed(object sender, SelectionChangedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Loads the image again with the current settings. The combo boxes raise their first
        /// change while the window is built, before any image is open.
        /// </summary>
        void Reload()
        {
            if (fileName != null)
            {
                imgPreview.Source = conv.ImageLoad(fileName, cbAngle.SelectedIndex * 90, cbFormat.SelectedIndex, cbFilter.SelectedIndex);
            }
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "VELRENIA Image (*.mdcimg)|*.mdcimg|Hex file (*.hex)|*.hex|C Header file (*.h)|*.h";
            if (dlg.ShowDialog(this) == true)
            {
                bool header = cbHeader.IsChecked == true;
                switch (dlg.FilterIndex)
                {
                    case 1:
                        conv.SaveBinFile(dlg.FileName, header);
                        break;
                    case 2:
                        conv.SaveHexFile(dlg.FileName, header);
                        break;
                    case 3:
                        conv.SaveHFile(dlg.FileName, header);
                        break;
                }
            }
        }
    }
}
