/*
 * Represents one team read from a Team XML element, together with the members assigned to it
 * later. CreateInstanceFromXml reads only the id, name and hierarchy number; the image fields and
 * isAllMembers are left for other code to set. SetMembers then fills Members from a full member
 * list, and Id -1 marks a team that takes every member.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// Team情報
	/// </summary>
	public class Team
	{
		public long Id { get; set; }        // TeamID
		public string Name { get; set; }    // Name
		public int HNo { get; set; }        // TeamHierarchyNo
		public string HImg { get; set; }    // imagePath
		public int HImgSize { get; set; }   // imageSize
		public string HImgMargin { get; set; }  // imageMargin
		public Members Members { get; private set; }
		public bool isAllMembers { get; set; }

		#region Teamコンストラクタ
		public Team()
		{
			this.Members = new Members();
		}
		#endregion

		public void SetMembers(Members members)
		{
			// Clearing first means a repeat call replaces the members instead of appending, and a
			// null list leaves the team empty.
			this.Members.Clear();
			if (members == null)
			{
				return;
			}
			// Id -1 takes the whole list. Any other id keeps only members whose TeamIds contain
			// it: team 5 keeps a member with [3,5] and drops one with [3].
			if (this.Id == -1)
			{
				this.Members.AddRange(members);
			}
			else
			{
				foreach (Member member in members)
				{
					if (member.TeamIds.Contains(this.Id))
					{
						this.Members.Add(member);
					}
				}
			}
		}

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static Team CreateInstanceFromXml(string xmlText)
		{
			Team instance = new Team();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNode root = xml.SelectSingleNode("/Team");
				for (int nodeIndex = 0; nodeIndex < root.ChildNodes.Count; nodeIndex++)
				{
					XmlNode childNode = root.ChildNodes[nodeIndex];
					switch (childNode.Name.ToLower())
					{
						case "teamid":
							instance.Id = long.Parse(childNode.InnerText);
							break;
						case "name":
							instance.Name = childNode.InnerText;
							break;
						case "teamhierarchyno":
							instance.HNo = int.Parse(childNode.InnerText);
							break;
					}
				}
				// A -1 team with a blank or missing name gets a fixed default name; a name given
				// in the XML is kept.
				if (instance.Id == -1L && string.IsNullOrWhiteSpace(instance.Name))
				{
					instance.Name = "すべて";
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
