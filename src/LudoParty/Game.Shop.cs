/*
 * Wires the lucky spin, the in-app purchase result, the level-up share button and the rating
 * dialog to their handlers. The spin runs as a coroutine that starts the reels, asks the backend
 * for a prize and stops the reels on it once the server has answered and the minimum time has
 * passed. _levelBeforeGame links the calls: recordMedalBeforeGame sets it, _showLevelUp compares
 * against it and then clears it to -1. Each success path, and the spin's failure path, reads the
 * wallet from the server again before the UI shows the new balance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json.Linq;

using InfinityEngine.Localization;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.LudoParty.UI;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.LudoParty
{
    /// <summary>
    /// Lucky spin, shop, level-up, medals and the rating dialog.
    /// </summary>
    public partial class Game
    {
        /// <summary>
        /// Endpoint name passed to PandoraHelpers.request for a spin.
        /// </summary>
        private const string ENDPOINT_LUCKY_SPIN = "lucky_spin";
        /// <summary>
        /// The reels turn for at least this many seconds, however fast the server answers.
        /// </summary>
        private const float SPIN_MIN_SECONDS = 2f;

        private void _wireShop()
        {
            // Sets the handlers that the main menu, the spin screen and the level-up screen call
            // when tapped.
            UI.MainMenu.OnLuckyDiceButtonClickedCallback = _showLuckySpin;
            UI.LuckySpin.OnClickSpinCallback = _onClickSpin;
            // The shared text is the localized share message, then " - ", then the marketing URL
            // from the game config.
            UI.LevelUpUI.OnClickShareCallback = () => NativeShare.Instance.Share(ISILocalization.GetValueOf("link_share_message") + " - " + GameConfig.Config.Generals.MarketingURL, ISILocalization.GetValueOf("share"), ISILocalization.GetValueOf("select_share_app"), string.Empty);
            IAPManager.onPurchaseComplete = (bool a_bSuccess, Product a_Product, PurchaseFailureReason a_Reason) =>
            {
                Logger.Log.Info("GAME: SHOP: Purchase => {0} {1}", a_bSuccess, a_Reason);
                if (a_bSuccess)
                {
                    // Only a successful purchase reads the inventory again; the refresh then
                    // updates the wallet UI.
                    RefreshInventory((ReturnCode a_Code) => UpdateUIForInvetory(true));
                }
                // The dialog opens at once, without waiting for the refresh, and shows thanks or
                // an error.
                UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf(a_bSuccess ? "thank_you" : "ERROR"), null, ISILocalization.GetValueOf(a_bSuccess ? "purchase_msg" : "purchase_fail"), ISILocalization.GetValueOf("OK"), null, null, null);
            };
        }

        private void _onLoggedInShop()
        {
            // Product loading starts at login, so the catalog can be ready before the spin is
            // opened.
            IAPManager.InitIAPPoducts();
        }

        /// <summary>
        /// The reels hold the catalog's lucky-spin items, so without a catalog the spin cannot open.
        /// </summary>
        private void _showLuckySpin()
        {
            if (IAPManager.Catalog == null)
            {
                // Loading is started again and an error is shown; the player has to tap again once
                // the catalog arrives.
                IAPManager.InitIAPPoducts();
                ShowNetworkError("err_generic");
                return;
            }
            UI.LuckySpin.PrepareSlots();
            UI.LuckySpin.Show();
        }

        private void _onClickSpin()
        {
            // The gem check uses the locally held balance before any server call; too few gems
            // opens the shop on its gems tab instead.
            if (AccountManager.LocalPlayer.Gems < GameConfig.Config.SlotsData.GemsForSpin)
            {
                UI.IAPScreen.ShowWithTab(IAPType.GEMS);
                return;
            }
            StartCoroutine(_spin());
        }

        /// <summary>
        /// The backend charges the gems and draws and pays the prize; the reels turn for at least
        /// SPIN_MIN_SECONDS, stop on that prize, and then the wallet is read again from the server.
        /// </summary>
        private IEnumerator _spin()
        {
            LuckySpinUI spin = UI.LuckySpin;
            // The request callback fills these two locals, and the coroutine polls them.
            bool answered = false;
            string prize = null;
            spin.StartSlotMachine();
            PandoraHelpers.request(ENDPOINT_LUCKY_SPIN, null, (string a_strEndpoint, bool a_bSuccess, string a_strResponse) =>
            {
                answered = true;
                // On success the "prize" field of the JSON reply is read as a string; a failed
                // call, or a reply without that field, leaves it null.
                prize = a_bSuccess ? (string)JObject.Parse(a_strResponse)["prize"] : null;
            });
            // The fixed wait comes first and the poll for the answer second, so the total time is
            // the longer of the two: an answer at 0.5 s stops the reels at 2 s, and an answer at 3
            // s stops them at about 3 s.
            yield return new WaitForSeconds(SPIN_MIN_SECONDS);
            yield return new WaitUntil(() => answered);
            // The spin button is enabled again only after the wallet has been read back, on the
            // failure path as well as the prize path.
            Action refresh = () => RefreshInventory((ReturnCode a_Code) =>
            {
                UpdateUIForInvetory(true);
                spin.UpdateSpinUI();
                spin.EnableSpinButton = true;
            });
            if (prize == null)
            {
                spin.StopSlotMachineImmediate();
                ShowNetworkError("spin_error");
                refresh();
                yield break;
            }
            // Every scroller, inactive ones included, gets the same prize; with three reels the
            // array is [prize, prize, prize]. refresh runs once they have stopped.
            spin.StopSlotMachine(refresh, Enumerable.Repeat(prize, spin.GetComponentsInChildren<SlotMachineScroller>(true).Length).ToArray());
        }

        public void recordMedalBeforeGame()
        {
            _levelBeforeGame = _getLevel(AccountManager.LocalPlayer);
        }

        /// <summary>
        /// A level gained since recordMedalBeforeGame shows the level-up screen, and a new medal
        /// with it the medal screen after it.
        /// </summary>
        private void _showLevelUp()
        {
            int level = _getLevel(AccountManager.LocalPlayer);
            _updateLevel();
            // A value below zero means no level was recorded. For example, a level of 4 before the
            // game and 6 now shows level 6, and the medal screen only if levels 4 and 6 map to
            // different medals.
            if (_levelBeforeGame >= 0 && level > _levelBeforeGame)
            {
                bool newMedal = getMedalForLevel(level) != getMedalForLevel(_levelBeforeGame);
                UI.LevelUpUI.LevelNumber = level.ToString();
                UI.LevelUpUI.LevelTitle = ISILocalization.GetValueOf("level_up");
                UI.LevelUpUI.Message = ISILocalization.GetFormatedValueOf("level_up_msg", level);
                UI.LevelUpUI.OnClickOkCallback = () =>
                {
                    UI.LevelUpUI.Hide();
                    if (newMedal)
                    {
                        UI.MedalInfoScreen.Show();
                    }
                };
                UI.LevelUpUI.Show();
            }
            // The record is cleared on every call, so a second call without a new record shows
            // nothing.
            _levelBeforeGame = -1;
        }

        public void ShowRatingOnExitToLobby()
        {
            // Only sets the flag; the dialog itself opens from wherever that flag is read.
            _showRatingOnExitToLobby = true;
        }

        private void _showRatingDialog()
        {
            StartCoroutine(_showRatingDialogAfterLevelUp());
        }

        private IEnumerator _showRatingDialogAfterLevelUp()
        {
            // Checked each frame, so the rating dialog never overlaps the level-up or medal
            // screens.
            yield return new WaitUntil(() => !UI.LevelUpUI.IsShown && !UI.MedalInfoScreen.IsShown);
            RatingDialog rating = UI.RatingDialog;
            rating.Title = ISILocalization.GetValueOf("rate_title_android");
            rating.Message = ISILocalization.GetValueOf("rate_message_android");
            rating.OnRate = (bool a_bFiveStars) =>
            {
                // Five stars goes to the store page; any other rating gets a thank-you dialog
                // instead.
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
