using DG.Tweening;
using InfinityEngine.Localization;
using InfinityEngine.Rest;
using InfinityEngine.Unity.Metrics;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Constants;
using GaltaRio.ToolBox.Extensions;
using System;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// Main menu view. It only displays values and forwards button clicks to callbacks that an
    /// outside controller assigns; each OnClick handler does nothing while its callback is null.
    /// </summary>
    public class MainMenuUI : UIBase
    {
        [SerializeField]
        private ImageLoadingUI m_BGImage = null;

        public string BGImage { set { m_BGImage.setImage(value); } }


        [SerializeField]
        private TextMeshProUGUI m_NameText = null;

        public string PlayerName
        {
            get { return m_NameText.text; }
            set { m_NameText.text = value; }
        }

        [SerializeField]
        private ImageLoadingUI m_Avatar = null;

        public string PlayerAvatarURL { set { m_Avatar.setImage(value); } }

        [SerializeField]
        public SkeletonDataAsset[] AnimatedMedals;
        

        [SerializeField]
        private SkeletonGraphic _medalSkeletonGraphic = null;

        /// <summary>
        /// The asset must be assigned before Initialize(true), which rebuilds the skeleton from it;
        /// the looping "animation" clip then plays on track 1.
        /// </summary>
        public SkeletonDataAsset Medal { set { _medalSkeletonGraphic.skeletonDataAsset=value; _medalSkeletonGraphic.Initialize(true); _medalSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true); } }

        [SerializeField]
        private Image m_CountryFlag = null;

        public Sprite CountryFlag { set { m_CountryFlag.overrideSprite = value; } }

        [SerializeField]
        private TextMeshProUGUI m_LevelText = null;

        public string PlayerLevel { get { return m_LevelText.text; } set { m_LevelText.text = value; } }

        [SerializeField]
        private TextMeshProUGUI m_CurrentXPText = null;

        public string CurrentXP { get { return m_CurrentXPText.text; } set { m_CurrentXPText.text = value; } }

        [SerializeField]
        private Slider m_ProgressSlider = null;

        public float LevelProgress { get { return m_ProgressSlider.value; } set { m_ProgressSlider.value = value; } }

        [SerializeField]
        private ImageLoadingUI m_XPBoostIcon = null;

        /// <summary>
        /// An empty or null URL hides the booster icon instead of showing a blank image.
        /// </summary>
        public string XPBoostURL { set { m_XPBoostIcon.gameObject.SetActive(!string.IsNullOrEmpty(value)); m_XPBoostIcon.setImage(value); } }

        [SerializeField]
        private TextMeshProUGUI m_CoinBalance = null;
        /// <summary>
        /// This is the last requested target, not the figure on screen. During a smooth increment
        /// it already holds the new value.
        /// </summary>
        private long currentCoinBalance = 0;

        [SerializeField]
        private TextMeshProUGUI m_GemBalance = null;
        private long currentGemBalance = 0;

        /// <summary>
        /// Int overload so the value can be set from the Unity editor or an inspector event; it
        /// always animates.
        /// </summary>
        public void SetCoinBalanceEditor(int a_iCoinBalance)
        {
            SetCoinBalance(a_iCoinBalance, true);
        }

        /// <summary>
        /// Sets the player's total coins.
        /// </summary>
        /// <param name="a_lCoinBalance">Total coins.</param>
        public void SetCoinBalance(long a_lCoinBalance, bool a_bSmoothIncrement = false, Action a_OnSetCoinBalanceComplete = null)
        {
            if (!a_bSmoothIncrement)
            {
                currentCoinBalance = a_lCoinBalance;
                // Values below 10000 are shown in full with digit grouping, for example 9999 as
                // "9,999". Values from 10000 up use the shortened currency string.
                m_CoinBalance.text = a_lCoinBalance < 10000L ? a_lCoinBalance.ToString().DigitGroup3() : MiscUtility.ConvertToCurrencyString(a_lCoinBalance);
                if (a_OnSetCoinBalanceComplete != null) a_OnSetCoinBalanceComplete();
            }
            else
            {
                // Setting the same value again with smoothing is a no-op, so the completion
                // callback is not raised in that case.
                if (a_lCoinBalance != currentCoinBalance)
                {
                    long lOldValue = currentCoinBalance;
                    // The target is stored before the animation starts, so a newer call can detect
                    // that this run is stale.
                    currentCoinBalance = a_lCoinBalance;
                    m_CoinBalance.transform.DOScale(1.5f, 0.25f).SetEase(Ease.Linear);
                    PlaySound("balance-update");
                    // Each step writes the intermediate value; when it reaches the target, the
                    // label scales back from 1.5 to 1 and the completion callback runs.
                    SmoothIncrementer.Do((long a_Value) =>
                        {
                            m_CoinBalance.text = a_Value < 10000L ? a_Value.ToString().DigitGroup3() : MiscUtility.ConvertToCurrencyString(a_Value);
                            if (a_Value == a_lCoinBalance)
                            {
                                m_CoinBalance.transform.DOScale(1f, 0.25f).SetEase(Ease.Linear);
                                if (a_OnSetCoinBalanceComplete != null) a_OnSetCoinBalanceComplete();
                            }
                        },
                        lOldValue,
                        currentCoinBalance,
                        () =>
                        {
                            // The run continues only while no later SetCoinBalance has changed the
                            // target. If a later call replaces it, this run stops, and its
                            // completion callback and scale-back may never fire.
                            return a_lCoinBalance == currentCoinBalance;
                        });
                }
            }
        }

        /// <summary>
        /// Sets the player's total gems.
        /// </summary>
        /// <param name="a_lGemBalance">Total gems.</param>
        public void SetGemBalance(long a_lGemBalance, bool a_bSmoothIncrement = false, Action a_OnSetGemBalanceComplete = null)
        {
            if (!a_bSmoothIncrement)
            {
                currentGemBalance = a_lGemBalance;
                m_GemBalance.text = a_lGemBalance < 10000L ? a_lGemBalance.ToString().DigitGroup3() : MiscUtility.ConvertToCurrencyString(a_lGemBalance);
                if (a_OnSetGemBalanceComplete != null) a_OnSetGemBalanceComplete();
            }
            else
            {
                // Same rules as the coin path: an unchanged target does nothing, and a newer
                // target makes the older animation stop through the condition below.
                if (a_lGemBalance != currentGemBalance)
                {
                    long lOldValue = currentGemBalance;
                    currentGemBalance = a_lGemBalance;
                    m_GemBalance.transform.DOScale(1.5f, 0.25f).SetEase(Ease.Linear);
                    PlaySound("balance-update");
                    SmoothIncrementer.Do((long a_Value) =>
                    {
                        m_GemBalance.text = a_Value < 10000L ? a_Value.ToString().DigitGroup3() : MiscUtility.ConvertToCurrencyString(a_Value);
                        if (a_Value == a_lGemBalance)
                        {
                            m_GemBalance.transform.DOScale(1f, 0.25f).SetEase(Ease.Linear);
                            if (a_OnSetGemBalanceComplete != null) a_OnSetGemBalanceComplete();
                        }
                    },
                        lOldValue,
                        currentGemBalance,
                        () =>
                        {
                            // False once a later SetGemBalance has replaced the target, which ends
                            // this run early.
                            return a_lGemBalance == currentGemBalance;
                        });
                }
            }
        }

        /// <summary>
        /// Gets or sets the on player profile button clicked callback.
        /// </summary>
        /// <value>The on player profile button clicked callback.</value>
        public Action<bool, string> OnPlayerProfileButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click player profile event.
        /// </summary>
        public void OnClickPlayerProfile()
        {
            // The first argument is always true here, and the id is always the local player's.
            if (OnPlayerProfileButtonClickedCallback != null) OnPlayerProfileButtonClickedCallback(true, AccountManager.LocalPlayer.Id);
        }

        /// <summary>
        /// Gets or sets the on buy coins button clicked callback.
        /// </summary>
        /// <value>The on buy button clicked callback.</value>
        public Action OnBuyCoinsButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click buy coins event.
        /// </summary>
        public void OnClickBuyCoins()
        {
            if (OnBuyCoinsButtonClickedCallback != null) OnBuyCoinsButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on buy button clicked callback.
        /// </summary>
        /// <value>The on buy button clicked callback.</value>
        public Action OnBuyGemsButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click buy event.
        /// </summary>
        public void OnClickBuyGems()
        {
            if (OnBuyGemsButtonClickedCallback != null) OnBuyGemsButtonClickedCallback();
        }

        [SerializeField]
        private GameObject m_XPBoosterPanel = null;

        [SerializeField]
        private DOTweenAnimation m_BoosterInfoScaleTween = null;

        /// <summary>
        /// Gets or sets the on buy button clicked callback.
        /// </summary>
        /// <value>The on buy button clicked callback.</value>
        public Action OnBuyXPBoosterClickedCallback { get; set; }

        /// <summary>
        /// Raises the click buy event.
        /// </summary>
        public void OnClickBuyXPBooster()
        {
            if (OnBuyXPBoosterClickedCallback != null) OnBuyXPBoosterClickedCallback();
        }

        [SerializeField]
        private TextMeshProUGUI m_XPBoosterActiveText = null;

        public string XPBoosterActiveText { get { return m_XPBoosterActiveText.text; } set { m_XPBoosterActiveText.text = value; } }

        [SerializeField]
        private TextMeshProUGUI m_XPBoosterTimeText = null;

        public string XPBoosterTime { get { return m_XPBoosterTimeText.text; } set { m_XPBoosterTimeText.text = value; } }

        /// <summary>
        /// Shows the connecting overlay, refreshes the inventory, then opens the panel. The
        /// callback ignores the return code, so the panel opens even when the refresh fails.
        /// </summary>
        public void ShowXPBoosterInfo()
        {
            UIController.Instance.ConnectingOverlay.Show();
            Game.Instance.RefreshInventory((ReturnCode a_Code) =>
            {
                UIController.Instance.ConnectingOverlay.Hide();
                Game.Instance.UpdateUIForInvetory(false);
                m_XPBoosterPanel.SetActive(true);
                m_BoosterInfoScaleTween.DORestartById("booster-info-scale");
            });
        }

        public void HideXPBoosterInfo()
        {
            // The panel is deactivated only after the scale tween has rewound, so it stays visible
            // while it animates out.
            m_BoosterInfoScaleTween.tween.OnRewind(() =>
            {
                m_XPBoosterPanel.SetActive(false);
            });
            m_BoosterInfoScaleTween.DOPlayBackwardsById("booster-info-scale");
        }

        /// <summary>
        /// Gets or sets the on play online button clicked callback.
        /// </summary>
        /// <value>The on play online button clicked callback.</value>
        public Action OnPlayOnlineCallback { get; set; }

        /// <summary>
        /// Raises the play button click online event.
        /// </summary>
        public void OnClickPlayOnline()
        {
            if(OnPlayOnlineCallback != null) OnPlayOnlineCallback();
        }

        /// <summary>
        /// Gets or sets the on play button clicked callback.
        /// </summary>
        /// <value>The on play button clicked callback.</value>
        public Action OnPlayPrivateCallback { get; set; }

        /// <summary>
        /// Raises the play button click private event.
        /// </summary>
        public void OnClickPlayPrivate()
        {
            if (OnPlayPrivateCallback != null) OnPlayPrivateCallback();
        }

        /// <summary>
        /// Gets or sets the on play button clicked callback.
        /// </summary>
        /// <value>The on play button clicked callback.</value>
        public Action OnPlayLocalCallback { get; set; }

        /// <summary>
        /// Raises the play button click local event.
        /// </summary>
        public void OnClickPlayLocal()
        {
            if (OnPlayLocalCallback != null) OnPlayLocalCallback();
        }

        /// <summary>
        /// Gets or sets the on play offline button clicked callback.
        /// </summary>
        /// <value>The on play offline button clicked callback.</value>
        public Action OnPlayOfflineCallback { get; set; }

        /// <summary>
        /// Raises the play offline button click event.
        /// </summary>
        public void OnClickPlayOffline()
        {
            if (OnPlayOfflineCallback != null) OnPlayOfflineCallback();
        }

        /// <summary>
        /// Gets or sets the on buddies button put clicked callback.
        /// </summary>
        /// <value>The on buddies button clicked callback.</value>
        public Action OnBuddiesButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click buddies event.
        /// </summary>
        public void OnClickBuddies()
        {
            if (OnBuddiesButtonClickedCallback != null) OnBuddiesButtonClickedCallback();
        }


        /// <summary>
        /// Gets or sets the on LuckyDice button put clicked callback.
        /// </summary>
        /// <value>The on LuckyDice button clicked callback.</value>
        public Action OnLuckyDiceButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click LuckyDice event.
        /// </summary>
        public void OnClickLuckyDice()
        {
            if (OnLuckyDiceButtonClickedCallback != null)
                OnLuckyDiceButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on League button clicked callback.
        /// </summary>
        /// <value>The on League button clicked callback.</value>
        public Action OnLeagueButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click League event.
        /// </summary>
        public void OnClickLeague()
        {
            if (OnLeagueButtonClickedCallback != null)
                OnLeagueButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on daily bonus button put clicked callback.
        /// </summary>
        /// <value>The on daily bonus button clicked callback.</value>
        public Action OnDailyBonusButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click daily bonus event.
        /// </summary>
        public void OnClickDailyBonus()
        {
            if (OnDailyBonusButtonClickedCallback != null) OnDailyBonusButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on free coins button put clicked callback.
        /// </summary>
        /// <value>On free coins button put clicked callback.</value>
        public Action OnFreeCoinsButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the free coins event.
        /// </summary>
        public void OnClickFreeCoins()
        {
            if (OnFreeCoinsButtonClickedCallback != null) OnFreeCoinsButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on settings button clicked callback.
        /// </summary>
        /// <value>The on settings button clicked callback.</value>
        public Action OnSettingsButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the click settings event.
        /// </summary>
        public void OnClickSettings()
        {
            if (OnSettingsButtonClickedCallback != null) OnSettingsButtonClickedCallback();
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }

        [SerializeField]
        private GameObject m_MainPanel = null;

        [SerializeField]
        private DOTweenAnimation m_TransitionTween = null;

        public override bool IsShown
        {
            get
            {
                return m_MainPanel.activeSelf;
            }
        }

        public override void Show()
        {
            base.Show();
            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestartById("transition-fade");
        }

        public override void Hide()
        {
            base.Hide();
            // The panel is switched off once the fade has fully rewound, not at once. During the
            // fade-out, IsShown still reports true.
            m_TransitionTween.tween.OnRewind(() =>
            {
                m_MainPanel.SetActive(false);
            });
            m_TransitionTween.DOPlayBackwardsById("transition-fade");
        }
    }
}
