using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Tooltip;
using Eco.Welbeto.PlayerManager;
using GeoIp;
using Xunit;
using Commands = Eco.Welbeto.PlayerManager.Commands;

namespace PlayerManager.Tests
{
	public class InfoTests
	{
		[Fact]
		public void LoadWritesTheDefaultsOnceThenReadsTheFile()
		{
			// No config file exists after Host.Start deletes it, so creating the director is
			// expected to write the defaults.
			Host.Start();
			Assert.Contains("\"ShowIPinTooltip\": true", File.ReadAllText(Config.configFullNamePath));
			// A new director must read this hand-written value and leave the file exactly as
			// written.
			File.WriteAllText(Config.configFullNamePath, "{ \"ShowIPinTooltip\": false }");
			_ = new PlayerManagerDirector();
			Assert.False(PlayerManagerDirector.Config.ShowIPinTooltip);
			Assert.Equal("{ \"ShowIPinTooltip\": false }", File.ReadAllText(Config.configFullNamePath));
			// Text that isn't valid JSON is expected to bring back the default true while the
			// broken file itself stays unchanged.
			File.WriteAllText(Config.configFullNamePath, "{ not json");
			_ = new PlayerManagerDirector();
			Assert.True(PlayerManagerDirector.Config.ShowIPinTooltip);
			Assert.Equal("{ not json", File.ReadAllText(Config.configFullNamePath));
		}

		[Fact]
		public async Task IpGivesTheAddressWithANoteForLocalOnes()
		{
			var (admin, bob) = Host.Start();
			await Commands.Info.Ip(admin, bob, true);
			Assert.Contains("203.0.113.5", admin.Received.Last());
			await Commands.Info.Ip(admin, admin);
			Assert.Contains("Detailed connection and IP info is disabled for local addresses pools.", admin.Received[^3]);
			// With no Player, bob counts as offline and his address can't be read.
			bob.Player = null;
			await Commands.Info.Ip(admin, bob);
			Assert.Contains("Unable to retrieve the IP address of user bob.", admin.Received.Last());
		}

		[Fact]
		public async Task IpDetailedAsksTheGeolocationService()
		{
			var (admin, bob) = Host.Start();
			// Binding port 0 lets the system pick a free port; the listener is stopped at once so
			// GeoService can take that port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			PlayerManagerDirector.Config.GeoInfoServiceAddress = "http://127.0.0.1:" + port;
			using (HttpListener service = GeoService.Start(port))
			{
				await Commands.Info.Ip(admin, bob);
				Assert.Contains("203.0.113.5", admin.Received[^2]);
				Assert.Matches("Australia.*Melbourne.*Victoria.*\\+10:00", admin.Received[^1]);

				// GeoService.Lookup answers an empty key with statusCode ERROR and the message
				// "Invalid API key.", which is expected before the address line.
				PlayerManagerDirector.Config.GeoInfoApiKey = string.Empty;
				await Commands.Info.Ip(admin, bob);
				Assert.Contains("Invalid API key.", admin.Received[^2]);
				Assert.Contains("203.0.113.5", admin.Received[^1]);
			}
			// Disposing the listener closes the port, so this lookup fails, yet the address line
			// still follows the unavailable note.
			await Commands.Info.Ip(admin, bob);
			Assert.Contains("Geolocation data unavailable", admin.Received[^2]);
			Assert.Contains("203.0.113.5", admin.Received[^1]);
		}

		[Fact]
		public void SameIpListsTheUsersSharingAnAddress()
		{
			var (admin, bob) = Host.Start();
			Commands.Info.SameIp(admin);
			Assert.Contains("There are no users who share same IPs.", admin.Received.Last());
			// Carol joins from bob's address, making the first pair to report.
			Host.Join("carol", "203.0.113.5");
			Commands.Info.SameIp(admin);
			Assert.Matches("bob.*\\(203.0.113.5\\).*carol.*\\(203.0.113.5\\)", admin.Received.Last());
		}

		[Fact]
		public void ListIpShowsEachOnlineUserAndAddress()
		{
			var (admin, bob) = Host.Start();
			Commands.Info.ListIp(admin);
			Assert.Matches("^custom panel: .*127.0.0.1.*admin.*203.0.113.5.*bob", admin.Received.Last());
		}

		[Fact]
		public void OnCountsUsersAndListsTheOnlineOnes()
		{
			var (admin, bob) = Host.Start();
			Host.Join("carol", "198.51.100.7").Player = null;
			Commands.Info.WelbetoOn(admin);
			Assert.Matches("Online Players: <color=yellow>2.*Offline Players: <color=red>1.*All Players: <color=blue>3", admin.Received.Last());
			Assert.Contains("admin</link><br><link=\"User:bob\">", admin.Received.Last());

			// Ten more online users make 12 online, counting admin and bob but not the offline
			// carol; all 12 are expected in one list, so splitting on the separator gives 12
			// pieces, 11 separators.
			Enumerable.Range(1, 10).ToList().ForEach(i => Host.Join("u" + i, "198.51.100." + i));
			Commands.Info.WelbetoOn(admin, "h", 1);
			Assert.Equal(11, admin.Received.Last().Split(",<br>").Length - 1);
		}

