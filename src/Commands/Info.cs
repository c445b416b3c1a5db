/*
 * Admin chat subcommands for inspecting players and for configuring the player info tooltip. The
 * ip command reports one online player's address and, when simple is false and the client is not
 * local, looks up geolocation through RetrieveGeoInfo on a background task. The ip-same and
 * ip-list commands compare or list players' addresses, and the on command opens a population
 * summary panel. The tooltip commands edit PlayerManagerDirector.Config while holding
 * configSaveLock and save it at once, so each change is persisted before the issuer is told it
 * succeeded.
 */
namespace Eco.Welbeto.PlayerManager.Commands
{
    #region Using Statements
    using Eco.Gameplay.Players;
    using Eco.Gameplay.Systems.Chat;
    using Eco.Gameplay.Systems.TextLinks;
    using Eco.Welbeto.Entities;
    using Eco.Welbeto.Helpers;
    using Eco.Welbeto.PlayerManager.Helpers;
    using Eco.Shared.Utils;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using IPLocation = Eco.Welbeto.PlayerManager.Entities.IPLocation;
    using static Eco.Welbeto.Helpers.Chat;
    using static Eco.Welbeto.Helpers.Player;
    using static Eco.Welbeto.Helpers.Textual;
    using static Eco.Welbeto.PlayerManager.Helpers.Display; 
    #endregion

    internal class Info : IChatCommandHandler
    {
        #region User Info Commands
        [ChatSubCommandAttribute("ManagePlayer", "Gets the IP Address of the player. Allows for simple or detailed localization info.", "ip", ChatAuthorizationLevel.Admin)]
        public static async Task Ip(User user, User userToCheck, bool simple = false)
        {
            // A null result means no address could be read; that case goes to ErrorUnableIp at the
            // end and nothing else runs.
            string extractedIP = ExtractIp(userToCheck);
            string cmd = "ip";
            if (extractedIP != null)
            {
                // The basic message is built first so that every branch below, including failed
                // lookups, can still deliver it.
                string msg = LocalizeFormat("The IP Address of user: {0} is: {1} {2} {3}", userToCheck.UILink(), "<color=yellow>", extractedIP, "</color>");



                // The online check comes after the null check, so an offline player whose address
                // is readable gets the not-online error rather than the unable-IP error.
                if (!IsOnline(userToCheck))
                {
                    Errors.ErrorLocalPlayerNotOnline(user, cmd, userToCheck);
                    return;
                }

                // The body runs on a thread-pool task, which keeps the blocking web request in
                // RetrieveGeoInfo off the calling thread; because the task is awaited, the command
                // finishes only after all replies have been sent.
                await Task.Run(() =>
                {
                    if (!simple)
                    {

                        // Clients flagged as local skip the web lookup entirely and get the
                        // local-address notice instead.
                        if (!userToCheck.Client.IsLocal)
                        {

                            string wait = LocalizeFormat("{0}{1}Please wait... Retrieving detailed IP Address information... {2} This will take a few seconds.{3}", "<color=white>", "<i>", "</i>", "</color>");

                            // The wait notice goes out before the blocking request so the issuer
                            // sees a reply during the delay.
                            SendPlayerConf(user, wait);

                            Entities.IPLocation geoInfo = RetrieveGeoInfo(extractedIP);

                            if (geoInfo != null)
                            {
                                // A response that deserialized but carries StatusCode "ERROR" is
                                // reported with the service's own status and message, and then the
                                // basic IP line is still sent.
                                if (geoInfo.StatusCode == "ERROR")
                                {
                                    Errors.ErrorNoIPDetails(user, cmd, geoInfo.StatusCode, geoInfo.StatusMessage);
                                    SendPlayerConf(user, msg); 
                                    return;
                                }

                                // After the ISP label, the placeholders alternate open tag, value,
                                // close tag, so country, city, region and timezone each appear in
                                // yellow.
                                string geoMsg = LocalizeFormat("User's {0}ISP{1} is located in: {2} {3} {4} City: {5} {6} {7} Region: {8} {9} {10} Timezone: {11} {12} {13}", "<color=yellow>", "</color>", "<color=yellow>", geoInfo.CountryName, "</color>", "<color=yellow>", geoInfo.CityName, "</color>", "<color=yellow>", geoInfo.RegionName, "</color>", "<color=yellow>", geoInfo.TimeZone, "</color>");

                                SendPlayerConf(user, msg);
                                SendPlayerConf(user, geoMsg);
                            }
                            else
                            {
                                // This path is reached when the request or deserialization failed.
                                // The basic IP message is still delivered.
                                Errors.Error(user, cmd, "Geolocation data unavailable at this time. Only basic information delivered.");
                                SendPlayerConf(user, msg);
                            }

                        }
                        else
                        {
                            SendPlayerConf(user, "Detailed connection and IP info is disabled for local addresses pools.");
                            SendPlayerConf(user, msg);

                            string localMsg = LocalizeFormat("User {0} connects from {1}local IP address{2}.", userToCheck.UILink(), "<color=yellow>", "</color>");

                            SendPlayerConf(user, localMsg);
                        }

                        // The returns inside the lambda end only the task body; they prevent the
                        // simple-mode send below from also running for detailed requests.
                        return;
                    }

                    // Reached only when simple is true, so the issuer gets just the address line.
                    SendPlayerConf(user, msg);
                    return;
                });

            }
            else
            {
                Errors.ErrorUnableIp(user, userToCheck, cmd);
            }
        }


