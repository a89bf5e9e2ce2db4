using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using InfinityEngine.Localization;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.LudoParty.UI;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.LudoParty
{
    /// <summary>
    /// Profiles, friends, invites and push notifications.
    /// </summary>
    public partial class Game
    {
        private void _wireSocial()
        {
        }

        private void _onLoggedInSocial()
        {
        }

        /// <summary>
        /// A bot's profile, the same every time for the same bot.
        /// </summary>
        public Player getFakeBotProfile(string a_strUserId, string a_strNickname, string a_strAvatar)
        {
            System.Random rng = new System.Random(a_strUserId.Aggregate(17, (h, c) => h * 31 + c));
            MutablePlayer bot = new MutablePlayer();
            bot.setId(a_strUserId);
            bot.setNickname(a_strNickname);
            bot.setAvatar(a_strAvatar);
            bot.setCountry("US");
            int played = rng.Next(20, 500);
            bot.setStat("level", rng.Next(1, 40));
            bot.setStat("games_played", played);
            bot.setStat(WIN_STATS[0], rng.Next(0, played / 2));
            return bot;
        }

        public int getTotalWin(Dictionary<string, int> a_Stats)
        {
            int wins;
            return WIN_STATS.Sum(s => a_Stats.TryGetValue(s, out wins) ? wins : 0);
        }

        public void setupAndShowPlayerProfileScreen(bool a_bIsLocalPlayer, string a_strPlayerId)
        {
            if (a_bIsLocalPlayer)
            {
                _showProfile(AccountManager.LocalPlayer, true);
                return;
            }
            UI.ConnectingOverlay.Show();
            AccountManager.fetchPlayerProfile(a_strPlayerId, (ReturnCode a_Code, Player a_Profile) =>
            {
                UI.ConnectingOverlay.Hide();
                if (a_Code == ReturnCode.OK)
                {
                    _showProfile(a_Profile, false);
                }
                else
                {
                    ShowNetworkError("err_generic");
                }
            });
        }

        public void setupAndShowFakeBotProfileScreen(string a_strUserId, string a_strNickname, string a_strAvatar)
        {
            _showProfile(getFakeBotProfile(a_strUserId, a_strNickname, a_strAvatar), false);
        }

        private void _showProfile(Player a_Player, bool a_bIsLocalPlayer)
        {
            PlayerProfileUI profile = UI.PlayerProfileUI;
            int stat;
            profile.Name = a_Player.Nickname;
            profile.AvatarURL = a_Player.Avatar;
            profile.EnableEditName = a_bIsLocalPlayer;
            profile.EnableChangeAvatar = a_bIsLocalPlayer;
            profile.Medal = getMedalForLevel(_getLevel(a_Player));
            profile.CountryName = a_Player.Country;
            profile.ShowLevelPlanel = a_bIsLocalPlayer;
            profile.LevelText = _getLevel(a_Player).ToString();
            profile.ClearProfileEntries();
            int played = a_Player.Stats.TryGetValue("games_played", out stat) ? stat : 0;
            int won = getTotalWin(a_Player.Stats);
            string[,] rows = {
                { "stat_player_id", a_Player.Id },
                { "stat_games_played", played.ToString() },
                { "stat_games_won", won.ToString() },
                { "stat_win_rate", played == 0 ? "0%" : (100 * won / played) + "%" },
                { "stat_2_player_win", (a_Player.Stats.TryGetValue(WIN_STATS[0], out stat) ? stat : 0).ToString() },
                { "stat_4_player_win", (a_Player.Stats.TryGetValue(WIN_STATS[1], out stat) ? stat : 0).ToString() },
                { "stat_tem_win", (a_Player.Stats.TryGetValue(WIN_STATS[2], out stat) ? stat : 0).ToString() },
            };
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                ProfileEntry entry = profile.AddProfileEntry();
                entry.SetText(ISILocalization.GetValueOf(rows[i, 0]), rows[i, 1]);
                entry.CopyOnClick = i == 0;
            }
            profile.Show();
        }
    }
}
