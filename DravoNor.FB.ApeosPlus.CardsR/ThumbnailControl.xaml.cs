/*
 * Thumbnail control that loads an image file into ImageArea and records whether the load succeeded
 * in IsExist. Double-clicking hands the stored path to the shell to open.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// ThumbnailControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ThumbnailControl : UserControl
    {
        public string ImagePath { get; private set; }
        public bool IsExist { get; private set; }

        public ThumbnailControl()
        {
            InitializeComponent();

            ImageArea.MouseDoubleClick += ImageArea_MouseDoubleClick;

            IsExist = false;
        }

        public void SetImage(string imagePath)
        {
            ImagePath = imagePath;
            try
            {
                using (FileStream fs = File.OpenRead(ImagePath))
                {
                    var image = new Image();
                    var img = new BitmapImage();
                    img.BeginInit();
                    // The decode width follows the current layout width; the height follows from the
                    // image's aspect ratio. Before layout this is 0, and the image is then decoded at
                    // full size.
                    img.DecodePixelWidth = (int)ActualWidth;
                    // OnLoad reads the whole image during EndInit, so the file stream can be
                    // closed when the using block ends.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = fs;
                    img.EndInit();
                    image.Source = img;
                    ImageArea.Content = image;
                }
                IsExist = true;
            }
            catch (Exception)
            {
                ImageArea.Content = "×";
                IsExist = false;
            }
        }

        private void ImageArea_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The path is started by the shell, which opens it with its associated program;
                // any exception from this is ignored.
                System.Diagnostics.Process.Start(ImagePath);
            }
            catch (Exception)
            {

            }
        }
    }
}
