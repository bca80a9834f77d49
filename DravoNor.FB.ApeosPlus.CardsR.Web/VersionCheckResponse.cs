/*
 * Holds the outcome of a version check over HTTP: status code, raw body, any exception and the
 * RESULT value parsed from the body. CreateInstanceFromText splits the body into lines and keeps
 * the value of the last line starting with RESULT=. ResultIsTrue and ResultIsFalse read that value
 * as a boolean.
 */
using log4net;
using System;
using System.Net;
using System.Reflection;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// バージョンチェック応答
	/// </summary>
	public class VersionCheckResponse
	{
		public HttpStatusCode StatusCode { get; internal set; }
		public bool HttpStatusIsOk { get { return this.StatusCode == HttpStatusCode.OK; } }
		public string Data { get; internal set; }
		public string VersionResult { get; private set; }
		public Exception Exception { get; internal set; }
		public bool HasException { get { return this.Exception != null; } }

		#region TryGetValue
		private static bool TryGetValue(string target, string key, out string value)
		{
			string tmpKey = string.Format("{0}=", key);
			// The key must start the line and case is ignored, so "result=true" yields "true" but
			// " RESULT=true" does not match.
			if (target.IndexOf(tmpKey, StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				value = target.Substring(tmpKey.Length);
				return true;
			}
			value = null;
			return false;
		}
		#endregion

		#region ResultIs○
		/// <summary>
		/// Both are false when VersionResult is null or not a boolean. For example, "TRUE" counts
		/// as true, while "yes" makes neither property true.
		/// </summary>
		public bool ResultIsTrue { get { bool blnValue; return bool.TryParse(this.VersionResult, out blnValue) && blnValue; } }
		public bool ResultIsFalse { get { bool blnValue; return bool.TryParse(this.VersionResult, out blnValue) && !blnValue; } }
		#endregion

		#region CreateInstanceFromText
		/// <summary>
		/// TextよりInstanceを作成します。
		/// </summary>
		/// <param name="dataText"></param>
		/// <returns></returns>
		public static VersionCheckResponse CreateInstanceFromText(string dataText)
		{
			VersionCheckResponse instance = new VersionCheckResponse();
			try
			{
				// CRLF is turned into LF before splitting, and each later RESULT line overwrites
				// an earlier value.
				string[] lines = dataText.Replace("\r\n", "\n").Split('\n');
				foreach (string line in lines)
				{
					string value;
					if (TryGetValue(line, "RESULT", out value))
					{
						instance.VersionResult = value;
					}
				}
			}
			catch (Exception ex)
			{
				// A null dataText throws and is logged, and the instance is returned with
				// VersionResult still null.
				Log.Error(string.Format("CreateInstanceFromText({0})", dataText), ex);
			}
			return instance;
		}
		#endregion

		#region log
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