        [ChatSubCommandAttribute("ManagePlayer", "Checks for players logged in from the same IP Address", "ip-same", ChatAuthorizationLevel.Admin)]
        public static void SameIp(User user)
        {
            // Each entry pairs the raw address from ExtractIpRaw with the user's id; only online
            // users are collected, so offline users are never compared.
            List<IpUser> usersIps = new();

            UserManager.OnlineUsers.ForEach(u =>
            {
                var ip = ExtractIpRaw(u);
                usersIps.Add(new IpUser() { IPAddress = ip, UserId = u.Id });
            });

            // Grouping by IPAddress and keeping groups with more than one member finds shared
            // addresses. For example, if users A and B report the same address and C reports
            // another, only the group of A and B remains. sameIps is lazy and is used only for the
            // Any test.
            var sameIps = usersIps.GroupBy(l => l.IPAddress)
                     .Where(g => g.Count() > 1)
                     .Select(grps => grps.ToList());

            if (sameIps.Any())
            {
                // The same grouping is flattened into one list of every user in any shared group,
                // so users from different shared addresses appear together on one output line.
                var ipUsers = usersIps.GroupBy(l => l.IPAddress)
                     .Where(g => g.Count() > 1)
                     .SelectMany(grps => grps).ToList();


                if (ipUsers != null && ipUsers.Count > 0)
                {

                    List<string> formatted = new();

                    ipUsers.ForEach(u =>
                    {
                        // Each entry shows the user's name link followed by the address in
                        // parentheses.
                        formatted.Add(u.NameUILink + " (" + u.IPAddress.ToString() + ")");
                    });

                    SendPlayerConf(user, LocalizeStr("Users sharing same IPs:"));
                    SendPlayerConf(user, string.Join(" ", formatted));
                }
            }
            else
            {
                SendPlayerConf(user, LocalizeStr("There are no users who share same IPs."));
            }
        }

        [ChatSubCommandAttribute("ManagePlayer", "Lists all users and their IPs", "ip-list", ChatAuthorizationLevel.Admin)]
        public static void ListIp(User user)
        {
            // The panel identifier includes the issuer's name, so it differs for each admin.
            user.Player.OpenCustomPanel("Users and their IPs", Data.GetPlayersIpsList(), "welbeto-IPList" + user.Name);
        }

