/*
 * Shows a star-rating dialog whose toggles act as a row of stars: picking one turns on it and
 * every star before it, and turns off the rest. A pick locks the stars and uses Unity's Invoke to
 * run WaitInteractAndHide half a second later; that method hides the dialog and reports through
 * OnRate. The action button runs it at once, and the back button cancels it. Show resets the stars
 * and restarts the entry tweens, and Hide plays them backwards, deactivating the panels on rewind.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GaltaRio.ToolBox.Common.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class RatingDialog : UIBase
    {
        [SerializeField] private TextMeshProUGUI m_MessageText;
        [SerializeField] private TextMeshProUGUI m_Title;
        [SerializeField] private List<Toggle> m_Toggles;
        /// <summary>
        /// Raised while this class sets toggle states itself; setting isOn raises the toggles'
        /// value-changed events, and any resulting call into OnRatingToggleSwitched returns at
        /// once.
        /// </summary>
        bool m_InToggleSwitch;

        [SerializeField] private GameObject m_RatingStarAnimated;
        [SerializeField] private DOTweenAnimation m_RatingStarTween;

        [SerializeField] private GameObject m_BlockerImage;
        [SerializeField] private DOTweenAnimation m_BlockerFadeTween;

        [SerializeField] private GameObject m_MainPanel;
        [SerializeField] private DOTweenAnimation m_TransitionScaleTween;

        public string Message { set { m_MessageText.text = value; } }
        public string Title { set { m_Title.text = value; } }

        /// <summary>
        /// Walks the toggles in list order, turning each on up to and including the selected one
        /// and the rest off. Example with five toggles: picking the third gives on, on, on, off,
        /// off.
        /// </summary>
        public void OnRatingToggleSwitched(Toggle a_selectedToggle)
        {
            if (m_InToggleSwitch) return;
            m_InToggleSwitch = true;
            bool bTurnOn = true;
            foreach (var toggle in m_Toggles)
            {
                toggle.isOn = bTurnOn;
                if (toggle == a_selectedToggle) bTurnOn = false;
            }
            m_InToggleSwitch = false;
            OnInteractedInternal();
        }
        /// <summary>
        /// Receives true when the fourth toggle is on at report time, which under the fill rule
        /// above means the fourth star or a later one was picked.
        /// </summary>
        public Action<bool> OnRate { get; set; }

        /// <summary>
        /// Invoke works by method name, so renaming WaitInteractAndHide breaks the scheduling
        /// without a compile error. IsInvoking keeps repeated picks from queuing a second call.
        /// </summary>
        public void OnInteractedInternal()
        {
            m_RatingStarAnimated.SetActive(false);
            foreach (var t in m_Toggles)
            {
                t.interactable = false;
            }
            if (!IsInvoking("WaitInteractAndHide"))
                Invoke("WaitInteractAndHide", 0.5f);
        }

        /// <summary>
        /// Re-enables the stars before hiding so the dialog is usable when next shown, and reports
        /// after Hide. m_Toggles needs at least four entries or the index throws.
        /// </summary>
        void WaitInteractAndHide()
        {
            foreach (var t in m_Toggles)
            {
                t.interactable = true;
            }
            Hide();
            if (OnRate != null) OnRate(m_Toggles[3].isOn);
        }

        public void OnActionButtonClicked()
        {
            // The action button skips the delay and reports the current star state at once, in
            // place of a pick's pending hide.
            CancelInvoke("WaitInteractAndHide");
            WaitInteractAndHide();
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey, false);
        }

        public override bool IsShown { get { return m_MainPanel.activeSelf; } }
        public override void Show()
        {
            base.Show();
            BackButtonHandler.PushToBackButtonStack(this);

            m_BlockerImage.SetActive(true);
            m_BlockerFadeTween.DORestartById("blocker-fade");

            m_MainPanel.SetActive(true);
            m_TransitionScaleTween.DORestartById("transition-scale");

            // Resets the row to every star on except the last (four of five, for example), with
            // the guard raised so these changes are not handled as a pick.
            m_InToggleSwitch = true;
            for (int i = 0; i < m_Toggles.Count; ++i)
            {
                if (i == m_Toggles.Count - 1)
                {
                    m_Toggles[i].isOn = false;
                }
                else
                {
                    m_Toggles[i].isOn = true;
                }
            }
            m_RatingStarAnimated.SetActive(true);
            m_RatingStarTween.DORestart(false); // Use DORestart, not DOPlayForward.
                                                // This will guarantee the dialog looks "clean" when shown even if Hide() was not proper called.
            m_InToggleSwitch = false;
        }

        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // A dismissal drops a pick's pending hide and report, and unlocks the stars it locked.
            CancelInvoke("WaitInteractAndHide");
            foreach (var t in m_Toggles)
            {
                t.interactable = true;
            }
            Hide();
        }

        /// <summary>
        /// The back-button pop happens at once; the blocker and main panel deactivate only when
        /// their backward tweens rewind.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);

            m_BlockerFadeTween.tween.OnRewind(() => m_BlockerImage.SetActive(false));
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");

            m_TransitionScaleTween.tween.OnRewind(() => m_MainPanel.SetActive(false));
            m_TransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }
    }
}
