/*
 * Tests the commands that change a user's stars (specialty points) and level. Bob starts with 1
 * free star and 1 invested, which the expected numbers build on. Commands that need a yes or no
 * return a Task or wait on admin's confirmation, so each test answers through admin.Player before
 * checking the result.
 */
using System.Linq;
using System.Threading.Tasks;
using Eco.Mods.Content;
using Eco.Welbeto.PlayerManager;
using Xunit;

namespace PlayerManager.Tests
{
	public class StarsTests
	{
		[Fact]
		public void GrantSpecChangesFreeStarsButNeverBelowZero()
		{
			var (admin, bob) = Host.Start();
			// 1 free star plus 3 gives 4.
			Skills.GrantSpectPoint(admin, bob, 3);
			Assert.Equal(4, bob.UserXP.StarsAvailable);
			Assert.Contains("changed by <color=yellow>3", admin.Received.Last());

			// Taking 5 from 4 would go below zero, so the change is refused and 4 remains.
			Skills.GrantSpectPoint(admin, bob, -5);
			Assert.Equal(4, bob.UserXP.StarsAvailable);
			Assert.Contains("[grant-spec]</color> Target player does not have free specialty points", admin.Received.Last());
		}

		[Fact]
		public void GrantSpecAllGrantsEveryoneOnlyAfterYes()
		{
			var (admin, bob) = Host.Start();
			Host.Join("carol", "198.51.100.7").Player = null;
			// A grant of 0 must not even ask for confirmation.
			Skills.GrantSpecAll(admin, 0);
			Assert.False(admin.Player.AwaitingConfirmation);

			Skills.GrantSpecAll(admin, 2);
			// A no leaves bob at 1 star.
			admin.Player.AnswerConfirmation(false);
			Assert.Equal(1, bob.UserXP.StarsAvailable);

			Skills.GrantSpecAll(admin, 2);
			// A yes gives 2 to every user, offline carol included: 1 + 2 = 3 each.
			admin.Player.AnswerConfirmation(true);
			Assert.All(Eco.Gameplay.Players.UserManager.Users, u => Assert.Equal(3, u.UserXP.StarsAvailable));
			Assert.Contains("Everyone has been granted 2", admin.Received.Last());
			Assert.Contains("admin has granted 2 specialty points to everyone on the server.", Host.Log);
		}

		[Fact]
		public void PlayerLvlSyncSetsEarnedToInvestedPlusFreeLessTwo()
		{
			var (admin, bob) = Host.Start();
			// 1 invested + 1 free − 2 = 0 matches the starting earned count.
			Skills.PlayerLvlSync(admin, bob);
			Assert.Contains("Player's level is correct", admin.Received.Last());

			// With 4 free: 1 + 4 − 2 = 3 earned, and the free stars stay at 4.
			bob.UserXP.StarsAvailable = 4;
			Skills.PlayerLvlSync(admin, bob);
			Assert.Equal(3, bob.UserXP.TotalStarsEarned);
			Assert.Equal(4, bob.UserXP.StarsAvailable);

			// No skills and no free stars: 0 + 0 − 2 would be −2, yet 0 is expected.
			bob.Skillset.Clear();
			bob.UserXP.StarsAvailable = 0;
			Skills.PlayerLvlSync(admin, bob);
			Assert.Equal(0, bob.UserXP.TotalStarsEarned);
		}

		[Fact]
		public void PlayerLvlSetStoresLevelLessOne()
		{
			var (admin, bob) = Host.Start();
			// Level 5 is stored as 4 earned stars; level 0 is refused and the 4 stays.
			Skills.PlayerLvlSet(admin, bob, 5);
			Assert.Equal(4, bob.UserXP.TotalStarsEarned);
			Skills.PlayerLvlSet(admin, bob, 0);
			Assert.Equal(4, bob.UserXP.TotalStarsEarned);
			Assert.Contains("Level must be higher than zero.", admin.Received.Last());
		}

		[Fact]
		public void SpecReportGivesFreeAndInvested()
		{
			var (admin, bob) = Host.Start();
			// 3 free stars; the 1 invested is the starting state.
			bob.UserXP.StarsAvailable = 3;
			Skills.SpecReport(admin, bob);
			Assert.Contains("free specialty points <color=yellow>3</color>", admin.Received[^2]);
			Assert.Contains("invested specialty points <color=red>1</color>", admin.Received[^1]);
		}

		[Fact]
		public async Task ResetPlayerGivesTheStartingStateAfterYes()
		{
			var (admin, bob) = Host.Start();
			Skills.JobSet(admin, bob, "Carpentry", 3);
			bob.Talentset.Talents.Add(typeof(CarpentrySpeedTalent));
			bob.UserXP.AddExperience(120);
			bob.UserXP.TotalStarsEarned = 4;

			// The reset waits for admin's answer, so the task is started, the answer given, and
			// then the task awaited.
			Task no = Skills.ResetPlayer(admin, bob);
			admin.Player.AnswerConfirmation(false);
			await no;
			Assert.Contains("Character reset cancelled.", admin.Received.Last());
			Assert.Equal(3, bob.Skillset[typeof(CarpentrySkill)].Level);

			Task yes = Skills.ResetPlayer(admin, bob);
			admin.Player.AnswerConfirmation(true);
			await yes;
			// A yes clears the inventory, talents and learned skills, keeps SelfImprovement at
			// level 1, sets XP and earned stars to 0 with 1 free star, and disconnects bob.
			Assert.Empty(bob.Inventory.Items);
			Assert.Empty(bob.Talentset.Talents);
			Assert.Null(bob.Skillset[typeof(CarpentrySkill)]);
			Assert.Equal(1, bob.Skillset[typeof(SelfImprovementSkill)].Level);
			Assert.Equal((0f, 1, 0), (bob.UserXP.XP, bob.UserXP.StarsAvailable, bob.UserXP.TotalStarsEarned));
			Assert.Contains(admin.Received, r => r.StartsWith("ok box: <align=center>"));
			Assert.StartsWith("disconnect:", bob.Received.Last());
			Assert.False(bob.IsOnline);

			// Once bob is disconnected, a further reset is refused as offline.
			await Skills.ResetPlayer(admin, bob);
			Assert.Contains("is offline", admin.Received.Last());
		}

		[Fact]
		public async Task PlayerRefundSpecFreesInvestedStarsAndKeepsSkills()
		{
			var (admin, bob) = Host.Start();
			Skills.JobSet(admin, bob, "Logging", 3);
			bob.Talentset.Talents.Add(typeof(LoggingLuckTalent));
			// The refund frees the invested stars, raising free stars to 2 and clearing talents,
			// while Logging stays at 3.
			Task refund = Skills.PlayerRefundSpec(admin, bob);
			admin.Player.AnswerConfirmation(true);
			await refund;
			Assert.Equal(2, bob.UserXP.StarsAvailable);
			Assert.Empty(bob.Talentset.Talents);
			Assert.Equal(3, bob.Skillset[typeof(LoggingSkill)].Level);

			// With no skills nothing is invested, so the free stars stay at 0.
			bob.Skillset.Clear();
			bob.UserXP.StarsAvailable = 0;
			refund = Skills.PlayerRefundSpec(admin, bob);
			admin.Player.AnswerConfirmation(true);
			await refund;
			Assert.Equal(0, bob.UserXP.StarsAvailable);
		}
	}
}
