/*
 * Adds a player tooltip section listing identifiers of the hovered user, shown only when the
 * viewing player belongs to a group in the config's ShowTooltipInfoToGroups. Each of the IP, Steam
 * ID and SLG ID lines has its own config flag. The method returns an empty string when the viewer
 * is not allowed or when no line was added.
 */
namespace Eco.Welbeto.PlayerManager
{
	using System;
	using System.Text;
	using Gameplay.Systems.Tooltip;
	using Gameplay.Players;
	using Welbeto.Helpers;

	/// <summary>
	/// Adding a tooltip with info about optionally IP address, Steam ID and Slg ID.<br />
	/// Will be only shown to players that are members of group with ID set in config.
	/// </summary>
	public static class Tooltips
	{
		[Tooltip(200)]
		public static string PlayerInfo(this User user, TooltipContext context)
		{
			var content = new StringBuilder();
			if (Helpers.Data.IsMemberAnyEMGroup(context.Player.User, PlayerManagerDirector.Config.ShowTooltipInfoToGroups))
			{
				if (PlayerManagerDirector.Config.ShowIPinTooltip)
				{
					// Online users show their extracted IP, or Unknown when none is found. Offline
					// users show Offline in teal instead.
					string s = user.IsOnline() ? "<color=yellow>" + (user.ExtractIp() ?? Textual.LocalizeStr("Unknown")) + "</color>" : "<color=#008080>" + Textual.LocalizeStr("Offline") + "</color>";
					// A user with this name always gets the special-user text, which replaces any
					// IP or offline note.
					if (user.Name.Equals("DiscordLink", StringComparison.OrdinalIgnoreCase))
					{
						s = "<color=#008080>" + Textual.LocalizeStr("N/A - Special User") + "</color>";
					}
					if (s != null && s.Length > 0)
					{
						content.AppendLine(Textual.LocalizeStr("IP Address") + ": " + s);
					}
				}
				if (PlayerManagerDirector.Config.ShowSteamIdinTooltip)
				{
					// When IsIdValid rejects the id, the empty string fails the length check, so
					// no Steam ID line is added.
					string s = Helpers.Data.IsIdValid(user.SteamId) ? "<color=yellow>" + user.SteamId + "</color>" : string.Empty;
					if (s != null && s.Length > 0)
					{
						content.AppendLine(Textual.LocalizeStr("Steam ID") + ": " + s);
					}
				}
				if (PlayerManagerDirector.Config.ShowSlgIdInTooltip)
				{
					string s = Helpers.Data.IsIdValid(user.SlgId) ? "<color=yellow>" + user.SlgId + "</color>" : string.Empty;
					if (s != null && s.Length > 0)
					{
						content.AppendLine(Textual.LocalizeStr("SLG ID") + ": " + s);
					}
				}
				return (content.ToString().Length > 0) ? content.ToString() : string.Empty;
			}
			return string.Empty;
		}
	}
}
