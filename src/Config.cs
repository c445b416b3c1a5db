using System.Collections.Generic;
using Eco.EM.Framework.Groups;
using System.IO;

namespace Eco.Welbeto.PlayerManager
{
	/// <summary>
	/// Group-authorizable config for this module; Identifier names it to the group framework and
	/// Permit lets every group user through.
	/// </summary>
	public class Config : IGroupAuthorizable
	{
		/// <summary>
		/// Also the file name passed to the file manager when reading and writing, so renaming it
		/// points the load at a different file.
		/// </summary>
		public const string moduleName = "PlayerManager";

		// relevant paths
		public const string configFileName = "PlayerManager";
		public const string configFileType = ".json";
		public static readonly string configFullName = configFileName + configFileType;
		/// <summary>
		/// Full path used only to check whether the config file exists yet; it must match where the
		/// file manager reads and writes.
		/// </summary>
		public static readonly string configFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + configFullName;

		public string Identifier => "WelbetoToolbox-PlayerManager";

		/// <summary>
		/// Grants permission to every user unconditionally.
		/// </summary>
		public bool Permit(SimpleGroupUser user)
		{
			return true;
		}

		/// <summary>
		/// Various types when Popup window appears.
		/// </summary>
		public static readonly string[] popUpTypes = { "Typical", "OK", "Off" };

		/// <summary>
		/// Append contexts for what chat notifications are tagged.
		/// </summary>
		public static readonly string[] chatTagTypes = { "Notification", "General" };

		/// <summary>
		/// Supported types of user IDs.
		/// </summary>
		public enum UserIdType { Steam, SlgId }

		/// <summary>
		/// Info about the config.
		/// </summary>
		public string Info1 { get; set; } = "WelbetoToolbox Light: Player Manager settings.";

		/// <summary>
		/// If true, tooltip shoulc contain user's IP in a tooltip. Also determines if the given user is listed as local in chat commands. <br />
		/// This is dangerous feature. Use it only if you must. Keep it private when on. Use groups settings below to set specifics.
		/// </summary>
		public bool ShowIPinTooltip { get; set; } = true;

		/// <summary>
		/// If true, current SteamID of a user should be displayed in tooltip.
		/// </summary>
		public bool ShowSteamIdinTooltip { get; set; } = true;

		/// <summary>
		/// If true, current SlgId of a user should be displayed in tooltip.
		/// </summary>
		public bool ShowSlgIdInTooltip { get; set; } = true;

		/// <summary>
		/// Group IDs list of group IDs (e.g. EM or NPMCo ids. See universe to view) that will be able to see the tooltip info.<br />
		/// Use 'Admin' role ID for Eco game admins. Use blank for everyone.
		/// </summary>
		public HashSet<string> ShowTooltipInfoToGroups { get; set; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase) { "Admin" };

		/// <summary>
		/// Address of the IP geolocation service that the detailed ip command asks.
		/// </summary>
		public string GeoInfoServiceAddress { get; set; } = "http://api.ipinfodb.com";

		/// <summary>
		/// API key for the IP geolocation service.
		/// </summary>
		public string GeoInfoApiKey { get; set; } = "YOUR_IPINFODB_API_KEY";
	}
}
