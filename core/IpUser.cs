namespace Eco.Welbeto.Entities
{
	using System.Linq;
	using System.Net;
	using Eco.Gameplay.Players;

	/// <summary>
	/// A user and the address they connect from.
	/// </summary>
	public class IpUser
	{
		public IPAddress IPAddress { get; set; }

		public int UserId { get; set; }

		public string NameUILink => UserManager.Users.FirstOrDefault(u => u.Id == UserId)?.UILink();
	}
}
