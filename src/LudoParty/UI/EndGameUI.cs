/*
 * Shows the end-of-game ranking panel with a Spine animation. It exposes the rank entries and the
 * lobby and share button callbacks, which outside code assigns. Show can play the win sound first,
 * then registers with the back-button list, starts the EndGame_Start animation and restarts the
 * blocker fade and transition tweens. Hide unregisters and plays both tweens backwards, turning
 * each object off once it rewinds.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Spine.Unity;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
    public class EndGameUI : UIBase
    {
        [SerializeField]
        List<RankItemUI> _RankEntries;
        [SerializeField]
        SkeletonGraphic _skeletonGraphic;
        [SerializeField]
        private GameObject m_BlockerImage;
        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween;
        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionTween;

        public List<RankItemUI> RankEntries
        {
            get { return _RankEntries; }
        }

        public System.Action OnClickLobbyCallback { get; set; }
        /// <summary>
        /// Does nothing while no callback is assigned. The same rule applies to the share button.
        /// </summary>
        public void OnClickLobby()
        {
            if (OnClickLobbyCallback != null)
                OnClickLobbyCallback();
        }

        public System.Action OnClickShareCallback { get; set; }
        public void OnClickShare()
        {
            if (OnClickShareCallback != null)
                OnClickShareCallback();
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }

        void Start()
        {
            // Prepares the skeleton so AnimationState is available when Show sets an animation.
            _skeletonGraphic.Initialize(false);
        }

        public override bool IsShown
        {
            get { return m_MainPanel.activeSelf; }
        }

        public void Show(bool bPlayWinSound)
        {
            if (bPlayWinSound)
            {
                PlaySound("game-win");
            }

            Show();
        }

        public override void Show()
        {
            base.Show();

            BackButtonHandler.PushToBackButtonStack(this);

            // Plays once, without looping, on track 1.
            _skeletonGraphic.AnimationState.SetAnimation(1, "EndGame_Start", false);

            m_BlockerImage.SetActive(true);
            m_BlockerFadeTween.DORestart(false);

            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestart(false);
        }

        /// <summary>
        /// Pressing back runs the base handling, then does the same thing as the lobby button.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            OnClickLobby();
        }

        public override void Hide()
        {
            base.Hide();

            BackButtonHandler.PopFromBackButtonStack(this);

            m_BlockerFadeTween.tween.OnRewind(delegate
            {
                m_BlockerImage.SetActive(false);
            });
            m_BlockerFadeTween.DOPlayBackwards();

            m_TransitionTween.tween.OnRewind(delegate
            {
                m_MainPanel.SetActive(false);
            });
            m_TransitionTween.DOPlayBackwards();
        }
    }
}
