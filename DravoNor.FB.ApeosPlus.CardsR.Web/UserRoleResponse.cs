/*
 * Parses a UserRoleResponse XML reply into its two status values and a role id read from a
 * RelsRole element. Root children are matched by case-insensitive name, and unknown elements are
 * skipped.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// ユーザーロール情報取得応答
	/// </summary>
	public class UserRoleResponse : XmlResponseBase
	{
		/// <summary>
		/// Stays 0 when the reply has no RelsRole element or parsing stops before it, so a 0 may
		/// also mean the element was absent.
		/// </summary>
		public int RoleId { get; set; }

		#region ToString
		public override string ToString()
		{
			return string.Format("UserRoleResponse<UserRoleResponse>" + "\r\n"
				+ "Status<Status>={0}" + "\r\n"
				+ "MessageStatus<Status>={1}" + "\r\n"
				+ "RoleId<RelsRole>={2}" + "\r\n"
				, this.Status
				, this.MessageStatus
				, this.RoleId
			);
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static UserRoleResponse CreateInstanceFromXml(string xmlText)
		{
			UserRoleResponse instance = new UserRoleResponse();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/UserRoleResponse");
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
						case "relsrole":
							instance.RoleId = int.Parse(childNode.InnerText);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// Malformed XML, a missing root or a non-numeric value is logged and swallowed.
				// Callers get defaults for every field not yet read.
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
