/*
 * Drives a lucky-spin popup whose reels are a set of SlotMachineScroller components. The expected
 * sequence has three calls: PrepareSlots fills and shuffles the reels, StartSlotMachine starts
 * them scrolling with looping audio, and StopSlotMachine passes one result ID per reel. A
 * coroutine then polls after every frame until no reel reports IsRunning, and only then invokes
 * the stored callback. IsSpinning is the state shared across these steps: while it is set, the
 * close button is disabled and the back button does nothing. Show and Hide play DOTween
 * transitions and register the popup with the back-button stack.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using UnityPooler;
using System.Collections;
using DG.Tweening;
using InfinityEngine.Localization;
using PlayFab.ClientModels;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Accounts;
using Spine.Unity;

namespace GaltaRio.LudoParty.UI
{
    public class LuckySpinUI : UIBase
    {
        [SerializeField] private TextMeshProUGUI _textMessage = null;
        [SerializeField] private Button _closeButton = null;
        [SerializeField] private TextMeshProUGUI _spinButtonText = null;
        [SerializeField] private Button _spinButton = null;
        
        [SerializeField] private AudioSource a_SpinLoopAudio;
        [SerializeField] private AudioSource a_SpinStopLoopAudio;

        [SerializeField] private SlotMachineScroller[] m_SlotMachines;

        private Action m_OnSlotMachineStop;
        private bool _isSpinning;

        #region Properties
        public string Message
        {
            set { _textMessage.text = value; }
        }

        public string SpinButtonText
        {
            set { _spinButtonText.text = value; }
        }

        public bool EnableSpinButton
        {
            get { return _spinButton.interactable; }
            set { _spinButton.interactable = value; }
        }
        #endregion

        /// <summary>
        /// Set by the owner. OnClickSpin forwards the spin button press to it and does nothing when
        /// it is unset.
        /// </summary>
        public Action OnClickSpinCallback { get; set; }

        public void OnClickSpin()
        {
            if (OnClickSpinCallback != null)
            {
                OnClickSpinCallback.Invoke();
            }
        }

        /// <summary>
        /// Disables the spin button. Nothing in this class sets EnableSpinButton back to true, so
        /// re-enabling it is left to whoever else sets that property.
        /// </summary>
        public void StartSlotMachine()
        {
            IsSpinning = true;
            EnableSpinButton = false;
            foreach (SlotMachineScroller slotMachine in m_SlotMachines)
            {
                slotMachine.Simulate();
            }
            a_SpinLoopAudio.Play();
        }

        public void PrepareSlots()
        {
            foreach (SlotMachineScroller slotMachine in m_SlotMachines)
            {
                slotMachine.PrepareSlots();
            }
        }

        public void TestStopSlotMachine()
        {
        }

        /// <summary>
        /// Cancels a spin without running a callback. Each reel schedules its own reset for the end
        /// of the frame, and both audio loops stop.
        /// </summary>
        public void StopSlotMachineImmediate()
        {
            IsSpinning = false;
            foreach (SlotMachineScroller slotMachine in m_SlotMachines)
            {
                slotMachine.reset();
            }
            a_SpinLoopAudio.Stop();
            a_SpinStopLoopAudio.Stop();
        }

        /// <summary>
        /// Result IDs are matched to reels by index, so a_EndSlotID[0] stops the first reel, and
        /// IDs beyond the reel count are skipped. The spinning loop is swapped for the stopping
        /// loop before the reels are told to decelerate.
        /// </summary>
        public void StopSlotMachine(Action OnSlotMachineStop, params string[] a_EndSlotID)
        {
            a_SpinStopLoopAudio.Play();
            a_SpinLoopAudio.Stop();
            Log.Debug("SlotMachineScreen::StopSlotMachine");

            // Stored in a field rather than passed to the coroutine, so CheckForSlotMachineStop
            // can invoke it once every reel has halted.
            m_OnSlotMachineStop = OnSlotMachineStop;
            for (int i = 0; i < a_EndSlotID.Length; i++)
            {
				Log.Debug("SlotMachineScreen::StopSlotMachine machine " + i + " at " + a_EndSlotID[i]);
                if (i < m_SlotMachines.Length)
                {
                    m_SlotMachines[i].setTargetSlotID(a_EndSlotID[i]);
                    m_SlotMachines[i].SimulateEnd();
                }
            }

            StartCoroutine(CheckForSlotMachineStop());
        }
        /// <summary>
        /// Checks only after each frame end, so it takes at least one frame even if all reels have
        /// already stopped. Only after that are IsSpinning cleared, the stopping sound ended and
        /// the callback run.
        /// </summary>
        private IEnumerator CheckForSlotMachineStop()
        {
            bool bAllStopped = false;

            do
            {
                yield return new WaitForEndOfFrame();
                bAllStopped = true;
                foreach (SlotMachineScroller slotMachine in m_SlotMachines)
                {
                    if (slotMachine.IsRunning)
                    {
                        bAllStopped = false;
                    }
                }
            }
            while (!bAllStopped);

            IsSpinning = false;
            a_SpinStopLoopAudio.Stop();
            if (m_OnSlotMachineStop != null)
            {
                m_OnSlotMachineStop.Invoke();
            }
        }

        public bool IsSpinning
        {
            get
            {
                return _isSpinning;
            }

            // Keeps the close button locked for as long as a spin is in progress. Only code in the
            // same assembly can set it.
            internal set
            {
                _closeButton.interactable = !value;
                _isSpinning = value;
            }
        }

        /// <summary>
        /// Picks the button label and message from the local player's gem balance. With fewer gems
        /// than GemsForSpin the button offers to buy a spin; otherwise the message is formatted
        /// with the gem cost. For example, with a cost of 10, a balance of 9 shows the buy text and
        /// a balance of 10 shows the spin text.
        /// </summary>
        public void UpdateSpinUI()
        {
            if (AccountManager.LocalPlayer.Gems < GameConfig.Config.SlotsData.GemsForSpin)
            {
                SpinButtonText = ISILocalization.GetValueOf("BUY_SPIN");
                Message = ISILocalization.GetValueOf("spin_buy_msg");
            }
            else
            {
                SpinButtonText = ISILocalization.GetValueOf("SPIN");
                Message = ISILocalization.GetFormatedValueOf("spin_msg" ,GameConfig.Config.SlotsData.GemsForSpin);
            }
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey, false);
        }

        private void Start()
        {
            _skeletonGraphic.Initialize(false);
        }

        #region Panel Animation
		[SerializeField] private GameObject m_BlockerImage;
		[SerializeField] private DOTweenAnimation m_BlockerFadeTween;

        [SerializeField] private GameObject m_MainPanel;
        [SerializeField] private DOTweenAnimation m_TransitionTween;

        [SerializeField] private SkeletonGraphic _skeletonGraphic;

        /// <summary>
        /// Follows the main panel, which Hide leaves active until its transition has played back.
        /// The popup therefore still counts as shown during its closing animation.
        /// </summary>
        public override bool IsShown
        {
            get
            {
                return m_MainPanel.activeSelf;
            }
        }

        /// <summary>
        /// Refreshes the spin text before the panel appears, and loops the skeleton's "animation"
        /// on track 1.
        /// </summary>
        public override void Show()
        {
            base.Show();
            UpdateSpinUI();
            BackButtonHandler.PushToBackButtonStack(this);

            _skeletonGraphic.AnimationState.SetAnimation(1, "animation", true);

            m_BlockerImage.SetActive(true);
            m_BlockerFadeTween.DORestart(false);

            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestart(false);
        }
        /// <summary>
        /// Ignored while the reels are spinning, so the popup cannot close mid-spin.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            if (IsSpinning)
                return;
            
            base.OnBackButtonPressed();
            Hide();
        }
        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);

			// The OnRewind handlers deactivate the blocker and the panel only when each backward
			// tween reaches its start, so the fade-out stays visible until it finishes.
			m_BlockerFadeTween.tween.OnRewind(() =>
            {
                m_BlockerImage.SetActive(false);
            });
            m_BlockerFadeTween.DOPlayBackwards();

            m_TransitionTween.tween.OnRewind(()=>
            {
                m_MainPanel.SetActive(false);
            });
            m_TransitionTween.DOPlayBackwards();
        }
        #endregion

    }
}
