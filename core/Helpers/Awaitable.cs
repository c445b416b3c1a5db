namespace Eco.Welbeto.Helpers
{
	using System;
	using System.Threading.Tasks;
	using Eco.Gameplay.Players;
	using Eco.Shared.Localization;

	public static class Awaitable
	{
		/// <summary>
		/// Asks the user in a confirmation box; true when they confirm, false when they are offline.
		/// </summary>
		public static Task<bool> ConfirmBoxAsync(User user, FormattableString text)
		{
			return user?.Player == null ? Task.FromResult(false) : user.Player.ConfirmBox(Localizer.Do(text));
		}
	}
}
