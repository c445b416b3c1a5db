namespace Eco.Welbeto.Helpers
{
	using Eco.Gameplay.Players;
	using Eco.Gameplay.Systems.Chat;
	using Eco.Shared.Services;

	/// <summary>
	/// Server messages to a user's chat.
	/// </summary>
	public static class Chat
	{
		/// <summary>
		/// A confirmation in the notifications.
		/// </summary>
		public static void SendPlayerConf(User user, string msg)
		{
			SendPlayerConf(false, user, msg);
		}

		/// <summary>
		/// A confirmation in the notifications; an update also shows in an info box.
		/// </summary>
		public static void SendPlayerConf(bool isUpdate, User user, string msg)
		{
			ChatManager.ServerMessageToPlayer(Textual.Localize(msg), user, DefaultChatTags.Notification, isUpdate ? MessageCategory.InfoBox : MessageCategory.Private);
		}

		public static void SendPlayer(string msg, User user)
		{
			SendPlayer(msg, user, MessageCategory.Private);
		}

		public static void SendPlayer(string msg, User user, MessageCategory category)
		{
			ChatManager.ServerMessageToPlayer(Textual.Localize(msg), user, DefaultChatTags.General, category);
		}
	}
}