		[Fact]
		public void TooltipConfChangesAndSavesTheSettings()
		{
			var (admin, bob) = Host.Start();
			// The three flags set the IP, Steam ID and SLG ID options in that order, and the
			// change must reach the saved file.
			Commands.Info.TooltipConf(admin, false, true, false);
			Assert.Equal((false, true, false), (PlayerManagerDirector.Config.ShowIPinTooltip, PlayerManagerDirector.Config.ShowSteamIdinTooltip, PlayerManagerDirector.Config.ShowSlgIdInTooltip));
			Assert.Contains("\"ShowSlgIdInTooltip\": false", File.ReadAllText(Config.configFullNamePath));
		}

		[Fact]
		public void TooltipGrpAddAllowsAnExistingGroup()
		{
			var (admin, bob) = Host.Start();
			GroupsManager.Data.Groups.Add(new Group { GroupName = "Mods" });
			// The name is matched regardless of case and trailing space, and the group's own
			// spelling "Mods" is what gets stored.
			Commands.Info.TooltipAddGrp(admin, "mods ");
			Assert.Contains("Mods", PlayerManagerDirector.Config.ShowTooltipInfoToGroups);
			Assert.Contains("\"Mods\"", File.ReadAllText(Config.configFullNamePath));
			Commands.Info.TooltipAddGrp(admin, "Nope");
			Assert.Contains("EM Group does not exist!", admin.Received.Last());
		}

		[Fact]
		public void TooltipGrpDelRemovesAGroupForGood()
		{
			var (admin, bob) = Host.Start();
			// "ADMIN" removes the default "Admin" entry; a new director rereads the file, so an
			// empty list proves the removal was saved.
			Commands.Info.TooltipDelGrp(admin, "ADMIN");
			_ = new PlayerManagerDirector();
			Assert.Empty(PlayerManagerDirector.Config.ShowTooltipInfoToGroups);
			Commands.Info.TooltipDelGrp(admin, "Admin");
			Assert.Contains("This group is not on the allowed list.", admin.Received.Last());
		}

		[Fact]
		public void TooltipGrpLsListsTheAllowedGroups()
		{
			var (admin, bob) = Host.Start();
			Commands.Info.TooltipGrpList(admin);
			Assert.Contains("Tooltip info groups: Admin", admin.Received.Last());
			// Clearing the list in memory is enough for the listing to report it empty.
			PlayerManagerDirector.Config.ShowTooltipInfoToGroups.Clear();
			Commands.Info.TooltipGrpList(admin);
			Assert.Contains("Allowed groups list is empty.", admin.Received.Last());
		}

		[Fact]
		public void TooltipShowsIdsToAllowedGroupMembersOnly()
		{
			var (admin, bob) = Host.Start();
			(admin.SteamId, bob.SteamId, bob.SlgId) = ("76561190000000001", "76561190000000002", "slg-bob");
			User carol = Host.Join("carol", "198.51.100.7");
			User dave = Host.Join("dave", "198.51.100.8");
			(carol.SlgId, dave.SteamId) = ("slg-carol", "7");
			// Pairing the two arrays gives a group named "admin" three entries: admin's Steam ID,
			// carol's SLG ID, and a Steam ID equal to dave's.
			GroupsManager.Data.Groups.Add(new Group { GroupName = "admin", GroupUsers = new[] { admin.SteamId, null, "7" }
				.Zip(new[] { null, carol.SlgId, null }, (steam, slg) => new SimpleGroupUser { SteamID = steam, SlgID = slg }).ToList() });

			// Each shown field is yellow and ends with a newline; carriage returns are stripped so
			// the comparison holds on any line ending.
			string seen = bob.PlayerInfo(new TooltipContext { Player = admin.Player });
			Assert.Equal("IP Address: <color=yellow>203.0.113.5</color>\nSteam ID: <color=yellow>76561190000000002</color>\nSLG ID: <color=yellow>slg-bob</color>\n", seen.Replace("\r", string.Empty));
			Assert.NotEmpty(bob.PlayerInfo(new TooltipContext { Player = carol.Player }));
			// Dave is expected to see nothing, even though his Steam ID is in the group.
			Assert.Empty(bob.PlayerInfo(new TooltipContext { Player = dave.Player }));
			bob.Player = null;
			// Once bob has no Player, admin's tooltip reports him offline.
			Assert.Contains("Offline", bob.PlayerInfo(new TooltipContext { Player = admin.Player }));
		}
	}
}
