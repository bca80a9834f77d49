/*
 * Represents one member read from a Member XML element, with id, name, email, card id and the ids
 * of its teams. CreateInstanceFromXml reads the scalar fields from direct children by
 * case-insensitive name, then collects the TeamIds/TeamId values with a separate XPath query.
 * Members looks members up by Id and FelicaId, and Team.SetMembers filters them by TeamIds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using log4net;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// メンバー
	/// </summary>
	public class Member
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		/// <summary>
		/// The constructor creates this readonly list, so it is never null; Team.SetMembers tests
		/// membership against it.
		/// </summary>
		public readonly List<long> TeamIds;
		public string FelicaId { get; set; }

		#region Memberコンストラクタ
		public Member()
		{
			this.TeamIds = new List<long>();
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			return string.Format("Member<Member>" + "\r\n"
				+ "Id<ZUID>={0}" + "\r\n"
				+ "Email<PrimaryEmail>={1}" + "\r\n"
				+ "Name<FullName>={2}" + "\r\n"
				+ "TeamIds<TeamIds>={3}" + "\r\n"
				+ "FelicaId<IDm>={4}" + "\r\n"
				, this.Id
				, this.Email
				, this.Name
				, string.Join(",", this.TeamIds)
				, this.FelicaId
			);
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static Member CreateInstanceFromXml(string xmlText)
		{
			Member instance = new Member();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/Member");
				for (int index = 0; index < root.ChildNodes.Count; index++)
				{
					XmlNode node = root.ChildNodes[index];
					switch (node.Name.ToLower())
					{
						case "zuid":
							instance.Id = long.Parse(node.InnerText);
							break;
						case "primaryemail":
							instance.Email = node.InnerText;
							break;
						case "fullname":
							instance.Name = node.InnerText;
							break;
						case "idm":
							instance.FelicaId = node.InnerText;
							break;
					}
				}
				// Unlike the switch above, this XPath is case-sensitive, so only elements spelled
				// exactly TeamIds and TeamId are collected.
				XmlNodeList nodeList = xml.SelectNodes("/Member/TeamIds/TeamId");
				if (nodeList!=null)
				{
					for (int index = 0; index < nodeList.Count; index++)
					{
						XmlNode node = nodeList[index];
						instance.TeamIds.Add(long.Parse(node.InnerText));
					}
				}
			}
			catch (Exception ex)
			{
				// A bad number stops parsing. Team ids added before it stay, later ones are lost,
				// and the partial member is returned.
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
