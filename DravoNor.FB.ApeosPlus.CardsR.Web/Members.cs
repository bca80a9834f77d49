/*
 * A list of Member with linear lookups by id or card id, and a parser for a Members XML element.
 * Each Member child is parsed separately by Member.CreateInstanceFromXml, which catches its own
 * errors. So a member that fails part way is still added with the fields read so far.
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
	public class Members : List<Member>
	{
		#region FindAtId
		/// <summary>
		/// IDが一致するものを捜する
		/// </summary>
		/// <param name="memberId"></param>
		/// <returns>見つかったものや、見つからなければnull</returns>
		public Member FindAtId(long memberId)
		{
			foreach(Member member in this)
			{
				// Returns the first match in list order, so later entries with a duplicate id are
				// never returned.
				if (member.Id==memberId)
				{
					return member;
				}
			}
			return null;
		}
		#endregion

		#region FindAtIFelicaId
		/// <summary>
		/// IFelicaIDが一致するものを捜する
		/// </summary>
		/// <param name="felicaId"></param>
		/// <returns>見つかったものや、見つからなければnull</returns>
		public Member FindAtIFelicaId(string felicaId)
		{
			foreach (Member member in this)
			{
				// Plain string equality is case-sensitive, and a null argument matches a member
				// whose FelicaId was never set.
				if (member.FelicaId == felicaId)
				{
					return member;
				}
			}
			return null;
		}
		#endregion
		
		#region ToString
		public override string ToString()
		{
			// A header with the count comes first, followed by each member's multi-line text.
			string members = string.Format("Members<Members>[{0}]\r\n", this.Count);
			foreach(Member member in this)
			{
				members += member.ToString();
			}
			return members;
		}
		#endregion

		#region CreateInstanceFromXml
		/// <summary>
		/// XmlよりInstanceを作成します。
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		public static Members CreateInstanceFromXml(string xmlText)
		{
			Members instance = new Members();
			try
			{
				XmlDocument xml=new XmlDocument();
				xml.LoadXml(xmlText);
				XmlNodeList nodeList = xml.SelectNodes("/Members/Member");
				if (nodeList != null)
				{
					for (int index = 0; index < nodeList.Count; index++)
					{
						instance.Add(Member.CreateInstanceFromXml(nodeList[index].OuterXml));
					}
				}
			}
			catch (Exception ex)
			{
				// Only failures loading or querying this document reach here; member-level errors
				// are logged inside Member.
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
