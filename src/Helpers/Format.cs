using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Threading;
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
using NLog;

namespace Eco.Welbeto.PlayerManager.Helpers
{
    public class Format
    {
        public static string FormatMembersMaxPerLine(HashSet<string> namesSet, int maxPerLine)

		{
			string names = string.Join(", ", namesSet);

			return FormatMaxPerLine(maxPerLine, ',', names);
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("WelbetoToolbox - PlayerManager");

        /// <summary>
        /// After every maxPerLine separators, the character after the separator is replaced by
        /// "&lt;br&gt;". Example: maxPerLine 2 on "a, b, c" gives "a, b,&lt;br&gt;c".
        /// </summary>
        public static string FormatMaxPerLine(int maxPerLine, char separator, string targetText)
		{

			// Create a new StringBuilder instance
			StringBuilder textBuilder = new StringBuilder(targetText);

			// Counter for tracking countings
			int countBreak = 0;

			// Iterate over each character in the text
			for (int i = 0; i < textBuilder.Length; ++i)
			{
				// Increase counter if the current character is a separator
				if (textBuilder[i] == separator) countBreak += 1;
				// When the counter reaches maxPerLine
				if (countBreak == maxPerLine)
				{
					// Remove the character following the separator
					textBuilder.Remove(i+1, 1);
					// Add a new line after the separator
					textBuilder.Insert(i+1, "<br>");
					// Reset counter
					countBreak = 0;

				}

			}
			return textBuilder.ToString();
		}


		/// <summary>
		/// Looks for a loaded assembly whose name starts with "welbeto-core"; if none is loaded,
		/// no check is made.
		/// </summary>
		public static void CoreCorrectVersion(Version requiredVersion)
		{
			var welbetoCoreAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("welbeto-core"));

			if (welbetoCoreAssembly != null)
			{
				if (welbetoCoreAssembly.GetName().Version < requiredVersion)
				{
					logger.Error("This module requires welbeto-core version: " + requiredVersion + ". " + "Update welbeto-core module and restart your server.");

					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine();
					Console.WriteLine("[WelbetoToolbox]: FATAL ERROR! Module requires welbeto-core version: " + requiredVersion + "! " + "Update WelbetoToolbox core module to required version and restart your server.");
					// The pause leaves the red console message visible before the process ends.
					Thread.Sleep(3000);
					Console.ResetColor();
					// FailFast ends the process at once, without running finally blocks or
					// shutdown handlers, so server state is not saved.
					Environment.FailFast(null);
				}
			}
		}
    }
}
