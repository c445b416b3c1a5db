// Stand-in for the game server's users, players, clients, experience and inventory: plain classes holding
// real state, with what reaches a user kept in User.Received. The game server itself is not rebuilt.
namespace Eco.Gameplay.Players
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading.Tasks;
	using Eco.Gameplay.Skills;
	using Eco.Shared.Localization;
	using Eco.Shared.Networking;

	/// <summary>
	/// An account on the server; it keeps its state while offline.
	/// </summary>
	public class User
	{
		public string Name { get; set; }

		public int Id { get; set; }

		public string SteamId { get; set; }

		public string SlgId { get; set; }

		/// <summary>
		/// May use Admin-level chat commands.
		/// </summary>
		public bool IsAdmin { get; set; }

		/// <summary>
		/// The player while connected; null while offline.
		/// </summary>
		public Player Player { get; set; }

		public Client Client => Player?.Client;

		public bool IsOnline => Player != null;

		public UserXP UserXP { get; } = new UserXP();

		public Skillset Skillset { get; } = new Skillset();

		public Talentset Talentset { get; } = new Talentset();

		public Inventory Inventory { get; } = new Inventory();

		/// <summary>
		/// All that reached this user, oldest first, each as "kind: text".
		/// </summary>
		public List<string> Received { get; } = new List<string>();

		/// <summary>
		/// Tells the clients that a property changed; the stand-in has no clients to tell.
		/// </summary>
		public void Changed(string property)
		{
		}

		public string UILink()
		{
			return "<link=\"User:" + Name + "\">" + Name + "</link>";
		}

		public override string ToString()
		{
			return Name;
		}

		internal void Show(string kind, string text)
		{
			Received.Add(kind + ": " + text);
		}
	}

	/// <summary>
	/// All users of the server.
	/// </summary>
	public static class UserManager
	{
		public static List<User> Users { get; } = new List<User>();

		public static IEnumerable<User> OnlineUsers => Users.Where(u => u.IsOnline);

		public static Action<User> OnPlayerSkillsChanged = user => { };

		public static Action<User> OnPlayerDefaultsChanged = user => { };

		/// <summary>
		/// A user connects from an address; on the first join the user is created with the starting
		/// state: the starting skills, one free star, none earned, a few items, no talents.
		/// </summary>
		public static User Connect(string name, IPAddress address)
		{
			User user = Users.FirstOrDefault(u => u.Name == name);
			if (user == null)
			{
				user = new User { Name = name, Id = Users.Count + 1 };
				user.Skillset.Reset();
				user.UserXP.StarsAvailable = 1;
				user.Inventory.Items.AddRange(new[] { "Stone Axe", "Wooden Shovel", "Campfire" });
				Users.Add(user);
			}
			user.Player = new Player(user, address);
			return user;
		}
	}

	/// <summary>
	/// A connected user's presence: boxes and panels shown on their screen.
	/// </summary>
	public class Player
	{
		private TaskCompletionSource<bool> confirmation;

		public Player(User user, IPAddress address)
		{
			User = user;
			Client = new Client(this, address);
		}

		public User User { get; }

		public Client Client { get; }

		/// <summary>
		/// True while a confirmation box waits for its answer.
		/// </summary>
		public bool AwaitingConfirmation => confirmation != null;

		public void OkBox(LocString text)
		{
			User.Show("ok box", text.ToString());
		}

		/// <summary>
		/// Shows an OK box; the stand-in's user acknowledges it at once.
		/// </summary>
		public Task OkBoxAwaitable(LocString text)
		{
			OkBox(text);
			return Task.CompletedTask;
		}

		public void OpenInfoPanel(string title, string text, string id)
		{
			User.Show("info panel", title + ": " + text);
		}

		public void OpenCustomPanel(string title, string text, string id)
		{
			User.Show("custom panel", title + ": " + text);
		}

		/// <summary>
		/// Shows a yes/no box; the task ends with the answer given to AnswerConfirmation.
		/// </summary>
		public Task<bool> ConfirmBox(LocString text)
		{
			User.Show("confirm box", text.ToString());
			confirmation = new TaskCompletionSource<bool>();
			return confirmation.Task;
		}

		/// <summary>
		/// The user answers the open confirmation box, if any.
		/// </summary>
		public void AnswerConfirmation(bool yes)
		{
			TaskCompletionSource<bool> answered = confirmation;
			confirmation = null;
			answered?.SetResult(yes);
		}
	}

	/// <summary>
	/// A user's experience and specialty stars.
	/// </summary>
	public class UserXP
	{
		public int StarsAvailable { get; set; }

		public int TotalStarsEarned { get; set; }

		public float XP { get; private set; }

		public void AddExperience(float amount)
		{
			XP += amount;
		}
	}

	/// <summary>
	/// The items a user carries.
	/// </summary>
	public class Inventory
	{
		public List<string> Items { get; } = new List<string>();

		public void Clear()
		{
			Items.Clear();
		}
	}
}

namespace Eco.Shared.Networking
{
	using System.Net;
	using Eco.Gameplay.Players;

	/// <summary>
	/// A player's connection.
	/// </summary>
	public class Client
	{
		private readonly Player player;

		public Client(Player player, IPAddress remoteAddress)
		{
			this.player = player;
			RemoteAddress = remoteAddress;
		}

		public IPAddress RemoteAddress { get; }

		/// <summary>
		/// True for a loopback or private-range address.
		/// </summary>
		public bool IsLocal
		{
			get
			{
				byte[] b = RemoteAddress.MapToIPv4().GetAddressBytes();
				bool v4 = RemoteAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || RemoteAddress.IsIPv4MappedToIPv6;
				return IPAddress.IsLoopback(RemoteAddress) || (v4 && (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168)));
			}
		}

		/// <summary>
		/// Closes the connection: the user goes offline.
		/// </summary>
		public void Disconnect(string reason, string message)
		{
			player.User.Show("disconnect", reason + " " + message);
			player.User.Player = null;
		}
	}
}
