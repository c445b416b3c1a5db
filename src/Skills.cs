/*
 * Admin chat commands that change an Eco player's specialty points (stars), level, talents and
 * skills. Each handler checks its input first and stops with a Welbeto.Errors message on the first
 * failed check. It then changes the target's UserXP, Skillset or Talentset, raises change
 * notifications such as Changed, Skill.OnSkillsChanged and the UserManager events, and reports to
 * the admin, the server log and, when online, the target. The bulk grant, full reset and spec
 * refund wait for the admin to accept a confirmation box before changing anything. Resets that
 * touch scroll-gated skill trees end by disconnecting the target so the client rebuilds its skill
 * panel.
 */
using Eco.Core;
using Eco.Core.Controller;
using Eco.Core.Plugins.Interfaces;
using Eco.Core.Utils;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Items;
using Eco.Gameplay.Players;
using Eco.Gameplay.Skills;
using Eco.Gameplay.Systems.Tooltip;
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Systems.TextLinks;
using Eco.ModKit;
using Eco.ModKit.Statics;
using Eco.Shared;
using Eco.Shared.Localization;
using Eco.Shared.Networking;
using Eco.Shared.Services;
using Eco.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Textual = Eco.Welbeto.Helpers.Textual;
using Awaitable = Eco.Welbeto.Helpers.Awaitable;

namespace Eco.Welbeto.PlayerManager
{
    /// <summary>
    /// Chat command handlers for the ManagePlayer category. Every subcommand except the
    /// ManagePlayer category entry requires Admin authorization, and each one reports failures
    /// through Welbeto.Errors with its own command string.
    /// </summary>
    public class Skills : IChatCommandHandler
    {
        /// <summary>
        /// The empty body only defines the category; every ChatSubCommand below attaches to it by
        /// naming "ManagePlayer" as its first argument.
        /// </summary>
        [ChatCommand("ManagePlayer", "WelbetoToolbox: Player skills management related commands.", ChatAuthorizationLevel.User)]
        public static void ManagePlayer()
        {
            // Category
        }

        #region Stars / Specialty points
        /// <summary>
        /// A positive amount adds free stars and a negative amount removes them, but only free
        /// ones. With 3 free stars, -3 leaves 0 and is accepted, while -5 would give -2 and is
        /// refused. Invested specialties are never touched here.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Grants or deducts exact amount of specialty points.", "grant-spec", ChatAuthorizationLevel.Admin)]
        public static void GrantSpectPoint(User user, User targetUser, int amount)
        {
            // Each handler keeps its subcommand name in cmd so Welbeto.Errors can say which
            // command failed.
            const string cmd = "grant-spec";

            // The check runs before any change, so a refused deduction leaves the player
            // untouched.
            if ((targetUser.UserXP.StarsAvailable + amount) < 0)
            {
                string para1 = Textual.LocalizeStr("Target player does not have free specialty points to deduct.");
                Welbeto.Errors.Error(user, cmd, para1);
                return;
            }

            // The amount is shown exactly as typed, so a deduction appears with its minus sign,
            // for example -2.
            string chatMessage = Textual.LocalizeFormat("{0}'s specialty points have been changed by {1}{2}{3}", targetUser.UILink(),"<color=yellow>", amount.ToString(), "</color>");
                        
            // Update
            Helpers.Data.ChangeSpecPoints(amount, targetUser);

            // Send messages
            Welbeto.Helpers.Chat.SendPlayerConf(user, chatMessage);
        }

