// The start: a short console host doing the game server's part with the stand-in from stubs/. It loads the
// plug-in, registers its chat commands, and passes the lines typed on standard input to it (see README.md).
namespace Example
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using Eco.Core.Plugins.Interfaces;
	using Eco.EM.Framework.Groups;
	using Eco.Gameplay.Civics.GameValues;
	using Eco.Gameplay.Players;
	using Eco.Gameplay.Skills;
	using Eco.Gameplay.Systems.Chat;
	using Eco.Gameplay.Systems.Tooltip;
	using Eco.Mods.Content;
	using Eco.Shared.Localization;
	using Eco.Shared.Services;
	using NLog;

	public static class Program
	{
		/// <summary>
		/// Keys are "parent name" for a sub-command or the command name alone, compared ignoring
		/// case, so /PM Reset and /pm reset reach the same method; a later method with the same key
		/// replaces the earlier one.
		/// </summary>
		private static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Counts how many of each user's Received entries were already echoed, so each pass prints
		/// only the new ones.
		/// </summary>
		private static readonly Dictionary<User, int> printed = new Dictionary<User, int>();
		private static Assembly plugin;
		/// <summary>
		/// Holds the last command's task across input lines, so a later "yes" or "no" line can go
		/// on waiting for a command paused at a confirmation box.
		/// </summary>
		private static Task running = Task.CompletedTask;

		public static void Main()
		{
			LogManager.Setup().LoadConfiguration(b => b.ForLogger().WriteToConsole("log ${level}: ${message}"));
			World.Register();
			plugin = typeof(Eco.Welbeto.PlayerManager.Config).Assembly;
			// Passing true to CreateInstance lets plug-ins with non-public constructors load; the
			// instances aren't kept, only their status is printed.
			foreach (Type type in plugin.GetTypes().Where(t => typeof(IModKitPlugin).IsAssignableFrom(t)))
			{
				var loaded = (IModKitPlugin)Activator.CreateInstance(type, true);
				Console.WriteLine(loaded + ": " + loaded.GetStatus());
			}
			// GetMethods yields only public methods; a method carrying both attributes is
			// registered under its sub-command key.
			foreach (MethodInfo method in plugin.GetTypes().Where(t => typeof(IChatCommandHandler).IsAssignableFrom(t)).SelectMany(t => t.GetMethods()))
			{
				var sub = method.GetCustomAttribute<ChatSubCommandAttribute>();
				var top = method.GetCustomAttribute<ChatCommandAttribute>();
				if (sub != null || top != null)
				{
					commands[sub != null ? sub.Parent + " " + sub.Name : top.Name] = method;
				}
			}
			Console.WriteLine(commands.Count + " chat commands registered.");
			string line;
			// ReadLine returns null at the end of input, which ends the host.
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					Handle(line.Trim());
				}
				catch (Exception e)
				{
					// Invoke wraps a command's exception in another one, so the inner message is
					// the one that means something.
					Console.WriteLine("error: " + (e.InnerException ?? e).Message);
				}
				// This runs after every line, even a failed one, so messages sent before an error
				// still print.
				foreach (User user in UserManager.Users)
				{
					printed.TryGetValue(user, out int seen);
					// Example: a user with 5 received entries and 3 printed shows the entries at
					// index 3 and 4, then printed becomes 5.
					user.Received.Skip(seen).ToList().ForEach(r => Console.WriteLine("  to " + user.Name + ", " + r));
					printed[user] = user.Received.Count;
				}
			}
		}

		private static User Find(string name)
		{
			// Throws for an unknown name, and the main loop reports this as an error line.
			return UserManager.Users.FirstOrDefault(u => u.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no user " + name);
		}

		private static void Handle(string line)
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
			{
				return;
			}
			if (w[0].EndsWith(':'))
			{
				// Everything after the first slash is the command; with no slash IndexOf gives -1
				// and the whole line is passed on.
				Chat(Find(w[0].TrimEnd(':')), line.Substring(line.IndexOf('/') + 1));
				return;
			}
			switch (w[0])
			{
				case "join":
					User user = UserManager.Connect(w[1], IPAddress.Parse(w[2]));
					// "admin" anywhere among the words counts, and |= keeps a flag set at an
					// earlier join.
					user.IsAdmin |= w.Contains("admin");
					// An id that isn't given leaves the user's previous one in place.
					user.SteamId = w.FirstOrDefault(a => a.StartsWith("steam="))?.Substring(6) ?? user.SteamId;
					user.SlgId = w.FirstOrDefault(a => a.StartsWith("slg="))?.Substring(4) ?? user.SlgId;
					break;
				case "leave":
					Find(w[1]).Player = null;
					break;
				case "group":
					// Any group of that name is removed first, so repeating the line redefines the
					// members instead of adding a second group.
					GroupsManager.Data.Groups.RemoveAll(g => g.GroupName == w[1]);
					GroupsManager.Data.Groups.Add(new Group { GroupName = w[1], GroupUsers = w.Skip(2).Select(Find).Select(u => new SimpleGroupUser { SteamID = u.SteamId, SlgID = u.SlgId }).ToList() });
					break;
				case "talent":
					// Takes the first talent whose type name contains the word, ignoring case;
					// First throws when none matches.
					Find(w[1]).Talentset.Talents.Add(Talent.TypeToTalent.Keys.First(t => t.Name.Contains(w[2], StringComparison.OrdinalIgnoreCase)));
					break;
				case "xp":
					Find(w[1]).UserXP.AddExperience(float.Parse(w[2], CultureInfo.InvariantCulture));
					break;
				case "show":
					Show(Find(w[1]));
					break;
				case "yes":
				case "no":
					// Answers the first user found with an open box, whoever typed the line, then
					// goes on waiting for the paused command.
					UserManager.Users.First(u => u.Player?.AwaitingConfirmation == true).Player.AnswerConfirmation(w[0] == "yes");
					Wait();
					break;
				case "hover":
					foreach (MethodInfo tooltip in plugin.GetTypes().SelectMany(t => t.GetMethods()).Where(m => m.GetCustomAttribute<TooltipAttribute>() != null))
					{
						// Each tooltip method is called as a static method with the target user
						// (third word) and a context for the viewing player (second word).
						Console.WriteLine("tooltip " + tooltip.Name + ": " + tooltip.Invoke(null, new object[] { Find(w[2]), new TooltipContext { Player = Find(w[1]).Player } }));
					}
					break;
				case "law":
					Law(w);
					break;
				default:
					Console.WriteLine("unknown line: " + line);
					break;
			}
		}

		/// <summary>
		/// The user types a chat command; its arguments are comma-separated, missing ones take their defaults.
		/// </summary>
		private static void Chat(User user, string typed)
		{
			// Splits into at most three parts, so the argument text keeps its spaces; "pm reset,
			// alice, 2" gives the key "pm reset" and the pieces "alice" and " 2".
			string[] words = typed.Split(' ', 3);
			string key = words.Length > 1 ? words[0] + " " + words[1].TrimEnd(',') : words[0];
			if (!commands.TryGetValue(key, out MethodInfo method))
			{
				Console.WriteLine("unknown command: /" + key);
				return;
			}
			var sub = method.GetCustomAttribute<ChatSubCommandAttribute>();
			// Only sub-commands carry a level here, so top-level commands run for anyone.
			if (sub != null && sub.Level == ChatAuthorizationLevel.Admin && !user.IsAdmin)
			{
				ChatManager.ServerMessageToPlayer(Localizer.DoStr("You are not authorized to use /" + key + "."), user, DefaultChatTags.General, MessageCategory.Private);
				return;
			}
			string[] given = words.Length > 2 ? words[2].Split(',') : new string[0];
			ParameterInfo[] parameters = method.GetParameters();
			// Parameter 0 gets the calling user and parameter i gets comma piece i-1; for (User,
			// User target, int a = 1, int b = 2), "alice,,3" gives target alice, a 1 and b 3.
			object[] args = parameters.Select((p, i) => i == 0 ? user : i - 1 < given.Length && given[i - 1].Trim().Length > 0 ? Convert(given[i - 1].Trim(), p.ParameterType)
				: p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException("missing argument " + p.Name)).ToArray();
			// A void method returns null, which becomes a completed task.
			running = method.Invoke(null, args) as Task ?? Task.CompletedTask;
			Wait();
		}

		private static object Convert(string text, Type type)
		{
			// User parameters are looked up by name; other values use the invariant culture, so
			// "1.5" parses the same in any locale.
			return type == typeof(User) ? Find(text) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Waits for the running command to finish, unless it waits on a confirmation box.
		/// </summary>
		private static void Wait()
		{
			// Also stops while a box is open, so the host can read the answering line; the command
			// itself stays pending.
			SpinWait.SpinUntil(() => running.IsCompleted || UserManager.Users.Any(u => u.Player?.AwaitingConfirmation == true));
			if (running.IsFaulted)
			{
				Console.WriteLine("error: " + running.Exception.InnerException.Message);
			}
		}

		private static void Show(User user)
		{
			Console.WriteLine(user.Name + ": " + (user.IsOnline ? "online from " + user.Client.RemoteAddress : "offline") + ", free stars " + user.UserXP.StarsAvailable
				+ ", earned " + user.UserXP.TotalStarsEarned + ", XP " + user.UserXP.XP + ", items " + user.Inventory.Items.Count);
			Console.WriteLine("  skills: " + string.Join(", ", user.Skillset.Skills.Select(s => s.DisplayName + " " + s.Level)));
			Console.WriteLine("  talents: " + string.Join(", ", user.Talentset.Talents.Select(t => t.Name)));
		}

		/// <summary>
		/// Evaluates a law value of the plug-in for a citizen, with the number as its limit.
		/// </summary>
		private static void Law(string[] w)
		{
			// Takes the first plug-in type with that simple name; Citizen is set through dynamic,
			// so a missing property fails only at run time.
			dynamic value = Activator.CreateInstance(plugin.GetTypes().First(t => t.Name == w[1]));
			value.Citizen = new ConstantValue<User>(Find(w[2]));
			if (w.Length > 3)
			{
				((Type)value.GetType()).GetProperties().First(p => p.PropertyType == typeof(GameValue<float>)).SetValue(value, Make.Number(float.Parse(w[3], CultureInfo.InvariantCulture)));
			}
			// The value is evaluated with no context object.
			dynamic result = value.Value(null);
			Console.WriteLine(w[1] + " = " + result.Val + " " + result.Message);
		}
	}
}
