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
    /// Lucky spin, shop, level-up, medals and the rating dialog.
    /// </summary>
    public partial class Game
    {
        private void _wireShop()
        {
        }

        private void _onLoggedInShop()
        {
            IAPManager.InitIAPPoducts();
        }

        public void recordMedalBeforeGame()
        {
            _levelBeforeGame = _getLevel(AccountManager.LocalPlayer);
        }

        private void _showLevelUp()
        {
            int level = _getLevel(AccountManager.LocalPlayer);
            _updateLevel();
            if (_levelBeforeGame >= 0 && level > _levelBeforeGame)
            {
                UI.LevelUpUI.LevelNumber = level.ToString();
                UI.LevelUpUI.LevelTitle = ISILocalization.GetValueOf("level_up");
                UI.LevelUpUI.Message = ISILocalization.GetFormatedValueOf("level_up_msg", level);
                UI.LevelUpUI.OnClickOkCallback = () => UI.LevelUpUI.Hide();
                UI.LevelUpUI.Show();
            }
            _levelBeforeGame = -1;
        }

        public void ShowRatingOnExitToLobby()
        {
            _showRatingOnExitToLobby = true;
        }

        private void _showRatingDialog()
        {
            RatingDialog rating = UI.RatingDialog;
            rating.Title = ISILocalization.GetValueOf("rate_title_android");
            rating.Message = ISILocalization.GetValueOf("rate_message_android");
            rating.OnRate = (bool a_bFiveStars) =>
            {
                if (a_bFiveStars)
                {
                    _openStorePage();
                }
                else
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("rate_thanks_title"), null, ISILocalization.GetValueOf("rate_thanks_message"), ISILocalization.GetValueOf("OK"), null, null, null);
                }
            };
            rating.Show();
        }
    }
}