        /// <summary>
        /// Adds the same number of free stars to each user in UserManager.Users after the admin
        /// confirms. Unlike grant-spec, it writes StarsAvailable directly instead of going through
        /// Helpers.Data.ChangeSpecPoints, and it only accepts positive amounts.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Grants exact amount of specialty points to everyone", "grant-specAll", ChatAuthorizationLevel.Admin)]
        public static async void GrantSpecAll(User user, int amount)
        {
            const string cmd = "grant-specAll";

            // Confirm
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(Textual.LocalizeFormat("This will grant {0}{1}{2} stars to every single player on your server!", "<color=yellow>", amount.ToString(), "</color>"));
            sb.AppendLine(Textual.LocalizeStr("Are you sure you want to continue?"));
            // FormattableStringFactory.Create wraps the finished text as a FormattableString with
            // no arguments, which is the form passed to ConfirmBoxAsync.
            var interpStr = FormattableStringFactory.Create(sb.ToString());

            // Zero and negative amounts are refused before the confirmation box opens, so the
            // prompt text built above is simply dropped in that case.
            if (amount <= 0)
            {
                Welbeto.Errors.Error(user, cmd, "When targetting everyone, amount must be positive!");
                return;
            }
            else
            {
                // Nothing changes until the admin accepts. Declining falls to the else branch,
                // which returns without any message.
                if (await Awaitable.ConfirmBoxAsync(user, interpStr))
                {
                    foreach (var target in UserManager.Users)
                    {
                        // Each user gets their own try block, so one failing user is reported and
                        // the loop goes on with the rest. The final success message is still sent
                        // even if some users failed.
                        try
                        {
                            target.UserXP.StarsAvailable += amount;
                        }
                        catch (Exception)
                        {
                            string conMsg = Textual.LocalizeFormat("Unable to grant spec points to {0}.", target.UILink());
                            string logMsg = Textual.LocalizeFormat("Unable to grant spec points to {0}.", target.Name);
                            // Both forms of the text are passed: the plain user name for logging
                            // and the UI-linked name for display.
                            Welbeto.Errors.Error(user, cmd, logMsg, null, conMsg);
                        }
                    }

                    // The chat line goes only to the admin who ran the command, and the log line
                    // also records that admin's name.
                    string chatMessage = Textual.LocalizeFormat("Everyone has been granted {0} specialty points.", amount.ToString());
                    string logMessage = Textual.LocalizeFormat("{0} has granted {1} specialty points to everyone on the server.", user.Name, amount.ToString());

                    Welbeto.Helpers.Chat.SendPlayerConf(user, chatMessage);
                    Welbeto.Helpers.Textual.WriteLine(logMessage);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Recomputes TotalStarsEarned as invested specialties plus free stars minus 2, with a
        /// floor of 0. For example, 3 invested and 1 free gives 2. If the stored value already
        /// equals that result, the command reports it and stops without changing anything.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Syncronizes player's level to invested specialities and earned stars.", "player-lvlSync", ChatAuthorizationLevel.Admin)]
        public static void PlayerLvlSync(User user, User targetUser)
        {
            const string cmd = "player-lvlSync";

            // The free-star count is captured before UpdateSpecPoints runs, so it can be written
            // back afterwards.
            int invested = targetUser.Skillset.SpecialtyCount;
            int available = targetUser.UserXP.StarsAvailable;
                                    
            // A trace: 0 invested and 1 free gives -1, which the next line raises to 0.
            int correctLvl = invested + targetUser.UserXP.StarsAvailable - 2;            
            if (correctLvl <= 0) correctLvl = 0;
            
            // Check
            if (targetUser.UserXP.TotalStarsEarned == correctLvl) // Current setup seems correct
            {
                // An already-correct level is reported through Errors.Error, so the admin sees it
                // as an error message even though nothing went wrong.
                string para1 = Textual.LocalizeStr("Player's level is correct, no need to sync.");
                Welbeto.Errors.Error(user, cmd, para1);
                return;
            }
                
            // The order matters here. Set the earned total, let UpdateSpecPoints recompute from
            // it, and then overwrite StarsAvailable with the captured value. Whatever the helper
            // wrote to free stars is replaced, so the player keeps exactly the free stars they
            // had.
            targetUser.UserXP.TotalStarsEarned = correctLvl;
            Helpers.Data.UpdateSpecPoints(targetUser);            
            targetUser.UserXP.StarsAvailable = available; // Keep unspent points
            // Change notifications are raised for both properties and the skillset is refreshed,
            // so the new totals are pushed out after the direct field writes.
            targetUser.Changed("SpecialtyPoints");
            targetUser.Changed("XP");
            targetUser.Skillset.RefreshSkills();

            // The reported level is the stored total plus one. For example, a stored 2 is shown as
            // level 3, matching the offset that player-lvlSet applies in reverse.
            int fromServer = targetUser.UserXP.TotalStarsEarned + 1;
            string infoMsg = Textual.LocalizeFormat("Total stars invested: {0}, Stars available: {1}, calculated correct level {2}", invested.ToString(), available.ToString(), fromServer.ToString());
            Welbeto.Helpers.Chat.SendPlayerConf(user, infoMsg);
        }
        
        /// <summary>
        /// Stores the requested level minus one in TotalStarsEarned, so level 5 becomes 4. Unlike
        /// player-lvlSync, it does not restore StarsAvailable afterwards, so free stars end up as
        /// UpdateSpecPoints leaves them.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Sets specified player level.", "player-lvlSet", ChatAuthorizationLevel.Admin)]
        public static void PlayerLvlSet(User user, User targetUser, int level)
        {
            const string cmd = "player-lvlSet";

            // Zero and negative levels are refused, so every stored value from here on is 0 or
            // more.
            if (level <= 0)
            {
                string para1 = Textual.LocalizeStr("Level must be higher than zero.");
                Welbeto.Errors.Error(user, cmd, para1);
                return;
            }
            
            // Eco server stores level off by one (zero based indexing)
            if ((level - 1) < 0) level = 1;

            // Level 1 stores 0 and level 8 stores 7.
            targetUser.UserXP.TotalStarsEarned = level - 1;
            // UpdateSpecPoints is called after the earned total is written so that it works from
            // the new value.
            Helpers.Data.UpdateSpecPoints(targetUser);

            targetUser.Changed("SpecialtyPoints");
            targetUser.Changed("XP");
            targetUser.Skillset.RefreshSkills();

            string info = Textual.LocalizeFormat("Player level has been set to {0}", level.ToString());
            Welbeto.Helpers.Chat.SendPlayerConf(user, info);
        }

        /// <summary>
        /// Read-only report that sends two chat lines to the admin: free stars in yellow, which
        /// grant-spec can deduct, and invested specialties in red.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Lists free and invested speciality points of the target player.", "spec-report", ChatAuthorizationLevel.Admin)]
        public static void SpecReport(User user, User targetUser)
        {
            // Invested comes from Skillset.SpecialtyCount and free from UserXP.StarsAvailable, the
            // same two sources that player-lvlSync and player-refundspec use.
            int invested = targetUser.Skillset.SpecialtyCount;
            int available = targetUser.UserXP.StarsAvailable;
            string availableMsg = Textual.LocalizeFormat("{0}'s free specialty points {1}{2}{3} - these can be deducted.", targetUser.UILink(), "<color=yellow>", available.ToString(), "</color>");
            string investedMsg = Textual.LocalizeFormat("{0}'s invested specialty points {1}{2}{3} - these are locked.", targetUser.UILink(), "<color=red>", invested.ToString(), "</color>");
                        
            Welbeto.Helpers.Chat.SendPlayerConf(user, availableMsg);
            Welbeto.Helpers.Chat.SendPlayerConf(user, investedMsg);
        }

        #endregion

        /// <summary>
        /// Removes one talent from the target. The name is sanitized and resolved to a talent Type
        /// among the target's own talents. If no match is found, the admin is shown the target's
        /// full talent list instead of an error.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Unlearns specific talent for target user. Use /talents-list to get correct name parameter.", "talent-unlearn", ChatAuthorizationLevel.Admin)]
        public static void TalentUnlearn(User user, User targetUser, string talentName)
        {
            const string cmd = "talent-unlearn";
            // Sanitizing first means that what the admin typed is compared in the same normalized
            // form that Helpers.Data uses for lookups.
            talentName = Helpers.Data.SanitizeSkillTalent(talentName);            
                                    
            // A target with no talents at all gets ErrorUserNoTalents before any name lookup is
            // tried.
            if (targetUser.Talentset.Talents.Count > 0)
            {
                // Users talents
                Type toRemove = Helpers.Data.GetUserTalent(targetUser, talentName);

                // A null Type means the name matched none of the target's talents, which leads to
                // the reference listing below.
                if (toRemove != null)
                {
                    // The resolved Type is checked again against the live Talentset before
                    // ClearTalent is called.
                    if (targetUser.Talentset.HasTalent(toRemove))
                    {
                        // Prep one instance of talent
                        var removedTalentUI = Helpers.Data.GetTalent(toRemove).TalentGroupType.UILink();
                        // Remove talent
                        targetUser.Talentset.ClearTalent(toRemove);
                        
                        // Chat messages                                                
                        string chat = Textual.LocalizeFormat("Unlearnt talent {0} for player {1}.", removedTalentUI, targetUser.UILink());
                        // The log line uses plain names and the talent's Type name, while the chat
                        // lines use UI links to the talent group.
                        string log = Textual.LocalizeFormat("User {0} removed talent {1} for player {2}.", user.Name, toRemove.Name, targetUser.Name);
                        string remMsg = Textual.LocalizeFormat("User {0} removed your talent {1}.", user.UILink(), removedTalentUI);
                                                                                                                                                
                        Welbeto.Helpers.Chat.SendPlayerConf(user, chat);
                        Welbeto.Helpers.Textual.WriteLine(log);
                        // The target is told only if online, and the message is sent with isUpdate
                        // set to true.
                        if (Welbeto.Helpers.Player.IsOnline(targetUser))
                            Welbeto.Helpers.Chat.SendPlayerConf(isUpdate: true, targetUser, remMsg);                                                                                               
                    }
                    else
                    {
                        string para1 = Textual.LocalizeStr("This talent does not seem to be among target user's talents.");
                        Welbeto.Errors.Error(user, cmd, para1);
                        return;
                    }
                }
                else
                {
                    string infoMsg = Textual.LocalizeFormat("Could not find {0} among target user's talents.", talentName);
                    string infoMsg1 = Textual.LocalizeStr("Displaying all user's talents for reference.");
                    Welbeto.Helpers.Chat.SendPlayerConf(user, infoMsg);
                    Welbeto.Helpers.Chat.SendPlayerConf(user, infoMsg1);

                    // Calls the talents-list handler directly, so the admin gets the same info
                    // panel that command would open.
                    TalentList(user, targetUser);
                }
            }
            else
            {
                Errors.ErrorUserNoTalents(user, targetUser, cmd);
            }
        }
        
        /// <summary>
        /// Opens an info panel on the admin's client with the target's talent names from
        /// GetPlayerTalentsNamesUI. These are the names talent-unlearn expects. The last argument
        /// is the panel identifier.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Lists talents for a targetted user, with their intenral ID names for commands.", "talents-list", ChatAuthorizationLevel.Admin)]
        public static void TalentList(User user, User targetUser)
        {
            const string cmd = "talent-list";
            if (targetUser.Talentset.Talents.Count > 0)
            {
                var list = Helpers.Data.GetPlayerTalentsNamesUI(targetUser);
                string para1 = string.Concat("Talents list for user", " ", targetUser.UILink());
                // This dereferences user.Player, so it needs the admin to have an active player.
                user.Player.OpenInfoPanel(para1, list, "welbeto-talentsinfo");
            }
            else
            {
                Errors.ErrorUserNoTalents(user, targetUser, cmd);
            }
        }

        /// <summary>
        /// Unlearns each talent the target holds and then clears the Talentset. It runs only while
        /// the target is online.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Resets player's talents and allows to pick them again.", "talents-reset", ChatAuthorizationLevel.Admin)]
        public static void TalentsReset(User user, User targetUser)
        {
            const string cmd = "talents-reset";
            if (!Welbeto.Helpers.Player.IsOnline(targetUser))
            {
                Errors.ErrorLocalPlayerNotOnline(user, cmd, targetUser);
                return;
            }

            // Remove talents + spent specialty points
            for (int i = 0; i < targetUser.Talentset.Talents.Count; i++)
            {
                // Each talent is passed to UnLearnTalent one by one before the set is cleared as a
                // whole.
                var talent = targetUser.Talentset.Talents[i];
                targetUser.Talentset.UnLearnTalent(talent);                                                                     
            }
            // ClearTalents runs after the loop and empties whatever is left in the set.
            targetUser.Talentset.ClearTalents();
            
            // Chat messages          
            string forTarget = Textual.LocalizeFormat("{0} has reset your talents for you.", user.UILink());
            string forUser = Textual.LocalizeFormat("Reset talents for user {0}", targetUser.UILink());
            string logStr = Textual.LocalizeFormat("{0} has issued reset of talents for user {1}", user.Name, targetUser.Name);

            Welbeto.Helpers.Chat.SendPlayerConf(user, forUser);
            Welbeto.Helpers.Textual.WriteLine(logStr);
            // The target is notified only if still online when the messages are sent.
            if (Welbeto.Helpers.Player.IsOnline(targetUser)) Welbeto.Helpers.Chat.SendPlayerConf(targetUser, forTarget);            
        }

        /// <summary>
        /// After confirmation, returns the target to a starting state: inventory cleared, talents
        /// reset, skills reset, XP zeroed, 1 free star and 0 earned. If any known skill tree needs
        /// a scroll, the skills are also cleared entirely and the target is disconnected. Any
        /// exception inside the try is reported to the admin with its message.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Resets player to the starting state", "player-reset", ChatAuthorizationLevel.Admin)]
        public static async System.Threading.Tasks.Task ResetPlayer(User user, User targetUser)
        {
            const string cmd = "player-reset";
            if (!Welbeto.Helpers.Player.IsOnline(targetUser))
            {
                Errors.ErrorLocalPlayerNotOnline(user, cmd, targetUser);
                return;
            }
            
            // The placeholders insert markup: <br> line breaks, a red "reset" and an underlined
            // "cannot be undone".
            string para1 = Textual.LocalizeFormat("Character reset target: {0}{1}You are about to {2}reset{3} target player to the starting state.{4}This action {5}cannot be undone{6}!{7}", targetUser.UILink(), "<br>", "<color=red>", "</color>", "<br>", "<u>", "</u>", "<br>");
            string para2 = Textual.LocalizeFormat("{0}Are you sure you want to continue?", "<br>");

            para1 += para2;            
            // The combined prompt is wrapped as an argument-less FormattableString for the
            // confirmation box.
            var interpStr = FormattableStringFactory.Create(para1);
            
            // The try covers the confirmation and the whole reset, so a failure partway through
            // skips the chat messages and any disconnect.
            try
            {
                // Confirm
                if (await Awaitable.ConfirmBoxAsync(user, interpStr))
                {
                    // This flag will trigger message and auto-disconnect of target 
                    // since client needs to refresh UI lists - currently server populates them only
                    // leading to skills showing as text instead (eg. discipline near tanning + vegan ethics)
                    bool requireRestart;

                    // AnyRequireScroll chooses the branch. The two branches differ only in
                    // Skillset.Clear, the admin notice box and the later disconnect.
                    if (Helpers.Data.AnyRequireScroll(targetUser))
                    {
                        requireRestart = true;
                        string para3 = Textual.LocalizeFormat("Target player has skills that {0}required scroll{1} to learn. These will be set to {2}unlearnt{3}.", "<color=yellow>", "</color>", "<color=green>", "</color>");
                        string para4 = Textual.LocalizeFormat("To update skill panel view, {0}target player's relog{1} is needed.", "<color=yellow>", "</color>");
                        string para5 = Textual.LocalizeFormat("{0} will be disconnected briefly.", targetUser.UILink());

                        var sb = new System.Text.StringBuilder();
                        sb.AppendLine("<align=center>");
                        sb.AppendLine(para3);
                        sb.AppendLine(para4);
                        sb.AppendLine(para5);
                        string markup = sb.ToString();
                        // The reset waits until the admin dismisses this notice, so the changes
                        // below happen only after that.
                        await user.Player.OkBoxAwaitable(Welbeto.Helpers.Textual.Localize(markup));

                        // Clear specs tree
                        targetUser.Inventory.Clear();
                        // This is the start of the reset itself in the scroll branch.
                        targetUser.Talentset.ResetAllTalents();
                        // Clear is used only in this branch. It removes the skills themselves, so
                        // scroll-gated skills end up unlearnt instead of just reset.
                        targetUser.Skillset.Clear();

                        // Reset xp
                        targetUser.Skillset.Reset();
                        // Current XP is read and then added back as a negative amount to bring the
                        // total to zero. For example, 150 XP gets AddExperience(-150).
                        var indXP = targetUser.UserXP.XP;
                        targetUser.UserXP.AddExperience(-indXP);
                        // User stats are rebuilt after the skill and XP changes so they reflect
                        // the emptied state.
                        StaticModPlayer.BuildUserStats(targetUser);
                        // UpdateSpecPoints runs before the two assignments below, so the fixed
                        // values of 1 free and 0 earned are what remain.
                        Helpers.Data.UpdateSpecPoints(targetUser);
                        targetUser.UserXP.StarsAvailable = 1;
                        targetUser.UserXP.TotalStarsEarned = 0;
                        // The survival skill is reset after the skillset has been reset or
                        // cleared, so this step is not undone by those calls.
                        Helpers.Data.ResetSurvialSkill(targetUser);

                        // Update UI
                        Helpers.Data.UpdateAllKnownSkilsViews(targetUser);                        

                        // The player-level events fire first, followed by the skill refresh, the
                        // global skills event and the two property notifications.
                        UserManager.OnPlayerSkillsChanged.Invoke(targetUser);
                        UserManager.OnPlayerDefaultsChanged.Invoke(targetUser);                        

                        targetUser.Skillset.RefreshSkills();
                        Skill.OnSkillsChanged.Invoke();
                        targetUser.Changed("SpecialtyPoints");
                        targetUser.Changed("XP");
                    }
                    else
                    {
                        // No scroll-gated skills were found, so no relog is needed.
                        requireRestart = false;

                        // Reset skills and points
                        targetUser.Inventory.Clear();
                        targetUser.Talentset.ResetAllTalents();
                        // Reset is used here instead of Clear, so the skills stay known with their
                        // progress reset.
                        targetUser.Skillset.Reset();
                        var indXP = targetUser.UserXP.XP;
                        targetUser.UserXP.AddExperience(-indXP);
                        StaticModPlayer.BuildUserStats(targetUser);
                        Helpers.Data.UpdateSpecPoints(targetUser);
                        targetUser.UserXP.StarsAvailable = 1;
                        targetUser.UserXP.TotalStarsEarned = 0;
                        Helpers.Data.ResetSurvialSkill(targetUser);

                        // Update UI
                        Helpers.Data.UpdateAllKnownSkilsViews(targetUser);

                        UserManager.OnPlayerSkillsChanged.Invoke(targetUser);
                        UserManager.OnPlayerDefaultsChanged.Invoke(targetUser);

                        targetUser.Skillset.RefreshSkills();
                        Skill.OnSkillsChanged.Invoke();
                        targetUser.Changed("SpecialtyPoints");
                        targetUser.Changed("XP");
                    }


                    // Chat messages  
                    string forUser = Textual.LocalizeFormat("You have reset{0} character to the starting state.", targetUser.UILink());
                    // The target's message goes out as an InfoBox, while the admin's goes to chat.
                    string forTarget = Textual.LocalizeFormat("User {0} has reset your character to the starting state", user.UILink());
                    string logStr = Textual.LocalizeFormat("{0} has reset {1} to starting state.", user.Name, targetUser.Name);
                    Welbeto.Helpers.Textual.WriteLine(logStr);                    
                    Welbeto.Helpers.Chat.SendPlayer(forUser, user);
                    if (Welbeto.Helpers.Player.IsOnline(targetUser)) Welbeto.Helpers.Chat.SendPlayer(forTarget, targetUser, MessageCategory.InfoBox);

                    // The disconnect comes last, after all changes and messages have been sent.
                    if (requireRestart)
                    {
                        // Server populates user's skill panels only, but target needs to refresh ...
                        if (targetUser.Player != null && targetUser.Player.Client != null)
                        {
                            // Disconnect is wrapped so that a target who left in the meantime only
                            // produces a console message instead of the outer error reply.
                            try
                            {
                                targetUser.Player.Client.Disconnect("Relog required!", "Skills UI Update required, please relog!");
                            }
                            catch (Exception)
                            {
                                Welbeto.Errors.ErrorConsole("Tried to kick player for skills update, but it is no longer online.");
                            }                          
                        }
                    }
                }
                else
                {
                    // Cancelling changes nothing and tells the admin.
                    Welbeto.Helpers.Chat.SendPlayerConf(user, Textual.LocalizeStr("Character reset cancelled."));
                    return;
                }
            }
            catch (Exception e)
            {
                // Only e.Message is passed on, together with a general description of the failure.
                string logStr = Textual.LocalizeFormat("There was a problem with {0}. See log for details.", "character reset");
                Welbeto.Errors.Error(user, cmd, logStr, e.Message);
                return;
            }
        }

        /// <summary>
        /// After confirmation, resets the target's talents and skills and turns invested
        /// specialties back into free stars. It then calls Skillset.PointAdded for each skill the
        /// target knew before the reset.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Resets player's skills and refunds their specialisation points.", "player-refundspec", ChatAuthorizationLevel.Admin)]
        public static async System.Threading.Tasks.Task PlayerRefundSpec(User user, User targetUser)
        {
            const string cmd = "player-refundspec";

            if (!Welbeto.Helpers.Player.IsOnline(targetUser))
            {
                Errors.ErrorLocalPlayerNotOnline(user, cmd, targetUser);
                return;
            }

            string para1 = Textual.LocalizeFormat("Specialization reset target: {0}{1}You are about to {2}refund{3} target player spec points.{4}This will reset their skills and {5}release all{6} assigned spec points!{7}", targetUser.UILink(), "<br>", "<color=red>", "</color>", "<br>", "<u>", "</u>", "<br>");
            string para2 = Textual.LocalizeFormat("{0}Are you sure you want to continue?", "<br>");

            para1 += para2;            
            var interpStr = FormattableStringFactory.Create(para1);

            try
            {
                // Confirm
                if (await Awaitable.ConfirmBoxAsync(user, interpStr))
                {
                    // All three values are captured before the reset, because Skillset.Reset
                    // changes what they would return.
                    int invested = targetUser.Skillset.SpecialtyCount;
                    int available = targetUser.UserXP.StarsAvailable;
                    // This set is what gets replayed into PointAdded after the reset.
                    HashSet<Skill> knownSkills = Helpers.Data.GetKnownSkills(targetUser);                                        

                    // Reset character                    
                    targetUser.Talentset.ResetAllTalents();
                    targetUser.Skillset.Reset();
                    StaticModPlayer.BuildUserStats(targetUser);
                    // For example, 4 invested and 2 free gives 4 - 1 + 2 = 5 free stars.
                    targetUser.UserXP.StarsAvailable = invested - 1 + available; // Keep all of available specs, else there might be issue with negative numbers and worse.
                    // With nothing invested and no free stars, the formula gives -1, which is
                    // raised to 0 here.
                    if (targetUser.UserXP.StarsAvailable < 0) targetUser.UserXP.StarsAvailable = 0;

                    // A null or empty set skips the replay, so the target keeps the bare reset
                    // skillset.
                    if (knownSkills != null)
                    {
                        if (knownSkills.Any())
                        {
                            knownSkills.ForEach(s =>
                            {
                                targetUser.Skillset.PointAdded(s);
                            });
                        }
                    }

                    // Update skills
                    Skill.OnSkillsChanged.Invoke();
                    // The same notifications as player-reset are raised so the target's point and
                    // skill views refresh.
                    UserManager.OnPlayerSkillsChanged.Invoke(targetUser);
                    UserManager.OnPlayerDefaultsChanged.Invoke(targetUser);
                    targetUser.Changed("SpecialtyPoints");
                    targetUser.Changed("XP");

                    // Chat messages  
                    string forUser = Textual.LocalizeFormat("You have refunded {0} spec points.", targetUser.UILink());
                    // The target's message goes out as an InfoBox, and only if the target is
                    // online.
                    string forTarget = Textual.LocalizeFormat("User {0} has refunded your spec points. Skills have been reset.", user.UILink());
                    string logStr = Textual.LocalizeFormat("{0} has refunded {1} spec points.", user.Name, targetUser.Name);
                    Welbeto.Helpers.Textual.WriteLine(logStr);
                    Welbeto.Helpers.Chat.SendPlayer(forUser, user);                    
                    if (Welbeto.Helpers.Player.IsOnline(targetUser)) 
                        Welbeto.Helpers.Chat.SendPlayer(forTarget, targetUser, MessageCategory.InfoBox);
                }
                else
                {
                    Welbeto.Helpers.Chat.SendPlayerConf(user, Textual.LocalizeStr("Character spec refund cancelled."));
                    return;
                }
            }
            catch (Exception e)
            {
                // Any exception from the confirmation onwards lands here, and only its message is
                // reported.
                string logStr = Textual.LocalizeFormat("There was a problem with {0}. See log for details.", "spec refund");
                Welbeto.Errors.Error(user, "player-reset", logStr, e.Message);
                return;
            }
        }

        /// <summary>
        /// Resets one non-root skill that the target knows: unlearns its talents, resets its level,
        /// updates the profession and calls OnReset. If the skill had a level above 0, one star is
        /// refunded. When toUnlearnt is set and the tree needs a scroll, the skill is removed
        /// entirely by rebuilding the skillset without it, and the target is then disconnected to
        /// refresh.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Resets profession (skill).", "job-reset", ChatAuthorizationLevel.Admin)]
        public static async void JobReset(User user, User targetUser, string skillName, bool toUnlearnt = true)
        {
            const string cmd = "job-reset";
            if (!Welbeto.Helpers.Player.IsOnline(targetUser))
            {
                Errors.ErrorLocalPlayerNotOnline(user, cmd, targetUser);
                return;
            }

            // The sanitized name is used for every lookup, while the raw skillName is kept for
            // error messages.
            string compSkillName = Helpers.Data.SanitizeSkillTalent(skillName);

            Skillset sSet = targetUser.Skillset;
            Talentset tSet = targetUser.Talentset;
            
            // The lookups go in order: the name exists, it is not flagged as matching several
            // skills, it resolves to a Type, the target has it, the target knows it, and it is not
            // a root skill. Each failure gets its own error.
            if (Helpers.Data.ExistsSkill(compSkillName))
            {
                if ( ! Helpers.Data.IsMultipleNotLiteralSkill(compSkillName))
                {
                    Type targetSkillType = Helpers.Data.GetMatchSkillAsType(compSkillName);
                                        
                    // This looks the Type up in the target's own skillset, so null means the
                    // target does not hold that skill.
                    var targetSkill = Helpers.Data.GetSkillInSkillSet(targetSkillType, sSet);

                    if (targetSkill != null)
                    {
                        if (Helpers.Data.KnowsSkill(targetSkill, targetSkillType, targetUser))
                        {
                            // Root skills are refused through ErrorRootSkill.
                            if ( ! Helpers.Data.IsRootSkill(targetSkill))
                            {
                                // The scroll requirement is read from the skill's tree before
                                // anything changes, and it drives both the unlearn step and the
                                // final disconnect.
                                SkillTree skillTree = SkillTree.SkillTreeFromSkill(targetSkillType);                                
                                bool requiresScroll = skillTree.RequiresScroll;
                                
                                if (targetSkill.Talents != null && targetSkill.Talents.Count > 0) // This check is from the debug seen on twitch
                                {
                                    // Deal with talents
                                    List<TalentGroup> toCheck = targetSkill.Talents.ToList();
                                    // Talent types are collected first and unlearned in a second
                                    // loop, so the collection being iterated is not changed during
                                    // the loop.
                                    List<Type> toClear = new List<Type>();

                                    // Check all talents
                                    foreach (var group in toCheck)
                                    {
                                        foreach (var gType in group.Talents)
                                        {
                                            // Every talent type of every talent group on the skill
                                            // is collected, whether the target holds it or not.
                                            toClear.Add(gType);
                                        }
                                    }
                                    // Clear the talents (have to iterate separately - avoid collection changed exception)
                                    foreach (var toRem in toClear)
                                    {
                                        // UnLearnTalent is called on each collected type.
                                        tSet.UnLearnTalent(toRem);
                                    }
                                }
                                // The level is captured before the reset so that the refund
                                // decision below uses the old value.
                                int previousLevel = targetSkill.Level;                                
                                // Deal with skill
                                Helpers.Data.ResetSkillLevel(targetUser, targetSkill.Type);
                                Helpers.Data.UpdateProfession(targetUser, targetSkill.RootSkillTree);
                                targetSkill.OnReset(targetUser);
                                    
                                // Deal with others
                                if (toUnlearnt && requiresScroll)
                                {
                                    // Without an admin Player the notice box is skipped, but the
                                    // unlearn still goes ahead.
                                    if (user.Player != null)
                                    {
                                        var sb = new System.Text.StringBuilder();
                                        sb.AppendLine("<align=center>");
                                        sb.AppendLine(Textual.LocalizeFormat("Skill {0} requires a scroll to learn and will be reset to the {1}unlearnt{2} state.", targetSkill.UILink(), "<color=green>", "</color>"));
                                        sb.AppendLine(Textual.LocalizeFormat("To update skill panel view, {0}target player's relog{1} is needed.", "<b>", "</b>"));
                                        sb.AppendLine(Textual.LocalizeFormat("{0} will be disconnected briefly.", targetUser.UILink()));
                                        string markup = sb.ToString();
                                        // The unlearn below waits until the admin closes this box.
                                        await user.Player.OkBoxAwaitable(Welbeto.Helpers.Textual.Localize(markup));
                                    }

                                    // After copying every other skill, the skillset is cleared and
                                    // those skills are learned again with their old levels. This
                                    // leaves the target without the reset skill.
                                    if (skillTree != null && skillTree.RequiresScroll)
                                    {                                        
                                         // Skillset.Changed doesnt update user and targetting the skill fails
                                        List<Skill> rememberSkills = new List<Skill>();
                                        // Skills are matched by Type, so only the skill being
                                        // reset is left out of the copy.
                                        foreach (var item in targetUser.Skillset.Skills)
                                        {
                                            if (item.Type != targetSkillType)
                                                rememberSkills.Add(item);
                                        }
                                        targetUser.Skillset.Clear();
                                      
                                        if (rememberSkills.Count > 0)
                                        {
                                            foreach (var item in rememberSkills)
                                            {
												// sSet was read from targetUser.Skillset at the
												// start. A skill is learned again only when its Type
												// still resolves to a skill and the set has no entry
												// for it yet.
												if (Helpers.Data.GetSkillFromType(item.Type) != null && sSet[item.Type] == null)
                                                { 
                                                    sSet.LearnSkill(item.Type);
                                                }
												if (sSet.GetSkill(item.Type) != null)
                                                {
                                                    // ForceSetLevel restores the level remembered from
                                                    // before the Clear.
                                                    sSet.GetSkill(item.Type).ForceSetLevel(item.Level);
                                                }
                                            }
                                        }
                                    }                                    
                                }

                                // One star is refunded only if the skill had a level. For example,
                                // a level 3 skill gives +1, while level 0 gives nothing.
                                if (previousLevel > 0)
                                    Helpers.Data.ChangeSpecPoints(1, targetUser);

                                // Update skill points majors if scroll or talent
                                Helpers.Data.UpdateProfession(targetUser, skillTree.Root);
                                // After the profession update on the tree root, the views for this
                                // skill are updated and the change events are raised.
                                Helpers.Data.UpdateTargetSkillViews(targetUser, targetSkill.Type);

                                sSet.RefreshSkills();
                                Skill.OnSkillsChanged.Invoke();
                                // These notifications are raised after the refresh and the global
                                // skills event.
                                sSet.Changed("targetSkill");
                                targetUser.Changed("Skillset");
                                targetUser.Changed("Skills");

                                // Chat messages                                                
                                string forTarget = Textual.LocalizeFormat("{0} has abandoned your skill {1} for you.", user.UILink(), targetSkill.UILink());
                                string forUser = Textual.LocalizeFormat("Aboandoned skill {0} for user {1}", targetSkill.UILink(), targetUser.UILink());
                                string logStr = Textual.LocalizeFormat("{0} has abandoned skill {1} for user {2}", user.Name, targetSkill.DisplayName, targetUser.Name);
                                Welbeto.Helpers.Chat.SendPlayerConf(user, forUser);
                                Welbeto.Helpers.Textual.WriteLine(logStr);
                                // No online check is made here, unlike the other handlers; the
                                // guard at the top already required the target to be online.
                                Welbeto.Helpers.Chat.SendPlayerConf(isUpdate: true, targetUser, forTarget);

                                // When unlearning is requested for a skill that needs no scroll,
                                // the level reset above has still been done, and the admin is then
                                // told that the unlearn part did not apply.
                                if ( ! requiresScroll && toUnlearnt)
                                {
                                    Errors.ErrorUnlearntNoScroll(user, cmd);
                                }

                                // A disconnect needs all of these: a scroll tree, the unlearn
                                // flag, and a live Player with a Client.
                                if (requiresScroll && toUnlearnt && targetUser.Player != null && targetUser.Player.Client != null)
                                {
                                    // Server populates user's skill panels only, but target needs to refresh ...                                    
                                    // UI is updated
                                    try
                                    {
                                        // If the target has already left, only a console message
                                        // is written.
                                        targetUser.Player.Client.Disconnect("Relog required!", "Skills UI Update required, please relog!");
                                    }
                                    catch (Exception)
                                    {
                                        Welbeto.Errors.ErrorConsole("Tried to kick player for skills update, but it is no longer online.");
                                    }
                                }
                            }
                            else
                            {
                                // Root skills are refused before any change is made.
                                Errors.ErrorRootSkill(user, cmd, targetSkill);
                                return;
                            }
                        }
                        else
                        {
                            // The target does not know this skill; the error names both what was
                            // typed and the resolved Type.
                            Errors.ErrorUserPropUnknown(user, cmd, skillName, targetSkillType);
                            return;
                        }
                    }
                    else
                    {
                        // The target's skillset has no entry for the resolved Type.
                        Errors.ErrorUserPropUnknown(user, cmd, skillName, targetSkillType);
                    }
                }
                else
                {
                    // Ambiguous names are refused and echoed back in their sanitized form.
                    Errors.ErrorMultipleProp(user, cmd, compSkillName);
                }
            }
            else
            {
                // No skill matches the sanitized name.
                Errors.ErrorPropNotExists(user, cmd);
            }
        }

        /// <summary>
        /// Sets a non-root skill to a level from 1 to 7, and learns the skill first if the target
        /// does not have it. Raising forces the new level. Lowering forces the level and also
        /// removes every talent of the skill's talent groups from the target. Asking for the
        /// current level is reported as an error.
        /// </summary>
        [ChatSubCommand("ManagePlayer", "Sets profession (skill) to the desired level.", "job-set", ChatAuthorizationLevel.Admin)]
        public static void JobSet(User user, User targetUser, string skillName, int level)
        {
            const string cmd = "job-set";
            if (!Welbeto.Helpers.Player.IsOnline(targetUser))
            {
                Errors.ErrorLocalPlayerNotOnline(user, cmd, targetUser);
                return;
            }

            // Lookups use the sanitized name, and the raw name is kept for error text.
            string compSkillName = Helpers.Data.SanitizeSkillTalent(skillName);

            Skillset sSet = targetUser.Skillset;
            Talentset tSet = targetUser.Talentset;

            if (Helpers.Data.ExistsSkill(compSkillName))
            {
                if ( ! Helpers.Data.IsMultipleNotLiteralSkill(compSkillName))
                {
                    // A null Type makes the handler return without telling the admin anything.
                    Type targetSkillType = Helpers.Data.GetMatchSkillAsType(compSkillName);

                    if (targetSkillType == null) return;
                    
                    // Level 0 or below is refused here, and the admin is pointed to job-reset instead.
                    if (level <= 0)
                    {
                        string str = Textual.LocalizeFormat("Selected level 0. To reset skill, please use command: {0}", "job-reset");
                        Welbeto.Errors.Error(user, cmd, str);
                        return;
                    }

                    // Levels are clamped to 0..7. For example, 9 becomes 7.
                    if (level > 7) level = 7;
                    if (level < 0) level = 0;

                    // The skill is learned first if it is missing, so this command can also give a
                    // target a new skill at the chosen level.
                    if ( ! Helpers.Data.IsSkillInSkillset(targetSkillType, sSet))
                    {
                        sSet.LearnSkill(targetSkillType);
                    }

                    // The skill is looked up again after the possible LearnSkill, so a newly
                    // learned skill is found here.
                    var targetSkill = Helpers.Data.GetSkillInSkillSet(targetSkillType, sSet);

                    if (targetSkill != null)
                    {
                        // Root skills are refused as in job-reset.
                        if ( ! Helpers.Data.IsRootSkill(targetSkill))
                        {
                            // Equal levels go to the "already on requested level" error, and any
                            // other level goes to either the raise branch or the lower branch.
                            if (targetSkill.Level != level)
                            {
                                // Raising keeps every talent and only forces the level.
                                if (level > targetSkill.Level)
                                {
                                    // The current level is read before ForceSkillLevel changes it.
                                    int currentLevel = Helpers.Data.GetCurrentSkillLevel(targetSkill);
                                    Helpers.Data.ForceSkillLevel(targetUser, targetSkill.Type, level);
                                
                                    // Deal with specialty points. Note that this can change earned specialty points! (unintended for this mod!)
                                    if (currentLevel > 0 && level <= 0)
                                    {
                                        Helpers.Data.ChangeSpecPoints(1, targetUser);
                                    }
                                
                                    // Ensure UI update
                                    Helpers.Data.UpdateTargetSkillViews(targetUser, targetSkill.Type);
                                    // After the view update, the skillset is refreshed and the
                                    // global skills event is raised so clients pick up the new
                                    // level.
                                    sSet.RefreshSkills();
                                    Skill.OnSkillsChanged.Invoke();

                                    // Chat messages                                                                    
                                    string forUser = Textual.LocalizeFormat("{0} has set your skill {1} to level {2}", user.UILink(), targetSkill.UILink(), level.ToString());
                                    // The admin gets a chat confirmation, the log gets plain
                                    // names, and the target is told only if online.
                                    string forAdmin = Textual.LocalizeFormat("You have set skill {0} to level {1} for player {2}", targetSkill.UILink(), level.ToString(), targetUser.UILink());
                                    string logStr = Textual.LocalizeFormat("{0} has his skill {1} set to level {2} by {3}", targetUser.Name, targetSkill.DisplayName, level.ToString(), user.Name);
                                    Welbeto.Helpers.Chat.SendPlayerConf(user, forAdmin);
                                    Welbeto.Helpers.Textual.WriteLine(logStr);                                    
                                    if (Welbeto.Helpers.Player.IsOnline(targetUser)) Welbeto.Helpers.Chat.SendPlayerConf(isUpdate: true, targetUser, forUser);
                                }
                                else
                                {
                                    // Lowering forces the level first and then removes talents.
                                    Helpers.Data.ForceSkillLevel(targetUser, targetSkill.Type, level);
                                
                                    // Find all talents branching from this skill                                    
                                    List<TalentGroup> tgCache = targetSkill.Talents.ToList();
                                    // Types are collected first and removed in a second loop, so
                                    // the collection being iterated is not changed during the
                                    // loop.
                                    List<Type> cachedCurrent = new List<Type>();

                                    // Check all talents
                                    foreach (var group in tgCache)
                                    {
                                        foreach (var gType in group.Talents)
                                        {
                                            // Every talent type in every group of the skill is
                                            // collected, regardless of the level the group belongs
                                            // to. For example, lowering from 5 to 2 removes all of
                                            // the skill's talents, not only the higher ones.
                                            cachedCurrent.Add(gType);
                                        }
                                    }
                                    // Clear the talents (have to iterate separately !- avoid collection changed exception)
                                    foreach (var toRem in cachedCurrent)
                                    {
                                        // Talents are removed straight from the Talentset's
                                        // Talents collection here, not through UnLearnTalent as in
                                        // job-reset.
                                        tSet.Talents.Remove(toRem);
                                    }

                                    // Ensure UI update
                                    Helpers.Data.UpdateTargetSkillViews(targetUser, targetSkill.Type);
                                    // The same refresh and event sequence as the raise branch
                                    // follows.
                                    sSet.RefreshSkills();
                                    Skill.OnSkillsChanged.Invoke();

                                    // Chat messages                                                                    
                                    string forUser = Textual.LocalizeFormat("{0} has set your skill {1} to level {2}", user.UILink(), targetSkill.UILink(), level.ToString());
                                    // The messages are the same as in the raise branch.
                                    string forAdmin = Textual.LocalizeFormat("You have set skill {0} to level {1} for player {2}", targetSkill.UILink(), level.ToString(), targetUser.UILink());
                                    string logStr = Textual.LocalizeFormat("{0} has his skill {1} set to level {2} by {3}", targetUser.Name, targetSkill.DisplayName, level.ToString(), user.Name);
                                    Welbeto.Helpers.Chat.SendPlayerConf(user, forAdmin);
                                    Welbeto.Helpers.Textual.WriteLine(logStr);                                    
                                    if (Welbeto.Helpers.Player.IsOnline(targetUser)) Welbeto.Helpers.Chat.SendPlayerConf(isUpdate: true, targetUser, forUser);
                                }
                            }
                            else
                            {
                                // The same level is refused without any change.
                                Welbeto.Errors.Error(user, cmd, "Skill already on requested level.");
                                return;
                            }
                        }
                        else
                        {
                            // Root skills cannot be set.
                            Errors.ErrorRootSkill(user, cmd, targetSkill);
                            return;
                        }
                    }
                    else
                    {
                        // No skill entry was found, even after the possible LearnSkill.
                        Errors.ErrorUserPropUnknown(user, cmd, skillName, targetSkillType);
                        return;
                    }
                }
                else
                {
                    // Ambiguous names are refused.
                    Errors.ErrorMultipleProp(user, cmd, compSkillName);
                    return;
                }
            }
            else
            {
                // No skill matches the sanitized name.
                Errors.ErrorPropNotExists(user, cmd);
            }
        }
                
    }
}
