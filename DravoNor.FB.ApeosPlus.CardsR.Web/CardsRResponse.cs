/*
 * Parses the XML reply to a card save request into a status, an error message, debug text and a
 * maximum type id. CreateInstanceFromXml reads each direct child of the CardsRResponse root by
 * case-insensitive name and skips unknown elements.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// CardsRセット応答
	/// </summary>
	public class CardsRResponse : XmlResponseBase
	{
		public string ErrorMessage { get; private set; }
		public string DebugInfo { get; private set; }
		public int MaximumTypeId { get; private set; }

		#region CardsRResponseコンストラクタ
		public CardsRResponse()
		{
			// The string fields start empty and the id starts at zero, so a reply without those
			// elements still leaves readable values.
			this.ErrorMessage = "";
			this.DebugInfo = "";
			this.MaximumTypeId = 0;
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			return string.Format("CardsRRequest<CardsRResponse>" + "\r\n"
				+ "Status<Status>={0}" + "\r\n"
				+ "MessageStatus<Status>={1}" + "\r\n"

				+ "ErrorMessage<Message>={2}" + "\r\n"
				+ "DebugInfo<Debug>={3}" + "\r\n"
				+ "MaximumTypeId<Maximum>={4}" + "\r\n"
				, this.Status
				, this.MessageStatus
				, this.ErrorMessage
				, this.DebugInfo
				, this.MaximumTypeId
			);
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static CardsRResponse CreateInstanceFromXml(string xmlText)
		{
			CardsRResponse instance = new CardsRResponse();
			// A missing root makes the ChildNodes access throw, and a non-numeric status or
			// maximum also stops parsing. Both are logged, and fields read before the failure keep
			// their values.
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/CardsRResponse");
				for (int index = 0; index < root.ChildNodes.Count; index++)
				{

					XmlNode node = root.ChildNodes[index];
					switch (node.Name.ToLower())
					{
						case "status":
							instance.Status = int.Parse(node.InnerText);
							break;
						case "message":
							instance.ErrorMessage = node.InnerText;
							break;
						case "debug":
							instance.DebugInfo = node.InnerText;
							break;
						case "maximum":
							instance.MaximumTypeId = int.Parse(node.InnerText);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("CreateInstanceFromXml({0})", xmlText), ex);
			}
			return instance;
		}
		#endregion

		#region log
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