        [ChatSubCommandAttribute("ManagePlayer", "Shows users online players.", "on", ChatAuthorizationLevel.Admin)]
        public static void WelbetoOn(User user, string format = "v", int maxPerLine = 6)
        {
            string cmd = "on";

            // format must be exactly one character, either v or h in any case; any other value
            // makes the command return with no output.
            if (format.Length < 1 || format.Length > 1)
            {
                return;
            }

            if (!format.Equals("v", StringComparison.OrdinalIgnoreCase) && !format.Equals("h", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string membersDisplay = string.Empty;

            if (UserManager.OnlineUsers != null && UserManager.OnlineUsers.Any())
            {
                // Names are sorted before they are turned into link strings, and ToHashSet drops
                // identical link strings.
                var orderedList = UserManager.OnlineUsers.OrderBy(y => y.Name).Select(x => x.UILink().ToString()).ToHashSet();

                // "v" puts one player per line joined by <br>; "h" hands the list to
                // FormatMembersMaxPerLine with maxPerLine, which defaults to 6.
                membersDisplay = format.Equals("v", StringComparison.OrdinalIgnoreCase) ? string.Join("<br>", orderedList) : Format.FormatMembersMaxPerLine(orderedList, maxPerLine);

                int onlineCount = UserManager.OnlineUsers.Count();
                int allUsers = UserManager.Users.Count();
                // The offline count is derived rather than counted: with 10 known users and 3
                // online, the panel shows 7 offline.
                int offlineCount = allUsers - onlineCount;

                var infoMessage = new StringBuilder();


                infoMessage.Append("<align=center>" + LocalizeFormat("{0}Server Population{1}", "<size=30>", "</size>") + "</align>");
                infoMessage.AppendLine("");
                infoMessage.AppendLine("");
                infoMessage.Append("<size=23><align=center>");
                infoMessage.Append(LocalizeFormat("Online Players: {0}", "<color=yellow>" + onlineCount + "</color>" + '\t' + '\t'));
                infoMessage.Append(LocalizeFormat("Offline Players: {0}", "<color=red>" + offlineCount + "</color>" + '\t' + '\t'));
                infoMessage.Append(LocalizeFormat("All Players: {0}", "<color=blue>" + allUsers + "</color>"));
                infoMessage.Append("</size></align>");
                infoMessage.AppendLine("");
                infoMessage.AppendLine("");
                infoMessage.AppendLine(LocalizeFormat("{0}List of {1}online{2} players:{3}", "<u>", "<color=yellow>", "</color>", "</u>"));
                infoMessage.AppendLine("");
                infoMessage.AppendLine(membersDisplay);

                // The panel opens only if the issuer is online; otherwise the built text is
                // discarded.
                if (IsOnline(user))
                {
                    user.Player.OpenInfoPanel(LocalizeStr("Online Players"), infoMessage.ToString(), user.Name + "nidtoolbox");
                }
            }
            else
            {
                string errorA = LocalizeStr("Unable to obtain online users list.");
                // Reached when OnlineUsers is null or empty.
                Errors.Error(user, cmd, asChat: errorA);
            }
        }

        #endregion

        #region Tooltip Config Commands
        /// <summary>
        /// Each call overwrites all three flags together, so every option must be supplied each
        /// time.
        /// </summary>
        [ChatSubCommandAttribute("ManagePlayer", "Sets player info tooltip options.", "tooltip-conf", ChatAuthorizationLevel.Admin)]
        public static void TooltipConf(User user, bool showIp, bool showSteamId, bool showSLGId)
        {
            // Holding configSaveLock while setting the flags and saving keeps these changes from
            // interleaving with any other code that takes the same lock.
            lock (PlayerManagerDirector.configSaveLock)
            {
                PlayerManagerDirector.Config.ShowIPinTooltip = showIp;
                PlayerManagerDirector.Config.ShowSlgIdInTooltip = showSLGId;
                PlayerManagerDirector.Config.ShowSteamIdinTooltip = showSteamId;

                PlayerManagerDirector.SaveConfig();
                string confMessage = LocalizeStr("Player info tooltip options changed.");

                SendPlayerConf(user, confMessage);
            }
        }

        [ChatSubCommandAttribute("ManagePlayer", "Allows members of EM group to see player tooltip info.", "tooltip-grpAdd", ChatAuthorizationLevel.Admin)]
        public static void TooltipAddGrp(User user, string groupName)
        {
            string cmd = "tooltip-grpAdd"; 
            groupName = groupName.Trim();

            // Looking the name up through GetEMGroup limits entries to existing groups, and the
            // value stored is the GroupName returned by the lookup, not the typed text.
            var group = Data.GetEMGroup(groupName);

            if (group is null) // check if the group exists, to limit hand typed error entries
            {
                Errors.Error(user, cmd, LocalizeStr("EM Group does not exist!"));
                return;
            }

            lock (PlayerManagerDirector.configSaveLock)
            {
                PlayerManagerDirector.Config.ShowTooltipInfoToGroups.Add(group.GroupName);
                PlayerManagerDirector.SaveConfig();
                string confMessage = LocalizeFormat("{0} added to allowed tootip info groups.", "<color=yellow>" + groupName + "</color>");

                SendPlayerConf(user, confMessage);
            }
        }

        [ChatSubCommandAttribute("ManagePlayer", "Removes members of EM group from seeing player tooltip info.", "tooltip-grpDel", ChatAuthorizationLevel.Admin)]
        public static void TooltipDelGrp(User user, string groupName)
        {
            string cmd = "tooltip-grpdel";
            groupName = groupName.Trim();

            // The membership test ignores case, so asking to remove "admins" finds a stored
            // "Admins"; this test runs before the lock is taken.
            if (!PlayerManagerDirector.Config.ShowTooltipInfoToGroups.Any(x => x.Equals(groupName, StringComparison.OrdinalIgnoreCase)))
            {
                Errors.Error(user, cmd, LocalizeStr("This group is not on the allowed list. Nothing to delete."));

                return;
            }

            lock (PlayerManagerDirector.configSaveLock)
            {
                // Remove compares exactly, so the stored spelling is looked up first; the ??
                // fallback to the typed name applies only when no case-insensitive match is found
                // at this point.
                string storedName = PlayerManagerDirector.Config.ShowTooltipInfoToGroups.FirstOrDefault(x => x.Equals(groupName, StringComparison.OrdinalIgnoreCase)) ?? groupName;
                PlayerManagerDirector.Config.ShowTooltipInfoToGroups.Remove(storedName);
                PlayerManagerDirector.SaveConfig();
                string confMessage = LocalizeFormat("{0} removed from allowed tootip info groups.", "<color=yellow>" + groupName + "</color>");

                SendPlayerConf(user, confMessage);
            }
        }


        [ChatSubCommandAttribute("ManagePlayer", "Lists EM Groups able to see player tooltip info.", "tooltip-grpLs", ChatAuthorizationLevel.Admin)]
        public static void TooltipGrpList(User user)
        {
            string cmd = "tooltip-grpLs";

            // An empty list is reported as an error rather than shown as an empty listing.
            if (!(PlayerManagerDirector.Config.ShowTooltipInfoToGroups.Count > 0))
            {
                Errors.Error(user, cmd, LocalizeStr("Allowed groups list is empty."));

                return;
            }

            // Names are shown in stored order, separated by commas.
            SendPlayerConf(user, LocalizeStr("Tooltip info groups") + ": " + string.Join(", ", PlayerManagerDirector.Config.ShowTooltipInfoToGroups));
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns null on any failure, which Ip treats as lookup unavailable; a successful call
        /// can still return a result that carries an error status.
        /// </summary>
        private static IPLocation RetrieveGeoInfo(string ipAddress)
        {
            string apiKey = PlayerManagerDirector.Config.GeoInfoApiKey;
            // Builds a /v3/ip-city/ query that asks for JSON, from the service address and API key
            // in Config plus the given IP.
            string uriString = string.Format("{0}/v3/ip-city/?key={1}&ip={2}&format=json", PlayerManagerDirector.Config.GeoInfoServiceAddress, apiKey, ipAddress);

            try
            {
                using (var client = new WebClient())
                {
                    // DownloadString blocks until the response arrives, and the JSON body is
                    // mapped directly onto IPLocation.
                    return JsonConvert.DeserializeObject<IPLocation>(client.DownloadString(uriString));
                }
            }
            catch (Exception)
            {
                // The exception details are dropped; only this fixed line is written out.
                WriteLine("There was a problem getting detailed IP address information. Only basic info will be available.");
                return null;
            }
        }
        #endregion


    }
}
