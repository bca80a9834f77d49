/*
 * Upload entry control that shows the front and back thumbnails, a status text and an owner name
 * for one upload item. Its delete button raises DeleteRequested with the item's id and both image
 * paths in UploadDataEventArgs.
 */
using System.Windows.Controls;
using System.Windows;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// Carries the id and both image paths from the control to the delete handler.
    /// </summary>
    public class UploadDataEventArgs
    {
        public long Id { get; private set; }
        public string ForeImage { get; private set; }
        public string BackImage { get; private set; }

        public UploadDataEventArgs(long id, string foreImage, string backImage)
        {
            Id = id;
            ForeImage = foreImage;
            BackImage = backImage;
        }
    }

    /// <summary>
    /// UploadDataControl.xaml の相互作用ロジック
    /// </summary>
    public partial class UploadDataControl : UserControl
    {
        public event UploadDataEventHandler DeleteRequested;

        public long UploadDataId { get; private set; }

        public string ForeImagePath
        {
            get
            {
                return ForeImage.ImagePath;
            }
        }

        public string BackImagePath
        {
            get
            {
                return BackImage.ImagePath;
            }
        }

        public UploadDataControl()
        {
            InitializeComponent();

            StatusDispField.Content = "";
            OwnerNameDispField.Content = "";

            DeleteButton.Click += DeleteButton_Click;
        }

        public void SetData(long uploadDataId, string foreImage, string backImage, string status, string ownerName)
        {
            UploadDataId = uploadDataId;
            ForeImage.SetImage(foreImage);
            BackImage.SetImage(backImage);
            // If either image failed to load, the given status is replaced with
            // UploadStatusMessage07.
            StatusDispField.Content = ( ForeImage.IsExist && BackImage.IsExist ) ? status: Properties.Resources.UploadStatusMessage07;
            OwnerNameDispField.Content = Utility.GetWpfUnderscoreEscapeString(ownerName);
        }

        public void UpdateStatus(string status)
        {
            // Overwrites the status text, including the replacement that SetData shows when an
            // image failed to load.
            StatusDispField.Content = status;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The paths come from the thumbnails, so they are the paths last given to SetData even
            // if those images failed to load.
            if (DeleteRequested != null) DeleteRequested(this, new UploadDataEventArgs(UploadDataId, ForeImagePath, BackImagePath));
        }
    }
}
