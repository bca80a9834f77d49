/*
 * Parses a TeamsResponse XML reply into status values and a Teams list. Root children are matched
 * by case-insensitive name. The Teams element is reparsed by Teams.CreateInstanceFromXml and
 * replaces the empty list from the constructor. Members are attached separately through
 * Teams.SetMembers.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// 検索結果を表す
	/// </summary>
	public class TeamsResponse : XmlResponseBase
	{
		public Teams Teams { get; private set; }

		#region TeamsResponseコンストラクタ
		public TeamsResponse()
		{
			// Keeps Teams non-null when the reply has no Teams element or fails to load.
			this.Teams = new Teams();
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static TeamsResponse CreateInstanceFromXml(string xmlText)
		{
			TeamsResponse instance = new TeamsResponse();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/TeamsResponse");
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
						case "teams":
							instance.Teams = Teams.CreateInstanceFromXml(childNode.OuterXml);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// A missing root, a non-numeric status or malformed XML is logged with the full
				// reply, and the partial instance is returned.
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
