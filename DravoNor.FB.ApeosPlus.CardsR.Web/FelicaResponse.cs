/*
 * Parses the XML reply rooted at DefaultIdmUserResponse into status values, a message type and a
 * member. Scalar fields come from direct children matched by case-insensitive name. A Member child
 * is passed as its own XML to Member.CreateInstanceFromXml, which replaces the empty default
 * member.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// Felica会員取得応答
	/// </summary>
	public class FelicaResponse : XmlResponseBase
	{
		public int MessageType { get; set; }
		public Member Member { get; private set; }

		#region FelicaResponseコンストラクタ
		public FelicaResponse()
		{
			// Member starts non-null, so ToString and callers can read it even when the reply has
			// no Member element.
			this.Member = new Member();
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			// The member's own multi-line text is appended as the last block.
			return string.Format("FelicaResponse<DefaultIdmUserResponse>" + "\r\n"
				+ "Status<Status>={0}" + "\r\n"
				+ "MessageStatus<MessageStatus>={1}" + "\r\n"
				+ "MessageType<MessageType>={2}" + "\r\n"
				+ "{3}" + "\r\n"
				, this.Status
				, this.MessageStatus
				, this.MessageType
				, this.Member
			);
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static FelicaResponse CreateInstanceFromXml(string xmlText)
		{
			FelicaResponse instance = new FelicaResponse();
			// Parse errors are logged and swallowed. A missing root gives an all-default result,
			// and a later failure keeps the fields read before it.
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/DefaultIdmUserResponse");
				for (int index = 0; index < root.ChildNodes.Count; index++)
				{
					XmlNode node = root.ChildNodes[index];
					switch (node.Name.ToLower())
					{
						case "status":
							instance.Status = int.Parse(node.InnerText);
							break;
						case "messagestatus":
							instance.MessageStatus = int.Parse(node.InnerText);
							break;
						case "messagetype":
							instance.MessageType = int.Parse(node.InnerText);
							break;
						case "member":
							instance.Member = Member.CreateInstanceFromXml(node.OuterXml);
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
