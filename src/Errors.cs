/*
 * Chat error reporting for the player manager commands. Each method builds a message, mostly
 * through the Textual localize helpers with user or skill links inserted, and passes it to the
 * inherited Welbeto.Errors.Error along with the calling user and the command name, using null for
 * the two middle arguments. The one exception writes to the server console through ErrorConsole
 * instead of addressing a user.
 */
namespace Eco.Welbeto.PlayerManager
{
	using Eco.Gameplay.Players;
	using Eco.Gameplay.Systems.TextLinks;
	using System;

	/// <summary>
	/// Lists of error messages for new local commands injected into chat.
	/// </summary>
	public class Errors : Welbeto.Errors
	{
		public static void ErrorRootSkill(User user, string cmd, Gameplay.Skills.Skill skill)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeFormat("{0} is a root skill and cannot be altered.", skill.UILink());
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		public static void ErrorPropNotExists(User user, string cmd)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeStr("Could not find anything. Check name.");
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		public static void ErrorUnlearntNoScroll(User user, string cmd)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeStr("This skill requires no scroll to learn, it has no unlearnt state. Standard reset will be performed.");
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		/// <summary>
		/// Picks the more specific message when it can. If the given skill type resolves to a skill
		/// object, the text links that skill. If the type is null or resolves to nothing, the text
		/// quotes the name the caller searched for.
		/// </summary>
		public static void ErrorUserPropUnknown(User user, string cmd, string propName, Type skill)
		{
			string msg;
			if (skill != null)
			{
				Gameplay.Skills.Skill skillObj = Helpers.Data.GetSkillFromType(skill);
				if (skillObj != null)
				{
					msg = Welbeto.Helpers.Textual.LocalizeFormat("{0} doesn't know skill {1}", user.UILink(), skillObj.UILink());
					Welbeto.Errors.Error(user, cmd, null, null, msg);
					// Returning here stops the fallback message below from being sent as a second
					// error.
					return;
				}
			}
			msg = Welbeto.Helpers.Textual.LocalizeFormat("{0} doesn't know any skill, containing name {1}", user.UILink(), propName);
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		public static void ErrorMultipleProp(User user, string cmd, string prop)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeFormat("String {0} returns multiple options. Use more precise name.", prop);
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		public static void ErrorUnableIp(User user, User userToCheck, string cmd)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeFormat("Unable to retrieve the IP address of user {0}. Check if the target is still connected.", userToCheck.Name);
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		/// <summary>
		/// Sends a short headline plus a second detail string built from an array of pieces, with
		/// the service status and the response body in yellow italics.
		/// </summary>
		public static void ErrorNoIPDetails(User user, string cmd, string msgStatus, string msgBody)
		{
			string msg = "There was an error retrieving detailed IP Address info.";
			string msgDetails = Welbeto.Helpers.Textual.LocalizeFromArray(
				new string[] { "Status", ": ", msgStatus, "Error message", ": <i><color=yellow>", msgBody, "</color></i>" });
			Welbeto.Errors.Error(user, cmd, null, null, msg, msgDetails);
		}

		public static void ErrorUserNoTalents(User user, User targetUser, string cmd)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeFormat("{0} does not have any talents selected.", targetUser.UILink());
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		public static void ErrorLocalPlayerNotOnline(User user, string cmd, User targetUser)
		{
			string msg = Welbeto.Helpers.Textual.LocalizeFormat("Target user {0} is offline.", targetUser.UILink());
			Welbeto.Errors.Error(user, cmd, null, null, msg);
		}

		/// <summary>
		/// Takes only the target user, so it reports to the server console rather than to anyone's
		/// chat, and it uses the target's plain name instead of a UI link.
		/// </summary>
		public static void ConsolePopUpFailed(User targetUser)
		{
			Welbeto.Errors.ErrorConsole(Welbeto.Helpers.Textual.LocalizeFormat("Opening popup window for {0} failed, they went offline meanwhile.", targetUser.Name), null, null, false);
		}
	}
}
