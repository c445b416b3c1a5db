// Stand-in for the game server's chat API: command attributes the host registers, and server messages to a user.
namespace Eco.Gameplay.Systems.Chat
{
	using System;
	using Eco.Gameplay.Players;
	using Eco.Shared.Localization;
	using Eco.Shared.Services;

	/// <summary>
	/// A class whose chat command methods the host registers.
	/// </summary>
	public interface IChatCommandHandler
	{
	}

	/// <summary>
	/// Who may use a chat command.
	/// </summary>
	public enum ChatAuthorizationLevel { User, Admin }

	/// <summary>
	/// A chat command, typed as /name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ChatCommandAttribute : Attribute
	{
		public ChatCommandAttribute(string name, string description, ChatAuthorizationLevel level)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// A sub-command of a chat command, typed as /parent name args.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ChatSubCommandAttribute : Attribute
	{
		public ChatSubCommandAttribute(string parent, string description, string name, ChatAuthorizationLevel level)
		{
			Parent = parent;
			Name = name;
			Level = level;
		}

		public string Parent { get; }

		public string Name { get; }

		public ChatAuthorizationLevel Level { get; }
	}

	/// <summary>
	/// Server messages in a user's chat; offline users find them when they come back.
	/// </summary>
	public static class ChatManager
	{
		public static void ServerMessageToPlayer(LocString message, User user, DefaultChatTags tag, MessageCategory category)
		{
			user.Show("chat " + tag + "/" + category, message.ToString());
		}
	}
}

namespace Eco.Shared.Services
{
	/// <summary>
	/// The chat tab a server message goes to.
	/// </summary>
	public enum DefaultChatTags { Notification, General }

	/// <summary>
	/// How a server message is shown.
	/// </summary>
	public enum MessageCategory { InfoBox, Important, Private }
}
