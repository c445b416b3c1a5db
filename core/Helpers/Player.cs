namespace Eco.Welbeto.Helpers
{
	using System.Net;
	using Eco.Gameplay.Players;

	/// <summary>
	/// A user's connection.
	/// </summary>
	public static class Player
	{
		public static bool IsOnline(User user)
		{
			return user != null && user.IsOnline;
		}

		/// <summary>
		/// The address the user connects from, IPv4 where it is one; null when offline.
		/// </summary>
		public static IPAddress ExtractIpRaw(User user)
		{
			IPAddress address = user?.Client?.RemoteAddress;
			return address != null && address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
		}

		public static string ExtractIp(User user)
		{
			return ExtractIpRaw(user)?.ToString();
		}
	}

	/// <summary>
	/// The Player helpers as extension methods of a user.
	/// </summary>
	public static class UserExtensions
	{
		public static bool IsOnline(this User user)
		{
			return Player.IsOnline(user);
		}

		public static string ExtractIp(this User user)
		{
			return Player.ExtractIp(user);
		}
	}
}
