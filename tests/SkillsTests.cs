/*
 * Tests the skill and talent commands and the law values built on them. Skills are named by full
 * or partial display name: an exact match wins over a partial one, and several partial matches or
 * none are refused. Each test starts from Host.Start, where bob is online with one free star and
 * one invested. Checks read the Skillset and Talentset of the targeted user, while refusals appear
 * in admin's latest message.
 */
using System.Linq;
using Eco.Gameplay.Civics.GameValues;
using Eco.Gameplay.Players;
using Eco.Mods.Content;
using Eco.Welbeto.PlayerManager;
using Xunit;

namespace PlayerManager.Tests
{
	public class SkillsTests
	{
		[Fact]
		public void JobSetLearnsAndLevelsTheSkill()
		{
			var (admin, bob) = Host.Start();
			// The target is told in a message about the new skill level.
			Skills.JobSet(admin, bob, "Advanced Farming", 3);
			Assert.Equal(3, bob.Skillset[typeof(AdvancedFarmingSkill)].Level);
			Assert.Contains("has set your skill", bob.Received.Last());
		}

		[Fact]
		public void JobSetRules()
		{
			var (admin, bob) = Host.Start();
			// Asking for level 9 is expected to stop at 7.
			Skills.JobSet(admin, bob, "Logging", 9);
			Assert.Equal(7, bob.Skillset[typeof(LoggingSkill)].Level);

			// Lowering Logging must drop only the Logging talent and keep the Farming one.
			bob.Talentset.Talents.AddRange(new[] { typeof(LoggingLuckTalent), typeof(FarmingLuckTalent) });
			Skills.JobSet(admin, bob, "Logging", 2);
			Assert.Equal(2, bob.Skillset[typeof(LoggingSkill)].Level);
			Assert.Equal(new[] { typeof(FarmingLuckTalent) }, bob.Talentset.Talents);

			// Setting the same level again is refused, and 0 points the admin to job-reset.
			Skills.JobSet(admin, bob, "Logging", 2);
			Assert.Contains("Skill already on requested level.", admin.Received.Last());
			Skills.JobSet(admin, bob, "Logging", 0);
			Assert.Contains("To reset skill, please use command: job-reset", admin.Received.Last());
			// A root skill is refused and stays at level 0.
			Skills.JobSet(admin, bob, "Farmer", 2);
			Assert.Contains("is a root skill", admin.Received.Last());
			Assert.Equal(0, bob.Skillset[typeof(FarmerSkill)].Level);
		}

		[Fact]
		public void SkillNamesExactBeatsPartAndAmbiguousOrUnknownAreRefused()
		{
			var (admin, bob) = Host.Start();
			// "farming" exactly matches Farming, so Advanced Farming stays unlearned.
			Skills.JobSet(admin, bob, "farming", 2);
			Assert.Equal(2, bob.Skillset[typeof(FarmingSkill)].Level);
			Assert.Null(bob.Skillset[typeof(AdvancedFarmingSkill)]);

			// "Carpent" partly matches more than one skill and is refused; Carpenter stays at 0.
			Skills.JobSet(admin, bob, "Carpent", 2);
			Assert.Contains("String Carpent returns multiple options.", admin.Received.Last());
			Skills.JobReset(admin, bob, "Mining");
			Assert.Contains("[job-reset]</color> Could not find anything.", admin.Received.Last());
			Assert.Equal(0, bob.Skillset[typeof(CarpenterSkill)].Level);
		}

		[Fact]
		public void JobResetResetsTheSkillAndGivesItsStarBack()
		{
			var (admin, bob) = Host.Start();
			Skills.JobSet(admin, bob, "Logging", 4);
			bob.Talentset.Talents.Add(typeof(LoggingLuckTalent));
			Skills.JobReset(admin, bob, "Logg", false);
			Assert.Equal(0, bob.Skillset[typeof(LoggingSkill)].Level);
			Assert.Empty(bob.Talentset.Talents);
			// Bob starts with 1 free star, and resetting Logging gives its star back, making 2.
			Assert.Equal(2, bob.UserXP.StarsAvailable);
			Assert.Contains("has abandoned your skill", bob.Received.Last());

			Skills.JobReset(admin, bob, "Logging");
			Assert.Contains("doesn't know skill", admin.Received.Last());
			// Resetting Carpentry after learning it directly is expected to leave the free stars
			// at 2.
			bob.Skillset.LearnSkill(typeof(CarpentrySkill));
			Skills.JobReset(admin, bob, "Carpentry", false);
			Assert.Equal(2, bob.UserXP.StarsAvailable);

			// With Carpenter gone from the skill list, resetting Logging is still expected to
			// work.
			bob.Skillset.Skills.RemoveAll(s => s.Type == typeof(CarpenterSkill));
			Skills.JobSet(admin, bob, "Logging", 1);
			Skills.JobReset(admin, bob, "Logging", false);
			Assert.Contains("has abandoned your skill", bob.Received.Last());
		}

