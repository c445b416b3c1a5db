/*
 * Admin chat subcommands that deliver formatted text to players: a broadcast to everyone online, a
 * private test copy of that broadcast, a warning and a direct message. Each one builds a rich-text
 * string, sends it as chat through TryMsg or TryMsgToAll, optionally shows a pop-up through
 * TryPop, and usually confirms to the issuing admin. The tag-based commands first validate the
 * pop-up flags and the tag with Display helpers, and they stop without sending anything when
 * either check returns true.
 */
namespace Eco.Welbeto.PlayerManager.Commands
{
    #region Using Statements
    using Eco.Gameplay.Players;
    using Eco.Gameplay.Systems.Chat;
    using Eco.Welbeto.Helpers;
    using Eco.Welbeto.PlayerManager.Helpers;
    using Eco.Shared.Services;
    using Eco.Shared.Utils;
    using static Eco.Welbeto.Helpers.Chat;
    using static Eco.Welbeto.Helpers.Player;
    using static Eco.Welbeto.Helpers.Textual;
    using static Eco.Welbeto.PlayerManager.Helpers.Display;
    using Display = Eco.Welbeto.PlayerManager.Helpers.Display;
    #endregion

    internal class Chat : IChatCommandHandler
    {
        #region Messaging Commands
        [ChatSubCommand("ManagePlayer", "Sends server announcement.", "Ann", ChatAuthorizationLevel.Admin)]
        public static void Ann(User user, string text, int size = 28, bool showAsPopUp = false, bool showAsOKBox = true, bool leaveIfOffline = true, bool showINotifications = true, string windowHeader = "Server Announcement", string    tag = "Notification")
        {
            string cmd = "ann";


            // Trimming happens before validation, so " Notification " is checked and matched as
            // "Notification".
            tag = tag.Trim();
            windowHeader = windowHeader.Trim();

            // If either helper returns true, the command ends before any message is built or sent.
            // Because of the ||, the tag check is skipped when the pop-up check has already
            // returned true.
            if (Display.CorrectPopUpTypeExclusive(user, showAsPopUp, showAsOKBox, cmd) || Display.CorrectTagType(user, cmd, tag))
            {
                return;
            }

            // With size 28, the default header and the text "hello", the result is
            // "<size=28><color=yellow>Server Announcement</color>: hello</size>".
            string message = $"<size={size}>" +
                            $"<color=yellow>{windowHeader}</color>" +
                            $": {text}" +
                            "</size>";

            // Only the exact, case-sensitive tag "Notification" selects the Notification channel;
            // any other tag that passed validation goes to General.
            TryMsgToAll(tag.Equals("Notification") ? DefaultChatTags.Notification : DefaultChatTags.General, showINotifications, leaveIfOffline, message);

            // Pop-ups go only to users who are online at this moment, and every one of them
            // receives the same flags, header, text and size.
            UserManager.OnlineUsers.ForEach(u =>
            {
                TryPop(u, showAsPopUp, showAsOKBox, windowHeader, text, size);
            });

            SendPlayerConf(user, LocalizeStr("Announcement has been sent."));
        }

        /// <summary>
        /// Uses the same validation and message as Ann, but both the chat message and the pop-up go
        /// only to the issuer, and no confirmation is sent.
        /// </summary>
        [ChatSubCommandAttribute("ManagePlayer", "Sends test (invisible) server announcement, only to the issuing user.", "AnnTest", ChatAuthorizationLevel.Admin)]
        public static void AnnTest(User user, string text, int size = 28, bool showAsPopUp = false, bool showAsOKBox = true, bool leaveIfOffline = true, bool showINotifications = true, string windowHeader = "Server Announcement", string    tag = "Notification")
        {
            string cmd = "AnnTest";

            tag = tag.Trim();
            windowHeader = windowHeader.Trim();

            if (Display.CorrectPopUpTypeExclusive(user, showAsPopUp, showAsOKBox, cmd) || Display.CorrectTagType(user, cmd, tag))
            {
                return;
            }

            string message = $"<size={size}>" +
                            $"<color=yellow>{windowHeader}</color>" +
                            $": {text}" +
                            "</size>";

            DefaultChatTags chatTag = tag.Equals("Notification") ? DefaultChatTags.Notification : DefaultChatTags.General;

            TryMsg(user, chatTag, showINotifications, leaveIfOffline, message);
            TryPop(user, showAsPopUp, showAsOKBox, windowHeader, text, size);
        }

        /// <summary>
        /// Has no validation step and no tag or offline parameters: the chat message always uses
        /// the Notification tag, with both TryMsg flags set to true.
        /// </summary>
        [ChatSubCommandAttribute("ManagePlayer", "Sends warning to user.", "Warn", ChatAuthorizationLevel.Admin)]
        public static void Warn(User user, User targetUser, string text, int size = 28, bool showAsPopUp = false, bool showAsOKBox = true, string windowHeader = "Warning")
        {
            windowHeader = windowHeader.Trim();

            // Embeds the issuer's UI link so the target sees who warned them.
            var msgText = LocalizeFormat("You have been {0}warned{1} by {2}", "<color=red>", "</color>", user.UILink());


            // The chat size is fixed at 26 here; the size parameter only reaches the pop-up.
            string message = $"<size=26>{msgText}<br>" +
                            $"<br><color=yellow>{LocalizeStr("Warning text:")}</color> {text}" +
                            "</size>";

            TryMsg(targetUser, DefaultChatTags.Notification, true, true, message);
            // The pop-up body is the full message, including the warned-by line and its size tags.
            TryPop(targetUser, showAsPopUp, showAsOKBox, windowHeader, message, size);

            SendPlayerConf(user, LocalizeStr("Warning has been sent."));
        }

        [ChatSubCommandAttribute("ManagePlayer", "Sends server message to specific user.", "MsgMe", ChatAuthorizationLevel.Admin)]
        public static void MsgMe(User user, User targetUser, string text, int size = 28, bool showAsPopUp = false, bool showAsOKBox = true, bool showInNotifications = true, bool leaveIfOffline = true, string windowHeader = "Administrative Message", string tag = "General")
        {
            string cmd = "MsgMe";

            tag = tag.Trim();
            windowHeader = windowHeader.Trim();

            // These unqualified calls resolve through the static import of Display, which holds
            // the same helpers Ann uses.
            if (CorrectPopUpTypeExclusive(user, showAsPopUp, showAsOKBox, cmd) || CorrectTagType(user, cmd, tag))
            {
                return;
            }

            DefaultChatTags chatTag = tag.Equals("Notification") ? DefaultChatTags.Notification : DefaultChatTags.General;

            // senderLink is appended to both versions, so the target sees the sender in chat and
            // in the pop-up.
            string senderLink = $"<i><size=16>(-){LocalizeFormat("sent by: {0}", user.UILink())}</i></size>";

            string message = $"<color=yellow>{windowHeader}</color>:" +
                            $" {text}" +
                            $"<br>{senderLink}";

            // The pop-up version leaves out the header because TryPop receives it separately as
            // the window title.
            string message2 = $"{text}<br>" +
                                $"<br>{senderLink}";

            TryMsg(targetUser, chatTag, showInNotifications, leaveIfOffline, message);
            TryPop(targetUser, showAsPopUp, showAsOKBox, windowHeader, message2, size);

            SendPlayerConf(user, LocalizeStr("Your message has been sent."));
        }
        #endregion
    }
}
