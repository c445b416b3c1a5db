// Stand-in for the game server's items, skills, skill trees and talents: plain classes holding real state.
namespace Eco.Gameplay.Items
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A kind of thing in the world; AllItems holds one of each.
	/// </summary>
	public abstract class Item
	{
		public static List<Item> AllItems { get; } = new List<Item>();

		public abstract string Group { get; }

		public abstract string DisplayName { get; }

		public Type Type => GetType();
	}
}

namespace Eco.Gameplay.Skills
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Eco.Gameplay.Items;
	using Eco.Gameplay.Players;

	/// <summary>
	/// A skill as a user holds it; its tree says where it stands and what it needs.
	/// </summary>
	public abstract class Skill : Item
	{
		public static Action OnSkillsChanged = () => { };

		public override string Group => "Skills";

		public override string DisplayName => SkillTree.DisplayName;

		public string Name => Type.Name;

		public int Level { get; private set; }

		public float Experience { get; set; }

		public SkillTree SkillTree => SkillTree.SkillTreeFromSkill(Type);

		public SkillTree RootSkillTree => SkillTree.Root;

		public bool IsRoot => SkillTree.Root == SkillTree;

		public List<TalentGroup> Talents => SkillTree.TalentGroups;

		public void ForceSetLevel(int level)
		{
			Level = level;
		}

		/// <summary>
		/// The player learns the skill: one at level 0 goes to level 1.
		/// </summary>
		public void Learn(Player player, bool force, bool spendStar, bool notify)
		{
			if (Level == 0)
			{
				Level = 1;
			}
		}

		public void OnReset(User user)
		{
			Experience = 0;
		}

		public string UILink()
		{
			return "<link=\"Skill:" + Name + "\">" + DisplayName + "</link>";
		}
	}

	/// <summary>
	/// Where a skill stands: its root (a root's root is itself), whether it needs a scroll, its talents.
	/// </summary>
	public class SkillTree
	{
		private static readonly List<SkillTree> all = new List<SkillTree>();

		public static IEnumerable<SkillTree> All => all;

		public string DisplayName { get; private set; }

		public SkillTree Root { get; private set; }

		public bool RequiresScroll { get; private set; }

		/// <summary>
		/// The level a new user starts with.
		/// </summary>
		public int StartLevel { get; private set; }

		public Skill StaticSkill { get; private set; }

		public List<TalentGroup> TalentGroups { get; } = new List<TalentGroup>();

		/// <summary>
		/// How many users hold this skill at each level.
		/// </summary>
		public Dictionary<int, int> PlayerCountAtEachLevel => UserManager.Users.Select(u => u.Skillset[StaticSkill.Type]).Where(s => s != null)
			.GroupBy(s => s.Level).ToDictionary(g => g.Key, g => g.Count());

		public static SkillTree SkillTreeFromSkill(Type skill)
		{
			return all.FirstOrDefault(t => t.StaticSkill.Type == skill);
		}

		/// <summary>
		/// Registers a skill; a null root makes it a root. A talent group type is followed by its talents.
		/// </summary>
		public static SkillTree Add(Type skill, string displayName, SkillTree root, bool requiresScroll, int startLevel = 0, params Type[] talentGroup)
		{
			var tree = new SkillTree { DisplayName = displayName, RequiresScroll = requiresScroll, StartLevel = startLevel };
			tree.Root = root ?? tree;
			tree.StaticSkill = (Skill)Activator.CreateInstance(skill);
			if (talentGroup.Length > 0)
			{
				var group = (TalentGroup)Activator.CreateInstance(talentGroup[0]);
				group.Talents = talentGroup.Skip(1).ToArray();
				foreach (Type talent in group.Talents)
				{
					var made = (Talent)Activator.CreateInstance(talent);
					made.TalentGroupType = talentGroup[0];
					Talent.TypeToTalent[talent] = made;
				}
				tree.TalentGroups.Add(group);
			}
			all.Add(tree);
			Item.AllItems.Add(tree.StaticSkill);
			return tree;
		}
	}

	/// <summary>
	/// A user's skills.
	/// </summary>
	public class Skillset
	{
		public List<Skill> Skills { get; } = new List<Skill>();

		public Skill this[Type skill] => GetSkill(skill);

		/// <summary>
		/// Specialties with a level.
		/// </summary>
		public int SpecialtyCount => Skills.Count(s => !s.IsRoot && s.Level > 0);

		/// <summary>
		/// Roots of the specialties with a level.
		/// </summary>
		public int ProfessionCount => Skills.Where(s => !s.IsRoot && s.Level > 0).Select(s => s.RootSkillTree).Distinct().Count();

		public Skill GetSkill(Type skill)
		{
			return Skills.FirstOrDefault(s => s.Type == skill);
		}

		public Skill GetSkill(SkillTree tree)
		{
			return GetSkill(tree.StaticSkill.Type);
		}

		/// <summary>
		/// Adds the skill at level 0 unless the set holds it.
		/// </summary>
		public void LearnSkill(Type skill)
		{
			if (GetSkill(skill) == null)
			{
				Skills.Add((Skill)Activator.CreateInstance(skill));
			}
		}

		/// <summary>
		/// Puts the skill in the set, in place of one of its type.
		/// </summary>
		public void PointAdded(Skill skill)
		{
			Skills.RemoveAll(s => s.Type == skill.Type && s != skill);
			if (!Skills.Contains(skill))
			{
				Skills.Add(skill);
			}
		}

		/// <summary>
		/// Tells the client to redraw the skills; the stand-in has no client.
		/// </summary>
		public void RefreshSkills()
		{
		}

		public void Changed(string property)
		{
		}

		public void Clear()
		{
			Skills.Clear();
		}

		/// <summary>
		/// Back to the starting skills: every skill that needs no scroll, at its start level.
		/// </summary>
		public void Reset()
		{
			Skills.Clear();
			foreach (SkillTree tree in SkillTree.All.Where(t => !t.RequiresScroll))
			{
				var skill = (Skill)Activator.CreateInstance(tree.StaticSkill.Type);
				skill.ForceSetLevel(tree.StartLevel);
				Skills.Add(skill);
			}
		}
	}

	/// <summary>
	/// A talent a user can pick; TypeToTalent holds one of each.
	/// </summary>
	public abstract class Talent
	{
		public static Dictionary<Type, Talent> TypeToTalent { get; } = new Dictionary<Type, Talent>();

		public Type TalentGroupType { get; set; }
	}

	/// <summary>
	/// The talents a skill offers together.
	/// </summary>
	public abstract class TalentGroup
	{
		public Type[] Talents { get; set; }
	}

	/// <summary>
	/// The talents a user picked.
	/// </summary>
	public class Talentset
	{
		public List<Type> Talents { get; } = new List<Type>();

		public bool HasTalent(Type talent)
		{
			return Talents.Contains(talent);
		}

		public void ClearTalent(Type talent)
		{
			Talents.Remove(talent);
		}

		public void UnLearnTalent(Type talent)
		{
			Talents.Remove(talent);
		}

		public void ClearTalents()
		{
			Talents.Clear();
		}

		public void ResetAllTalents()
		{
			Talents.Clear();
		}
	}
}

namespace Eco.ModKit.Statics
{
	using Eco.Gameplay.Players;

	/// <summary>
	/// Host helpers for players.
	/// </summary>
	public static class StaticModPlayer
	{
		/// <summary>
		/// Rebuilds the stats the host derives from a user's skills; the stand-in derives none.
		/// </summary>
		public static void BuildUserStats(User user)
		{
		}
	}
}
