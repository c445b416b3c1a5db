namespace Eco.Welbeto.Helpers
{
	using System.Linq;
	using Eco.Shared.Localization;
	using NLog;

	/// <summary>
	/// Localized text and the server log.
	/// </summary>
	public static class Textual
	{
		internal static readonly Logger Log = LogManager.GetLogger("WelbetoToolbox");

		public static string LocalizeStr(string text)
		{
			return Localizer.DoStr(text).ToString();
		}

		public static string LocalizeFormat(string format, params object[] args)
		{
			return string.Format(LocalizeStr(format), args);
		}

		/// <summary>
		/// Each piece localized, joined in order.
		/// </summary>
		public static string LocalizeFromArray(string[] pieces)
		{
			return string.Concat(pieces.Select(LocalizeStr));
		}

		public static LocString Localize(string text)
		{
			return Localizer.DoStr(text);
		}

		/// <summary>
		/// A line in the server log.
		/// </summary>
		public static void WriteLine(string text)
		{
			Log.Info(text);
		}
	}
}