		[Fact]
		public void JobResetUnlearnsAScrollSkillAndDisconnects()
		{
			var (admin, bob) = Host.Start();
			Skills.JobSet(admin, bob, "Carpentry", 2);
			Skills.JobSet(admin, bob, "Logging", 3);
			Skills.JobReset(admin, bob, "Carpentry");
			Assert.Null(bob.Skillset[typeof(CarpentrySkill)]);
			Assert.Equal(3, bob.Skillset[typeof(LoggingSkill)].Level);
			// Resetting Carpentry makes it unlearned and disconnects bob, while Logging at 3 and
			// SelfImprovement at 1 stay.
			Assert.Equal(1, bob.Skillset[typeof(SelfImprovementSkill)].Level);
			Assert.False(bob.IsOnline);

			// Bob rejoins; Logging can't be unlearned this way, and he stays online.
			Host.Join("bob", "203.0.113.5");
			Skills.JobReset(admin, bob, "Logging");
			Assert.Contains("it has no unlearnt state", admin.Received.Last());
			Assert.True(bob.IsOnline);
		}

		[Fact]
		public void TalentsListShowsIdsAndGroups()
		{
			var (admin, bob) = Host.Start();
			Skills.TalentList(admin, bob);
			Assert.Contains("does not have any talents selected.", admin.Received.Last());
			bob.Talentset.Talents.Add(typeof(FarmingLuckTalent));
			Skills.TalentList(admin, bob);
			Assert.Matches("^info panel: .*FarmingLuckTalent.*FarmingTalentGroup", admin.Received.Last());
		}

		[Fact]
		public void TalentUnlearnRemovesTheTalentByPartOfItsId()
		{
			var (admin, bob) = Host.Start();
			bob.Talentset.Talents.AddRange(new[] { typeof(FarmingLuckTalent), typeof(LoggingSpeedTalent) });
			// "farmingluck" is matched against part of a talent's id regardless of case, and the
			// removal is logged.
			Skills.TalentUnlearn(admin, bob, "farmingluck");
			Assert.Equal(new[] { typeof(LoggingSpeedTalent) }, bob.Talentset.Talents);
			Assert.Contains("removed your talent", bob.Received.Last());
			Assert.Contains("User admin removed talent FarmingLuckTalent for player bob.", Host.Log);

			// An unknown id brings up an info panel with the talents bob still has.
			Skills.TalentUnlearn(admin, bob, "Nope");
			Assert.Matches("^info panel: .*LoggingSpeedTalent", admin.Received.Last());
			bob.Talentset.Talents.Clear();
			Skills.TalentUnlearn(admin, bob, "Logging");
			Assert.Contains("does not have any talents selected.", admin.Received.Last());
		}

		[Fact]
		public void TalentsResetRemovesAllTalentsOfAnOnlinePlayer()
		{
			var (admin, bob) = Host.Start();
			bob.Talentset.Talents.AddRange(new[] { typeof(FarmingLuckTalent), typeof(LoggingSpeedTalent), typeof(LoggingLuckTalent) });
			Skills.TalentsReset(admin, bob);
			Assert.Empty(bob.Talentset.Talents);

			bob.Talentset.Talents.Add(typeof(FarmingLuckTalent));
			// Talents are reset only for an online player; offline bob keeps his one talent.
			bob.Player = null;
			Skills.TalentsReset(admin, bob);
			Assert.Contains("is offline.", admin.Received.Last());
			Assert.Single(bob.Talentset.Talents);
		}

		[Fact]
		public void LawValuesCountAndCompareWithTheLimit()
		{
			var (admin, bob) = Host.Start();
			// After Farming is learned, bob counts 2 professions and 2 specialisations.
			Skills.JobSet(admin, bob, "Farming", 1);
			var citizen = new ConstantValue<User>(bob);
			var professions = new GameValuesStats.ProfessionsRequirements { Citizen = citizen, MaxAllowedProfessions = Make.Number(2) };
			// 2 professions against a limit of 2 counts as at the limit, so the value is true and
			// carries a message.
			Eval<bool> atLimit = professions.Value(null);
			Assert.True(atLimit.Val);
			Assert.Contains("cannot have more", atLimit.Message);
			// 2 specialisations against a limit of 3 is below the limit, so the value is false.
			Assert.False(new GameValuesStats.SpecialisationReqs { Citizen = citizen, MaxAllowedSpecs = Make.Number(3) }.Value(null).Val);
			Assert.Equal(2f, new GameValuesStats.CitizenProfessions { Citizen = citizen }.Value(null).Val);
			Assert.Equal(2f, new GameValuesStats.CitizenSpecialisations { Citizen = citizen }.Value(null).Val);
		}
	}
}
