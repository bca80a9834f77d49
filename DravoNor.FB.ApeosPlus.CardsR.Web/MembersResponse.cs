/*
 * Parses a MembersResponse XML reply into status values, a total count and a Members list. Direct
 * children of the root are matched by case-insensitive name, and the total comes from a MaxCount
 * element. The Members element is reparsed on its own and replaces the empty list set by the
 * constructor.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// 共有者設定詳細情報要求の結果を表す
	/// </summary>
	public class MembersResponse : XmlResponseBase
	{
		public int TotalCount { get; set; }
		public Members Members { get; private set; }

		#region MembersResponseコンストラクタ
		public MembersResponse()
		{
			// The list starts empty, so Members is never null even when the reply lacks a Members
			// element or parsing fails.
			this.Members = new Members();
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			return string.Format("Members<MembersResponse>" + "\r\n"
				+ "Status<Status>={0}" + "\r\n"
				+ "MessageStatus<Status>={1}" + "\r\n"
				+ "TotalCount<MaxCount>={2}" + "\r\n"
				+ "{3}"
				, this.Status
				, this.MessageStatus
				, this.TotalCount
				, this.Members
			);
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static MembersResponse CreateInstanceFromXml(string xmlText)
		{
			MembersResponse instance = new MembersResponse();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/MembersResponse");
				for (int nodeIndex = 0; nodeIndex < root.ChildNodes.Count; nodeIndex++)
				{
					XmlNode childNode = root.ChildNodes[nodeIndex];
					switch (childNode.Name.ToLower())
					{
						case "status":
							instance.Status = int.Parse(childNode.InnerText);
							break;
						case "messagestatus":
							instance.MessageStatus = int.Parse(childNode.InnerText);
							break;
						case "maxcount":
							// The count is taken as sent and is not compared with the number of
							// members actually parsed.
							instance.TotalCount = int.Parse(childNode.InnerText);
							break;
						case "members":
							instance.Members = Members.CreateInstanceFromXml(childNode.OuterXml);
							break;
					}
				}

			}
			catch (Exception ex)
			{
				// The failure is logged with the full reply text, and the partly filled instance
				// is returned.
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
