using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using GaltaRio.ToolBox.Common.Core;
using Spine;
using Spine.Unity;
using GaltaRio.ToolBox.Common.Utilities;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// Level-up popup with a Spine animation, plus Share and OK actions that are handled by the
    /// caller.
    /// </summary>
    public class LevelUpUI : UIBase 
    {
        [SerializeField]
        private TextMeshProUGUI _textLevelNumber;

        [SerializeField]
        private TextMeshProUGUI _textMessage;

        [SerializeField]
        private TextMeshProUGUI _textTitle;

        [SerializeField]
        private SkeletonGraphic _skeletonGraphic;

        [SerializeField]
        private GameObject m_BlockerImage;
        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween;
        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionTween;

        /// <summary>
        /// Write-only setters that go straight to the labels. The caller fills them before Show.
        /// </summary>
        public string LevelNumber { set { _textLevelNumber.text = value; } }
        public string Message { set { _textMessage.text = value; } }
        public string LevelTitle { set { _textTitle.text = value; } }


        /// <summary>
        /// Action callback for when the player clicks on the 'Share' button against quest 
        /// accomplishment
        /// </summary>
        public Action OnClickShareCallback { get; set; }
        public void OnClickShare()
        {
            if (OnClickShareCallback != null)
            {
                OnClickShareCallback();
            }
        }

        /// <summary>
        /// Action callback for when the player clicks on the 'Ok' button after seeing quest
        /// accomplishment screen
        /// </summary>
        public Action OnClickOkCallback { get; set; }
        /// <summary>
        /// OK does not hide the popup itself. The callback owner is expected to close it.
        /// </summary>
        public void OnClickOK()
        {
            if(OnClickOkCallback != null)
            {
                OnClickOkCallback();
            }

            
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }

        /// <summary>
        /// Initialize(false) keeps any state already built, so AnimationState exists before Show
        /// sets the intro animation.
        /// </summary>
        void Start()
        {
            _skeletonGraphic.Initialize(false);
        }

        /// <summary>
        /// Property to check is UI is active or not in hierarchy view
        /// </summary>
        public override bool IsShown 
        { 
            get { return m_MainPanel.activeSelf; }
        }

        /// <summary>
        /// Method to display UI in hierarchy view, override for handling any pre-processing
        /// that might be required before enabling all its child components
        /// </summary>
        public override void Show()
        {
            base.Show();

            BackButtonHandler.PushToBackButtonStack(this);

            // The intro runs on track 1 without looping. If Show runs before Start, AnimationState
            // may not exist yet.
            _skeletonGraphic.AnimationState.SetAnimation(1, "EndGame_Start", false);

            m_BlockerImage.SetActive(true);
            // Tweens restart without an ID, unlike the other screens, so every tween on these
            // components plays.
            m_BlockerFadeTween.DORestart();
            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestart();
        }

        /// <summary>
        /// Method to handle what happen to UI when user presses the back button. Can be overridden to
        /// handle any tweens to hide UI and then disabling it in the hierarchy view
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Back acts like OK, leaving closing up to the callback.
            OnClickOK();
        }

        /// <summary>
        /// Method to hide UI from hierarchy view, override for handling any post-processing
        /// job after all child components of this object are disabled.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            BackButtonHandler.PopFromBackButtonStack(this);

            m_BlockerFadeTween.tween.OnRewind(() => { m_BlockerImage.SetActive(false); });
            m_BlockerFadeTween.DOPlayBackwards();
            m_TransitionTween.tween.OnRewind(() => { m_MainPanel.SetActive(false); });
            m_TransitionTween.DOPlayBackwards();
        }
    }
}
