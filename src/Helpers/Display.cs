using System;
using System.Linq;
using System.Net.Sockets;
using System.Security.Policy;
using Eco.Core.Utils;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Items;
using Eco.Gameplay.Players;
using Eco.Gameplay.Skills;
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Systems.TextLinks;
using Eco.Shared.Networking;
using Eco.Shared.Services;
using Eco.Shared.Utils;
using Eco.Welbeto.Helpers;
using Eco.Welbeto.PlayerManager;
using Eco.Welbeto.Entities;
using Config = Eco.Welbeto.PlayerManager.Config;

namespace Eco.Welbeto.PlayerManager.Helpers
{
    public class Display
    {

        /// <summary>
        /// Checks the player's submitted chat tag type against the allowed tag types and reports an error if it is unknown.
        /// </summary>
        /// <param name="user">The target user.</param>
        /// <param name="cmd">The command name.</param>
        /// <param name="tagType">The submitted tag type.</param>
        /// <returns>True if the tag type is not allowed.</returns>
        public static bool CorrectTagType(User user, string cmd, string tagType)
        {
            if (!Config.chatTagTypes.Any(x => x.Equals(tagType, StringComparison.OrdinalIgnoreCase)))
            {
                string example = Textual.LocalizeFormat("For tag types use either: {0}", "<color=" + "yellow" + ">" + string.Join(", ", Config.chatTagTypes) + "</color>");
                Errors.Error(user, cmd, err: example);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks that the player did not submit both pop up types: 'popup' and 'okbox'.
        /// </summary>
        /// <param name="user">The target user.</param>
        /// <param name="showAsPopUp">True or False.</param>
        /// <param name="showAsOKBox">True or False.</param>
        /// <param name="cmd">The command name.</param>
        /// <returns>True if both were selected.</returns>
        public static bool CorrectPopUpTypeExclusive(User user, bool showAsPopUp, bool showAsOKBox, string cmd)
        {

            if (showAsPopUp & showAsOKBox)
            {
                string param = "showAsPopUp";
                string param2 = "showAsOKBox";
                string example = Textual.LocalizeFormat("Use only one, either: {0}", "<color=" + "yellow" + ">" + param + "</color>" + " or " + "<color=" + "yellow" + ">" + param2 + "</color>" + ".");
                Errors.Error(user, cmd, err: example);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Tries to post display message to player.
		/// </summary>
		/// <param name="targetUser">The target user.</param>
		/// <param name="showAsPopUp">True or False.</param>
		/// <param name="showAsOKBox">True or False.</param>
		/// <param name="windowTitle">Pop up window title.</param>
		/// <param name="msg">Append message.</param>
		/// <param name="size">The size.</param>
		public static void TryPop(User targetUser, bool showAsPopUp, bool showAsOKBox, string windowTitle, string msg, int size)
		{
			// Nothing is shown to offline users or when neither flag is set; with both flags set,
			// the OK box and the info panel are both opened.
			if ((showAsOKBox | showAsPopUp) && targetUser.IsOnline)
			{
				try
				{
					if (showAsOKBox)
					{
						string message = "<size=" + size + ">" + "<color=yellow>" + windowTitle + "</color>" + "<br>" + "<br>" + msg + "</size>";
						targetUser.Player.OkBox(Textual.Localize(message));
					}
					if (showAsPopUp)
					{
						string message = "<size=" + size + ">" + msg + "</size>";
						targetUser.Player.OpenInfoPanel(windowTitle, message, "general");
					}
				}
				catch (Exception)
				{
					// Any failure while showing either window is reported instead of thrown, so
					// the caller continues.
					Errors.ConsolePopUpFailed(targetUser);
				}
			}
		}

		/// <summary>
		/// Tries to post a message to all.
		/// </summary>
		/// <param name="chatTag">The chat tag.</param>
		/// <param name="important">if set to <c>true</c> [important].</param>
		/// <param name="leaveIfOffline">if set to <c>true</c> [leave if offline].</param>
		/// <param name="msg">Message.</param>
		public static void TryMsgToAll(DefaultChatTags chatTag, bool important, bool leaveIfOffline, string msg)
		{
			// The category applies to online users only; messages left for offline users are
			// always sent as Important.
			MessageCategory category = important ? MessageCategory.Important : MessageCategory.Private;
			foreach (User targetUser in UserManager.Users)
			{
				if (targetUser.IsOnline) { ChatManager.ServerMessageToPlayer(Textual.Localize(msg), targetUser, chatTag, category); }
				if (!targetUser.IsOnline && leaveIfOffline) { ChatManager.ServerMessageToPlayer(Textual.Localize(msg), targetUser, chatTag, MessageCategory.Important); }
			}
		}

		/// <summary>
		/// Tries to post message to selected player.
		/// </summary>
		/// <param name="targetUser">The target user.</param>
		/// <param name="chatTag">The chat tag.</param>
		/// <param name="important">if set to <c>true</c> [important].</param>
		/// <param name="leaveIfOffline">if set to <c>true</c> [leave if offline].</param>
		/// <param name="msg">The append.</param>
		public static void TryMsg(User targetUser, DefaultChatTags chatTag, bool important, bool leaveIfOffline, string msg)
		{
			if (targetUser.IsOnline) { ChatManager.ServerMessageToPlayer(Textual.Localize(msg), targetUser, chatTag, important ? MessageCategory.Important : MessageCategory.Private); }
			if (!targetUser.IsOnline && leaveIfOffline) { ChatManager.ServerMessageToPlayer(Textual.Localize(msg), targetUser, chatTag, MessageCategory.Important); }
		}
    }
}
