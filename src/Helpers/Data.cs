/*
 * Static helpers for a player-management module: they read and change a user's skills, talents and
 * specialty points, build column-formatted text of talents and online IPs, and check membership in
 * EM framework groups. Skill name lookups run against allSkillsAsItem, matching display names
 * case-insensitively either by substring or by exact equality. ResetSkillLevel and ForceSkillLevel
 * fire Skill.OnSkillsChanged after ForceSetLevel, while other methods refresh views through
 * Skillset.PointAdded. Group checks compare Steam and SLG ids only when the user's id passes
 * HasValidId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Security.Policy;
using Eco.Core.Utils;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Items;
using Eco.Gameplay.Players;
using Eco.Gameplay.Skills;
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Systems.TextLinks;
using Eco.Shared.Networking;
using Eco.Shared.Services;
using Eco.Shared.Utils;
using Eco.Welbeto.Helpers;
using Eco.Welbeto.PlayerManager;
using Eco.Welbeto.Entities;
using Config = Eco.Welbeto.PlayerManager.Config;

namespace Eco.Welbeto.PlayerManager.Helpers
{
    public class Data
    {

        #region In-game
      
        	/// <summary>
        	/// Returns every skill with Level above 0 as a new set, and an empty set when there are
        	/// none, so callers get a set rather than null.
        	/// </summary>
        	public static HashSet<Skill> GetKnownSkills(User targetUser)
		{
			HashSet<Skill> knownSkills = targetUser.Skillset.Skills.Where(s => s.Level > 0).ToHashSet();
			if (knownSkills != null && knownSkills.Any()) { return knownSkills; }
			return new HashSet<Skill>();
		}

		/// <summary>
		/// Scans Talent.TypeToTalent linearly and returns the default value when no key equals the
		/// given type.
		/// </summary>
		public static Talent GetTalent(Type talent) {

			return Talent.TypeToTalent.FirstOrDefault(x => x.Key.Equals(talent)).Value;
        }

		/// <summary>
		/// Builds a header row, two breaks, then one row per talent with the type name in the first
		/// column and its talent group link in the second; returns null when the user has no
		/// talents.
		/// </summary>
		public static string GetPlayerTalentsNamesUI(User targetUser)
		{
			if (targetUser.Talentset.Talents.Count > 0)
			{
				List<string> talNamesUI = new List<string>();
				talNamesUI.Add(Eco.Welbeto.Helpers.Display.TextDisplayColumn("<size=" + 24 + ">" + "<u>" + "Talent ID for commands" + "</u>" + "</size>", 5, "<size=" + 24 + ">" + "<u>" + "Talent display name" + "</u>" + "</size>", 1));
				talNamesUI.Add("<br>");
				talNamesUI.Add("<br>");

				// Player's talent list
				for (int i = 0; i < targetUser.Talentset.Talents.Count; i++)
				{
					Type t = targetUser.Talentset.Talents[i];
					talNamesUI.Add(Eco.Welbeto.Helpers.Display.TextColumnIdent(t.Name, 5, Talent.TypeToTalent.FirstOrDefault(a => a.Key == t).Value.TalentGroupType.UILink()));
					talNamesUI.Add("<br>");
				}
				if (talNamesUI.Count == 0) { return null; }
				else { return String.Concat(talNamesUI); }
			}
			return null;
		}

		/// <summary>
		/// Snapshots the online users into IpUser records first, then renders one IP and name-link
		/// row per record under a header row.
		/// </summary>
		public static string GetPlayersIpsList()
		{
			List<IpUser> usersIps = new List<IpUser>();
			UserManager.OnlineUsers.ForEach(u =>
			{
				usersIps.Add(new IpUser()
				{
					IPAddress = Eco.Welbeto.Helpers.Player.ExtractIpRaw(u),
					UserId = u.Id
				}
				);
			});

			List<string> ipList = new List<string>();
			ipList.Add(Eco.Welbeto.Helpers.Display.TextDisplayColumn("<size=" + 24 + ">" + "<u>" + "IP Address" + "</u>" + "</size>", 5, "<size=" + 24 + ">" + "<u>" + "Player's Name" + "</u>" + "</size>", 1));
			ipList.Add("<br>");
			ipList.Add("<br>");

			foreach (var user in usersIps)
			{
				ipList.Add(Eco.Welbeto.Helpers.Display.TextColumnIdent(user.IPAddress.ToString(), 4, user.NameUILink));
				ipList.Add("<br>");
			}

		    return String.Concat(ipList);
		}

		/// <summary>
		/// Matches by substring of the type name, so with several matches the first in Talentset
		/// order wins; null when none match.
		/// </summary>
		public static Type? GetUserTalent(User targetUser, string talentName)
		{
			return targetUser.Talentset.Talents.FirstOrDefault(t => t.Name.Contains(talentName, StringComparison.OrdinalIgnoreCase));
		}

		public static string SanitizeSkillTalent(string name) { return name.Trim(); }
		
		/// <summary>
		/// Built once when the type initializes; ToList copies the matches, so items added to
		/// Item.AllItems later are not seen.
		/// </summary>
		public readonly static List<Item> allSkillsAsItem = Item.AllItems.Where(i => i.Group == "Skills").ToList();
		public static List<Type> allSkillsAsType = new List<Type>();
		public static List<Skill> allSkills = new List<Skill>();

		public static bool ExistsSkill(string skillName)
		{
			// Substring match, so a partial name such as "Carp" finds "Carpentry"; Find returns
			// the first match in list order.
			Item? itemSkill = allSkillsAsItem.Find(s => s.DisplayName.ToString().Contains(skillName, StringComparison.OrdinalIgnoreCase));
			if (itemSkill != null && itemSkill.Type != null) { return true; }
			return false;

        }

		/// <summary>
		/// The exact display-name match takes priority over the first substring match: if both "X"
		/// and "X Y" exist and "X Y" comes first, FindSkillAsType gives "X Y" but the literal check
		/// returns "X".
		/// </summary>
		public static Type? GetMatchSkillAsType(string skillName)
		{
			//Check if skill exists in skilltrees and skillsline.
			if (ExistsSkill(skillName))
			{
				Type? matchSkill = FindSkillAsType(skillName);
				//Literal skill that exists in a skill tree. For instance: Potter and Carpentry.
				if (matchSkill != null)
				{
					if (IsLiteralSkill(skillName)) //Type of Litteral Skill Name.
					{
						matchSkill = GetLiteralSkillType(skillName);
						return matchSkill;
					}
					//Skill exists but not a literal skill name.
					return matchSkill;
				}
				//Skill doesn't exist in skill trees or skills line.
				return null;
			}
			//Skill doesn't exist in skill trees list or skills line.
			return null;
		}

		public static Type? FindSkillAsType(string skillName) {

			if (ExistsSkill(skillName)) { return allSkillsAsItem.Find(s => s.DisplayName.ToString().Contains(skillName, StringComparison.OrdinalIgnoreCase)).Type; }
			return null;

        }

		/// <summary>
		/// Requires case-insensitive equality of the whole display name; null when no skill item
		/// has that exact name.
		/// </summary>
		public static Type? GetLiteralSkillType(string skill)
		{
			if (IsLiteralSkill(skill)){return allSkillsAsItem.FirstOrDefault(l => l.DisplayName.ToString().Equals(skill, StringComparison.OrdinalIgnoreCase)).Type; }
			return null;

        }

		/// <summary>
		/// Returns null rather than an empty list when the skillset has no root skills.
		/// </summary>
		public static List<Skill>? GetRootSkills(Skillset skillset)
		{
			List<Skill> skills = skillset.Skills.Where(s => s.IsRoot).ToList();
			if (skills.Count > 0) { return skills; }
			return null;
        }

		public static bool IsRootSkill(Skill targetSkill)
		{
			if (targetSkill.IsRoot) { return true; }
			return false;
        }

		/// <summary>
		/// True when more than one skill display name contains the text; IsMultipleNotLiteralSkill
		/// uses this to flag an ambiguous partial name that has no exact match.
		/// </summary>
		public static bool IsMultipleSkill(string skill) {

			return allSkillsAsItem.FindAll(s => s.DisplayName.ToString().Contains(skill, StringComparison.OrdinalIgnoreCase)).Count > 1; }


		public static bool IsLiteralSkill(string skill) { return allSkillsAsItem.Any(i => i.DisplayName.ToString().Equals(skill, StringComparison.OrdinalIgnoreCase)); }

		public static bool IsMultipleNotLiteralSkill(string skill)
		{
			bool multiple = IsMultipleSkill(skill);
			bool literal = IsLiteralSkill(skill);
			if (multiple && !literal) { return true; }
			return false;
        }


		public static bool IsSkillInSkillset(Type skill, Skillset skillset) { return skillset.Skills.Any(a => a.Type == skill); }


		/// <summary>
		/// For trees that require a scroll, having the skill in the skillset counts as known;
		/// otherwise the level must be above 0, and a missing skill yields false because null &gt;
		/// 0 is false.
		/// </summary>
		public static bool KnowsSkill(Skill targetSkill, Type targetSkillType, User targetUser)
		{
			bool requiresScroll = SkillTree.SkillTreeFromSkill(targetSkillType).RequiresScroll;
			if (requiresScroll)
			{
				return targetUser.Skillset[targetSkillType] != null;
			}
			return targetUser.Skillset.Skills.FirstOrDefault(s => s.Type.Equals(targetSkill.Type))?.Level > 0;

		}


		public static Skill? GetSkillInSkillSet(Type skill, Skillset skillset) { return skillset.Skills.FirstOrDefault(a => a.Type == skill); }

		/// <summary>
		/// Adds amount, which may be negative, to StarsAvailable with no lower bound, then raises
		/// change notifications for "SpecialtyPoints" and "XP".
		/// </summary>
		public static void ChangeSpecPoints(int amount, User targetUser)
		{
			targetUser.UserXP.StarsAvailable = GetSpecPoints(targetUser) + amount;
			targetUser.Changed("SpecialtyPoints");
			targetUser.Changed("XP");
		}

		/// <summary>
		/// Leaves the value unchanged (+1 then -1) while writing it twice through the setter, then
		/// raises the same notifications as ChangeSpecPoints.
		/// </summary>
		public static void UpdateSpecPoints(User targetUser)
		{
			targetUser.UserXP.StarsAvailable = GetSpecPoints(targetUser) + 1;
			targetUser.UserXP.StarsAvailable = GetSpecPoints(targetUser) - 1;
			targetUser.Changed("SpecialtyPoints");
			targetUser.Changed("XP");
			
		}

		public static int GetSpecPoints(User user) { return user.UserXP.StarsAvailable; }

		public static int GetCurrentSkillLevel(Skill targetSkill) { return targetSkill.Level; }

		public static Skill? GetSkillFromType(Type skillAsType) { return SkillTree.SkillTreeFromSkill(skillAsType).StaticSkill; }

		/// <summary>
		/// Sets the skill named "SelfImprovementSkill" to level 1 with 0 experience; does nothing
		/// if the user lacks it.
		/// </summary>
		public static void ResetSurvialSkill(User targetUser)
		{
			var survival = targetUser.Skillset.Skills.FirstOrDefault(x => x.Name == "SelfImprovementSkill");
			if (survival != null)
			{
				targetUser.Skillset.Skills.FirstOrDefault(x => x.Name == "SelfImprovementSkill").ForceSetLevel(1);
				targetUser.Skillset.Skills.FirstOrDefault(x => x.Name == "SelfImprovementSkill").Experience = 0;
            }
		}

		public static void UpdateAllKnownSkilsViews(User targetUser)
		{

			HashSet<Skill> targetUserKnowSkills = GetKnownSkills(targetUser);
			

			if (targetUserKnowSkills == null) { return; }

			targetUserKnowSkills.ForEach(skill => { UpdateTargetSkillViews(targetUser, skill.Type); }); 


		}

		/// <summary>
		/// Calls PointAdded with the user's own skill instance; skipped when the user does not have
		/// that skill.
		/// </summary>
		public static void UpdateTargetSkillViews(User targetUser, Type targetSkill)
		{

			var userSkill = targetUser.Skillset.GetSkill(targetSkill);
			if (userSkill == null) { return; }
			targetUser.Skillset.PointAdded(targetUser.Skillset.GetSkill(targetSkill));
        }


        /// <summary>
        /// Sets the tree's root skill to level 0 only when the user has it and its tree's
        /// PlayerCountAtEachLevel is null or empty, then refreshes that skill's views.
        /// </summary>
        public static void UpdateProfession(User targetUser, SkillTree rootSkillTree)
        {
			if (targetUser.Skillset.GetSkill(rootSkillTree) != null && (targetUser.Skillset.GetSkill(targetUser.Skillset.GetSkill(rootSkillTree).Type).SkillTree.PlayerCountAtEachLevel == null || (targetUser.Skillset.GetSkill(targetUser.Skillset.GetSkill(rootSkillTree).Type).SkillTree.PlayerCountAtEachLevel != null && targetUser.Skillset.GetSkill(targetUser.Skillset.GetSkill(rootSkillTree).Type).SkillTree.PlayerCountAtEachLevel.Count <= 0)))
			{
				targetUser.Skillset.GetSkill(rootSkillTree).ForceSetLevel(0);
				UpdateTargetSkillViews(targetUser, targetUser.Skillset.GetSkill(rootSkillTree).Type);
			}
        }

		/// <summary>
		/// True when any known skill belongs to a tree that requires a scroll; false for a user
		/// with no known skills.
		/// </summary>
		public static bool AnyRequireScroll(User targetUser)
		{
			if (GetKnownSkills(targetUser).Any())
			{
				return GetKnownSkills(targetUser).Any(s => SkillTree.SkillTreeFromSkill(s.Type).RequiresScroll);
            }
			return false;
        }

		public static void ResetSkillLevel(User targetUser, Type targetSkill)
		{
			targetUser.Skillset.GetSkill(targetSkill)?.ForceSetLevel(0);
			Skill.OnSkillsChanged.Invoke();

		}

		/// <summary>
		/// Learn runs before ForceSetLevel so the skill is learned before its level is forced;
		/// listeners are then notified through Skill.OnSkillsChanged.
		/// </summary>
		public static void ForceSkillLevel(User targetUser, Type targetSkill, int level)
		{
			targetUser.Skillset.GetSkill(targetSkill).Learn(targetUser.Player, true, false, true);
			targetUser.Skillset.GetSkill(targetSkill)?.ForceSetLevel(level);
			Skill.OnSkillsChanged.Invoke();
		}

		/// <summary>
		/// Checks if player does have a valid Id.
		/// </summary>
		/// <param name="targetUser">The target user.</param>
		/// <param name="idType">'steam' or 'slgid'.</param>
		public static bool HasValidId(User targetUser, Config.UserIdType idType )
		{
			// An id needs more than one character to count as valid, so a one-character id fails;
			// an unknown id type is always invalid.
			bool validId;
			switch (idType)
			{
				case Config.UserIdType.Steam: validId = (targetUser.SteamId != null && targetUser.SteamId.Length > 1); break;
				case Config.UserIdType.SlgId: validId = (targetUser.SlgId != null && targetUser.SlgId.Length > 1);break;
				default : validId = false;break;

			}
			return validId;
		}

		/// <summary>
		/// Unlike HasValidId, accepts any non-null id of one or more characters.
		/// </summary>
		public static bool IsIdValid(string id) { return (id != null && id.Length > 0); }

		/// <summary>
		/// Checks if EM Group contains playes via Steam or/and SlgId.
		/// </summary>
		/// <param name="targetUser">The target user.</param>
		/// <param name="groupName">Name of the group.</param>
		public static bool IsMemberEMGroup(User targetUser, string groupName)
		{
			bool validSteamId = HasValidId(targetUser, Config.UserIdType.Steam);
			bool validSlgId = HasValidId(targetUser, Config.UserIdType.SlgId);

			// Group names compare case-insensitively, ids with ordinal equality; a user matches if
			// either the Steam or the SLG id equals a group user's id, each pair compared only
			// when both sides are valid.
			return GroupsManager.Data.Groups.ToHashSet().Any(g => g.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase) && g.GroupUsers.Any(gu => (
                (validSteamId && IsIdValid(gu.SteamID) && gu.SteamID.Equals(targetUser.SteamId)) ||
                (validSlgId && IsIdValid(gu.SlgID) && gu.SlgID.Equals(targetUser.SlgId)))));
        }

		public static bool IsMemberAnyEMGroup(User targetUser, HashSet<string> groupNames) {

			var groups = GroupsManager.Data.Groups.ToHashSet();
			// Returns true on the first requested name that names an existing group the user
			// belongs to; an empty name set gives false.
			return groupNames.Any(g => groups.Any(gr => gr.GroupName.Equals(g, StringComparison.OrdinalIgnoreCase) && IsMemberEMGroup(targetUser, g)));
			
        }

		public static bool EMGroupExists(string groupName) { return GroupsManager.Data.Groups.Any(g => g.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase)); }

		/// <summary>
		/// Returns the first group whose name matches case-insensitively, or null.
		/// </summary>
		public static Group? GetEMGroup(string groupName) { return GroupsManager.Data.Groups.FirstOrDefault(g => g.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase)); }
		#endregion
	}
}
