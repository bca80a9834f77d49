/*
 * Holds the parameters for saving a front and back card image and turns them into post fields.
 * GetPostData first calls RotateBackImage, which may overwrite the back image file so its
 * orientation matches the front, and then adds each field under its wire name. Tags arrive as tab-
 * or newline-separated text, and GetTagsXml wraps each tag in CDATA inside a list element.
 */
using log4net;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// CardsR保存要求パラメーター
	/// </summary>
	public class CardsRRequest
	{
		public string ForeImage { get; set; }
		public string BackImage { get; set; }
		public long OwnerId { get; set; }
		public int ShareId { get; set; }
		public int LanguageId { get; set; }
		public string Tags { get; set; }
		public int IsOldSrc { get; set; }

		#region ToString
		public override string ToString()
		{
			return string.Format("CardsRRequest:{{ForeImage<file>:{0},BackImage<file_back>:{1},OwnerId<owner>:{2},ShareId<share>:{3}LanguageId<lang>:{4}Tags<tag>:[{5}]IsOldSrc:{6}}}"
				, this.ForeImage
				, this.BackImage
				, this.OwnerId
				, this.ShareId
				, this.LanguageId
				, string.Join(",", (TsvToArray(this.Tags) ?? (new string[] { "" })))
				, this.IsOldSrc
			);
		}
		#endregion

		#region GetPostData
		internal PostData GetPostData()
		{
			// This must run before the files are added, because it may rewrite the back image file
			// that the post then reads.
			RotateBackImage();
			PostData postData = new PostData();
			postData.AddData("file", new FileInfo(this.ForeImage));
			postData.AddData("file_back", new FileInfo(this.BackImage));
			postData.AddData("owner", this.OwnerId);
			postData.AddData("share", this.ShareId);
			postData.AddData("lang", this.LanguageId);
			postData.AddData("tag", GetTagsXml(this.Tags));
			postData.AddData("old", this.IsOldSrc);
			return postData;
		}
		#endregion

		#region TsvToArray
		internal static string[] TsvToArray(string tsv)
		{
			if (string.IsNullOrEmpty(tsv))
			{
				return null;
			}
			// CRLF becomes LF and LF becomes tab, so "a\r\nb\tc" yields ["a","b","c"]. Doubled
			// separators leave empty tags.
			return tsv.Replace("\r\n", "\n").Replace("\n", "\t").Split('\t');
		}
		#endregion

		#region GetTagsXml
		internal static string GetTagsXml(string tsv)
		{
			string tags = "";
			string[] tagArray = TsvToArray(tsv);
			// Null or empty input returns an empty string, so no list element is sent.
			if (tagArray != null)
			{
				foreach (string tag in tagArray)
				{
					tags += string.Format("<TagName><![CDATA[{0}]]></TagName>", tag);
				}
				if (tags.Length > 0)
				{
					tags = string.Format("<TagNameList>{0}</TagNameList>", tags);
				}
			}
			return tags;
		}
		#endregion

		#region 回転処理
		private void RotateBackImage()
		{
			try
			{
				// An image counts as true unless its height exceeds its width, so a square image
				// counts as true.
				bool foreImageIsRotation = true;
				#region ForeImage
				using (Bitmap bitmap = new Bitmap(this.ForeImage))
				{
					int w = bitmap.Width;
					int h = bitmap.Height;
					if (h > w)
					{
						foreImageIsRotation = false;
					}
					bitmap.Dispose();
				}
				#endregion
				#region BackImage
				using (Bitmap bitmap = new Bitmap(this.BackImage))
				{
					bool backImageIsRotation = true;
					int w = bitmap.Width;
					int h = bitmap.Height;
					if (h > w)
					{
						backImageIsRotation = false;
					}
					// The back image is rotated only when its flag differs from the front's; a
					// 400×300 back becomes 300×400 and is saved over the same path as JPEG.
					if (foreImageIsRotation != backImageIsRotation)
					{
						bitmap.RotateFlip(RotateFlipType.Rotate270FlipX);
						string fileName = new FileInfo(this.BackImage).FullName;
						bitmap.Save(fileName, ImageFormat.Jpeg);
					}
					bitmap.Dispose();
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Open, rotate or save failures are logged and swallowed, and the post uses the
				// file as it stands.
				Log.Error("Image Rotation", ex);
			}
		}
		#endregion

		#region log
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
