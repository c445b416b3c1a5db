namespace Eco.Welbeto
{
	using System;
	using Eco.Gameplay.Players;
	using Eco.Welbeto.Helpers;

	/// <summary>
	/// Error reporting for the toolbox modules; a module's own messages derive from it.
	/// </summary>
	public class Errors
	{
		/// <summary>
		/// A failed command: the user gets the chat text (else the log text) tagged with the command,
		/// and the details on a line of their own; the server log gets the log text (else the chat
		/// text) with the user and the exception.
		/// </summary>
		public static void Error(User user, string cmd, string err = null, string exceptionText = null, string asChat = null, string details = null)
		{
			string chat = asChat ?? err;
			Textual.Log.Warn("[" + cmd + "] " + user?.Name + ": " + (err ?? asChat) + (exceptionText == null ? string.Empty : " (" + exceptionText + ")"));
			if (user == null)
			{
				return;
			}
			Chat.SendPlayerConf(user, "<color=red>[" + cmd + "]</color> " + chat);
			if (details != null)
			{
				Chat.SendPlayerConf(user, details);
			}
		}

		/// <summary>
		/// An error no user is told of, for the server log only.
		/// </summary>
		public static void ErrorConsole(string message, string source = null, string exceptionText = null, bool isWarning = false)
		{
			string text = (source == null ? string.Empty : "[" + source + "] ") + message + (exceptionText == null ? string.Empty : " (" + exceptionText + ")");
			if (isWarning)
			{
				Textual.Log.Warn(text);
			}
			else
			{
				Textual.Log.Error(text);
			}
		}

		public static void ErrorConsoleLoadingData(string fileName, Exception exc)
		{
			ErrorConsole(Textual.LocalizeFormat("Could not load {0}.", fileName), null, exc.Message);
		}

		public static void ErrorConsoleSavingData(string fileName, Exception exc)
		{
			ErrorConsole(Textual.LocalizeFormat("Could not save {0}.", fileName), null, exc.Message);
		}
	}
}
