/*
 * A list of Team with lookup by id, helpers that change the members or flag of teams with a given
 * id, and a parser for a Teams XML element. Each Team child is parsed separately, so a team that
 * fails part way is still added with its partial fields.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	/// <summary>
	/// Team情報
	/// </summary>
	public class Teams : List<Team>
	{
		#region FindAtId
		/// <summary>
		/// IDが一致するものを捜する
		/// </summary>
		/// <param name="teamId"></param>
		/// <returns>見つかったものや、見つからなければnull</returns>
		public Team FindAtId(long teamId)
		{
			foreach (Team team in this)
			{
				if (team.Id == teamId)
				{
					return team;
				}
			}
			return null;
		}
		#endregion

		#region AddTeamMemberAtId
		/// <summary>
		/// IDが一致するものを追加する
		/// </summary>
		/// <param name="teamId"></param>
		/// <param name="members"></param>
		/// <returns></returns>
		public Team AddTeamMemberAtId(long teamId, Members members)
		{
			// Unlike Team.SetMembers, this appends without clearing and only to the first team
			// with the id. It returns that team, or null when none matches.
			foreach (Team team in this)
			{
				if (team.Id == teamId)
				{
					if (members != null)
					{
						team.Members.AddRange(members);
					}
					return team;
				}
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Every team filters the same list, so one Member object can sit in several teams' Members
		/// at once.
		/// </summary>
		public void SetMembers(Members members)
		{
			foreach (Team team in this)
			{
				team.SetMembers(members);
			}
		}

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static Teams CreateInstanceFromXml(string xmlText)
		{
			Teams instance = new Teams();
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNodeList nodeList = xml.SelectNodes("/Teams/Team");
				if (nodeList != null)
				{
					for (int index = 0; index < nodeList.Count; index++)
					{
						instance.Add(Team.CreateInstanceFromXml(nodeList[index].OuterXml));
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
		/// <summary>
		/// The flag is set on every team with the id, not only the first; nothing changes when no
		/// team matches.
		/// </summary>
		public void SetIsAllMembersOfTeam(long teamId,bool isAllMem)
		{
			foreach (Team team in this)
			{
				if(team.Id == teamId)
				{
					team.isAllMembers = isAllMem;
				}
			}
		}
		#region log
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
