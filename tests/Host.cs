using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Players;
using Eco.Mods.Content;
using Eco.Welbeto.PlayerManager;
using NLog;
using NLog.Targets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayerManager.Tests
{
	/// <summary>
	/// The world set-up the tests share, done as the host does it.
	/// </summary>
	public static class Host
	{
		private static readonly MemoryTarget memory = new MemoryTarget { Layout = "${message}" };

		public static IList<string> Log => memory.Logs;

		/// <summary>
		/// A fresh world with the plug-in loaded from no config file; an admin (from a loopback
		/// address) and bob (from a public one) join.
		/// </summary>
		public static (User admin, User bob) Start()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			World.Register();
			LogManager.Setup().LoadConfiguration(b => b.ForLogger().WriteTo(memory));
			memory.Logs.Clear();
			UserManager.Users.Clear();
			GroupsManager.Data.Groups.Clear();
			if (File.Exists(Config.configFullNamePath))
			{
				File.Delete(Config.configFullNamePath);
			}
			_ = new PlayerManagerDirector();
			User admin = Join("admin", "127.0.0.1");
			admin.IsAdmin = true;
			return (admin, Join("bob", "203.0.113.5"));
		}

		public static User Join(string name, string address)
		{
			return UserManager.Connect(name, IPAddress.Parse(address));
		}
	}
}
