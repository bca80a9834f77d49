using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// UploadDataListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class UploadDataListControl : UserControl
    {
        /// <summary>
        /// Deleteが要求された時に発生します。
        /// </summary>
        public event UploadDataEventHandler DeleteRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadDataListControl"/> class.
        /// </summary>
        public UploadDataListControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// データのクリア
        /// </summary>
        public void Clear()
        {
            this.WrapPanel.Children.Clear();
        }

        /// <summary>
        /// データの追加
        /// </summary>
        /// <param name="uploadDataId">UploadDataId.</param>
        /// <param name="foreImage">ForeImage.</param>
        /// <param name="backImage">BackImage.</param>
        /// <param name="status">Status.</param>
        /// <param name="ownerName">OwnerName.</param>
        public void Add(long uploadDataId, string foreImage, string backImage, string status, string ownerName)
        {
            var control = new UploadDataControl();
            control.SetData(uploadDataId, foreImage, backImage, status, ownerName);
            // Every tile reports to this one handler, so callers subscribe once to the list rather
            // than to each tile.
            control.DeleteRequested += this.UploadData_DeleteRequested;
            this.WrapPanel.Children.Add(control);
        }

        /// <summary>
        /// Update status.
        /// </summary>
        /// <param name="uploadDataId">UploadDataId.</param>
        /// <param name="status">Status.</param>
        public void UpdateStatus(long uploadDataId, string status)
        {
            // Every child is cast to UploadDataControl, so any other element in the panel throws.
            // Only the first tile with a matching id changes; no match does nothing.
            foreach (UploadDataControl control in this.WrapPanel.Children)
            {
                if (control.UploadDataId == uploadDataId)
                {
                    control.UpdateStatus(status);
                    return;
                }
            }
        }

        /// <summary>
        /// Remove data.
        /// </summary>
        /// <param name="uploadDataId">UploadDataId.</param>
        public void Remove(long uploadDataId)
        {
            UploadDataControl control = null;
            // The match is found first and removed after the loop, so the collection is not
            // changed while it is being walked; an unknown id changes nothing.
            for (int i = 0; i < this.WrapPanel.Children.Count; i++)
            {
                UploadDataControl c = (UploadDataControl)this.WrapPanel.Children[i];
                if (c.UploadDataId == uploadDataId)
                {
                    control = c;
                    break;
                }
            }

            if (control != null)
            {
                this.WrapPanel.Children.Remove(control);
            }
        }

        /// <summary>
        /// Gets a value indicating whether データがあるかどうか
        /// </summary>
        public bool HasUploadData
        {
            get
            {
                return this.WrapPanel.Children.Count > 0;
            }
        }

        /// <summary>
        /// 削除要求時の処理
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        private void UploadData_DeleteRequested(object sender, UploadDataEventArgs e)
        {
            if (this.DeleteRequested != null)
            {
                // The tile that raised the request is passed on as sender, not this list control.
                this.DeleteRequested.Invoke(sender, e);
            }
        }
    }
}
