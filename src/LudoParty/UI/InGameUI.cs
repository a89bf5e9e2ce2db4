using System;
using System.Collections.Generic;
using DG.Tweening;
using GaltaRio.ToolBox.Common.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// The board screen: the four seats with their pawns, the dice faces, the variation and prize
    /// labels, the chat button, the private table's code panel and the pause menu. Buttons only
    /// forward to callbacks set by the owner, except chat, which opens the in-game chat itself.
    /// </summary>
    public class InGameUI : UIBase
    {
        [SerializeField]
        List<PlayerUI> _Players;
        [SerializeField]
        List<Sprite> _DiceSprite;
        [SerializeField]
        TextMeshProUGUI _VariationText;
        [SerializeField]
        TextMeshProUGUI _Rank1WinAmountText;
        [SerializeField]
        TextMeshProUGUI _Rank2WinAmountText;
        [SerializeField]
        GameObject _MoveSelectionInputBlocker;
        [SerializeField]
        GameObject _PawnToHomeParticleEffect;
        [SerializeField]
        Button _ChatButton;
        [SerializeField]
        GameObject m_PrivateCodePanel;
        [SerializeField]
        TextMeshProUGUI m_PrivateCodeText;
        [SerializeField]
        GameObject m_PauseMenuPanel;
        [SerializeField]
        GameObject m_MainPanel;
        [SerializeField]
        DOTweenAnimation m_TransitionTween;

        /// <summary>
        /// The four seats in board order: [0] bottom left, where the local player sits, [1] bottom
        /// right, [2] top right and [3] top left.
        /// </summary>
        public List<PlayerUI> Players
        {
            get { return _Players; }
        }

        /// <summary>
        /// The six die faces: a roll of n shows DiceSprite[n - 1].
        /// </summary>
        public List<Sprite> DiceSprite
        {
            get { return _DiceSprite; }
        }

        /// <summary>
        /// Localized name of the rules being played.
        /// </summary>
        public string Variation
        {
            set { _VariationText.text = value; }
        }

        public long Rank1WinAmount
        {
            set { _Rank1WinAmountText.text = MiscUtility.ConvertToCurrencyString(value); }
        }

        public long Rank2WinAmount
        {
            set { _Rank2WinAmountText.text = MiscUtility.ConvertToCurrencyString(value); }
        }

        /// <summary>
        /// Full-screen catcher shown while a pawn's roll chooser is open; a tap on it closes the
        /// chooser through closeMoveSelectionUI.
        /// </summary>
        public GameObject MoveSelectionInputBlocker
        {
            get { return _MoveSelectionInputBlocker; }
        }

        public GameObject PawnToHomeParticleEffect
        {
            get { return _PawnToHomeParticleEffect; }
        }

        public Button ChatButton
        {
            get { return _ChatButton; }
        }

        public void OnClickChat()
        {
            SingletonBehaviour<UIController>.Instance.InGameChat.Show();
        }

        /// <summary>
        /// Closes every open roll chooser. Each chooser drops the blocker when its shrink ends; with
        /// none open the blocker goes at once.
        /// </summary>
        public void closeMoveSelectionUI()
        {
            bool bChooserOpen = false;
            foreach (PlayerUI player in _Players)
            {
                foreach (LudoPawnController pawn in player.Pawns)
                {
                    if (pawn.IsMoveSelectionUIShown)
                    {
                        bChooserOpen = true;
                        pawn.HideMoveSelectionUI();
                    }
                }
            }

            if (!bChooserOpen)
            {
                _MoveSelectionInputBlocker.SetActive(false);
            }
        }

        #region Private table code

        public bool IsPrivateCodePanelOpen
        {
            get { return m_PrivateCodePanel.activeSelf; }
        }

        public void ShowPrivateCodePanel(string a_strPinCode)
        {
            m_PrivateCodeText.text = a_strPinCode;
            m_PrivateCodePanel.SetActive(true);
        }

        public void HidePrivateCodePanel()
        {
            m_PrivateCodePanel.SetActive(false);
        }

        public Action OnClickPrivateCodeLobbyCallback { get; set; }
        public void OnClickPrivateCodeLobby()
        {
            if (OnClickPrivateCodeLobbyCallback != null)
                OnClickPrivateCodeLobbyCallback();
        }

        public Action OnClickPrivateCodeShareGenericCallback { get; set; }
        public void OnClickPrivateCodeShareGeneric()
        {
            if (OnClickPrivateCodeShareGenericCallback != null)
                OnClickPrivateCodeShareGenericCallback();
        }

        public Action OnClickPrivateCodeShareWhatsAppCallback { get; set; }
        public void OnClickPrivateCodeShareWhatsApp()
        {
            if (OnClickPrivateCodeShareWhatsAppCallback != null)
                OnClickPrivateCodeShareWhatsAppCallback();
        }

        public Action OnClickPrivateCodeShareFBCallback { get; set; }
        public void OnClickPrivateCodeShareFB()
        {
            if (OnClickPrivateCodeShareFBCallback != null)
                OnClickPrivateCodeShareFBCallback();
        }

        #endregion

        #region Pause menu

        public void OnClickPause()
        {
            m_PauseMenuPanel.SetActive(true);
        }

        public void OnClickResume()
        {
            m_PauseMenuPanel.SetActive(false);
        }

        public Action OnClickExitToLobbyCallback { get; set; }
        /// <summary>
        /// Closes the menu; leaving the match is up to the callback.
        /// </summary>
        public void OnClickExitToLobby()
        {
            m_PauseMenuPanel.SetActive(false);
            if (OnClickExitToLobbyCallback != null)
                OnClickExitToLobbyCallback();
        }

        #endregion

        public void PlaySound(string a_strKey)
        {
            SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
        }

        void Awake()
        {
            // The overlays start hidden; each is switched on only while it is needed.
            _MoveSelectionInputBlocker.SetActive(false);
            _PawnToHomeParticleEffect.SetActive(false);
            m_PrivateCodePanel.SetActive(false);
            m_PauseMenuPanel.SetActive(false);
        }

        public override bool IsShown
        {
            get { return m_MainPanel.activeSelf; }
        }

        /// <summary>
        /// Showing the board again while it is shown (a rejoin does) keeps it shown and keeps a
        /// single back-key entry.
        /// </summary>
        public override void Show()
        {
            base.Show();
            BackButtonHandler.PopFromBackButtonStack(this);
            BackButtonHandler.PushToBackButtonStack(this);

            m_PauseMenuPanel.SetActive(false);

            // DORestart rewinds the tween first, and the rewind callback left by Hide would switch
            // off the panel switched on below, so it is dropped.
            if (m_TransitionTween.tween != null)
                m_TransitionTween.tween.OnRewind(null);
            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestartById("transition-fade");
        }

        /// <summary>
        /// The back key leaves a private table that is still waiting for players, and otherwise
        /// opens or closes the pause menu.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            if (IsPrivateCodePanelOpen)
            {
                OnClickPrivateCodeLobby();
            }
            else if (m_PauseMenuPanel.activeSelf)
            {
                OnClickResume();
            }
            else
            {
                OnClickPause();
            }
        }

        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);
            // The panel is switched off once the fade has rewound, so IsShown stays true while it
            // fades out.
            m_TransitionTween.tween.OnRewind(() =>
            {
                m_MainPanel.SetActive(false);
            });
            m_TransitionTween.DOPlayBackwardsById("transition-fade");
        }
    }
}
