/*
 * Checks the chat commands by the text before the first colon in each Received entry, which names
 * how a message arrived: a chat channel with its tag, an OK box or an info panel.
 */
using System.Linq;
using Xunit;
using Commands = Eco.Welbeto.PlayerManager.Commands;

namespace PlayerManager.Tests
{
	public class MessagesTests
	{
		[Fact]
		public void AnnReachesEveryUserAndBoxesTheOnlineOnes()
		{
			var (admin, bob) = Host.Start();
			var carol = Host.Join("carol", "198.51.100.7");
			carol.Player = null;
			Commands.Chat.Ann(admin, "Restart at noon");
			// By default an online user gets the chat line first and then an OK box.
			Assert.Equal(new[] { "chat Notification/Important", "ok box" }, bob.Received.Select(r => r.Split(':')[0]));
			Assert.Contains("Restart at noon", bob.Received[0]);
			// Offline carol still gets the chat line, but no box.
			Assert.Equal("chat Notification/Important", carol.Received.Single().Split(':')[0]);
			Assert.Contains("Announcement has been sent.", admin.Received.Last());
		}

		[Fact]
		public void AnnRefusesBothBoxKindsOrAnUnknownTagAndKeepsNothingForOfflineUsersUnlessAsked()
		{
			var (admin, bob) = Host.Start();
			var carol = Host.Join("carol", "198.51.100.7");
			carol.Player = null;
			Commands.Chat.Ann(admin, "x", showAsPopUp: true, showAsOKBox: true);
			Assert.Contains("[ann]</color> Use only one", admin.Received.Last());
			Commands.Chat.Ann(admin, "x", tag: "Trade");
			Assert.Contains("For tag types use either", admin.Received.Last());
			// Neither refused call may reach bob.
			Assert.Empty(bob.Received);

			// With leaveIfOffline false, offline carol gets nothing; the pop-up arrives as an info
			// panel after a chat line tagged General.
			Commands.Chat.Ann(admin, "y", showAsPopUp: true, showAsOKBox: false, leaveIfOffline: false, tag: "General");
			Assert.Equal(new[] { "chat General/Important", "info panel" }, bob.Received.Select(r => r.Split(':')[0]));
			Assert.Empty(carol.Received);
		}

		[Fact]
		public void AnnTestGoesToTheIssuerAlone()
		{
			var (admin, bob) = Host.Start();
			Commands.Chat.AnnTest(admin, "Preview");
			// The preview reaches admin in two messages and nobody else.
			Assert.Equal(2, admin.Received.Count(r => r.Contains("Preview")));
			Assert.Empty(bob.Received);
		}

		[Fact]
		public void WarnTellsThePlayerWhoWarnedThem()
		{
			var (admin, bob) = Host.Start();
			Commands.Chat.Warn(admin, bob, "No griefing");
			// Both the chat line and the box bob receives carry the warning, and the box comes
			// last.
			Assert.All(bob.Received, r => Assert.Matches("You have been <color=red>warned</color> by .*admin.*No griefing", r));
			Assert.StartsWith("ok box", bob.Received.Last());
		}

		[Fact]
		public void MsgMeSendsTheMessageWithItsHeaderAndSender()
		{
			var (admin, bob) = Host.Start();
			Commands.Chat.MsgMe(admin, bob, "Please come to spawn");
			Assert.Matches("^chat General/Important: .*Administrative Message.*Please come to spawn.*sent by: .*admin", bob.Received[0]);
			Assert.Contains("Your message has been sent.", admin.Received.Last());
		}
	}
}
