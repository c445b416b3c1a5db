// Stand-in for the game's content: the few skills and talents of the stand-in's world.
namespace Eco.Mods.Content
{
	using Eco.Gameplay.Skills;

	public class SurvivalistSkill : Skill { }
	public class SelfImprovementSkill : Skill { }
	public class FarmerSkill : Skill { }
	public class FarmingSkill : Skill { }
	public class AdvancedFarmingSkill : Skill { }
	public class CarpenterSkill : Skill { }
	public class LoggingSkill : Skill { }
	public class CarpentrySkill : Skill { }

	public class FarmingTalentGroup : TalentGroup { }
	public class FarmingLuckTalent : Talent { }
	public class FarmingSpeedTalent : Talent { }
	public class AdvancedFarmingTalentGroup : TalentGroup { }
	public class AdvancedFarmingYieldTalent : Talent { }
	public class AdvancedFarmingToolTalent : Talent { }
	public class LoggingTalentGroup : TalentGroup { }
	public class LoggingLuckTalent : Talent { }
	public class LoggingSpeedTalent : Talent { }
	public class CarpentryTalentGroup : TalentGroup { }
	public class CarpentrySpeedTalent : Talent { }
	public class CarpentryToolTalent : Talent { }

	/// <summary>
	/// The world's skill trees: a survival root with Self Improvement, and two professions, each with
	/// a specialty that needs a scroll and one that doesn't.
	/// </summary>
	public static class World
	{
		/// <summary>
		/// Registers the skills and talents once, as the host does at start.
		/// </summary>
		public static void Register()
		{
			if (SkillTree.SkillTreeFromSkill(typeof(SurvivalistSkill)) != null)
			{
				return;
			}
			SkillTree survival = SkillTree.Add(typeof(SurvivalistSkill), "Survivalist", null, false);
			SkillTree.Add(typeof(SelfImprovementSkill), "Self Improvement", survival, false, 1);
			SkillTree farmer = SkillTree.Add(typeof(FarmerSkill), "Farmer", null, false);
			SkillTree.Add(typeof(AdvancedFarmingSkill), "Advanced Farming", farmer, true, 0, typeof(AdvancedFarmingTalentGroup), typeof(AdvancedFarmingYieldTalent), typeof(AdvancedFarmingToolTalent));
			SkillTree.Add(typeof(FarmingSkill), "Farming", farmer, false, 0, typeof(FarmingTalentGroup), typeof(FarmingLuckTalent), typeof(FarmingSpeedTalent));
			SkillTree carpenter = SkillTree.Add(typeof(CarpenterSkill), "Carpenter", null, false);
			SkillTree.Add(typeof(LoggingSkill), "Logging", carpenter, false, 0, typeof(LoggingTalentGroup), typeof(LoggingLuckTalent), typeof(LoggingSpeedTalent));
			SkillTree.Add(typeof(CarpentrySkill), "Carpentry", carpenter, true, 0, typeof(CarpentryTalentGroup), typeof(CarpentrySpeedTalent), typeof(CarpentryToolTalent));
		}
	}
}
