/*
 * Drives a loading screen's progress bar. It separates a target value, m_ProgressValue, from the
 * slider that displays it. Progress sets both at once, while ProgressAnimated sets only the
 * target, which FixedUpdate then chases upward in fixed steps. StartLoadingAnimation runs
 * SmoothIncrementer to push the target from 0 toward 1. StopLoadingAnimation raises an abort flag
 * that ends that run and can snap the bar to 0 or 100%. Hide always stops the animation with the
 * bar full.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Coroutines;
using GaltaRio.ToolBox.Common.UIElements;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Resource;
using DG.Tweening;

namespace GaltaRio.LudoParty.UI
{
    public class LoadingUI : UIBase 
    {
        #region SerializedFields
        [SerializeField]
        private ImageLoadingUI m_BGImage;

        [SerializeField]
        private Slider m_ProgressSlider;
        /// <summary>
        /// Target progress in the range 0 to 1. The slider catches up to it in FixedUpdate rather
        /// than jumping.
        /// </summary>
        private float m_ProgressValue = 0;
        [SerializeField]
        private TextMeshProUGUI m_ProgressPercentText;
        [SerializeField]
        private TextMeshProUGUI m_ProgressLabelText;

        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionFadeTween;
        #endregion

        #region PrivateFields
        /// <summary>
        /// Read by the SmoothIncrementer continue check. Setting it true ends a running animation
        /// on the next check.
        /// </summary>
        private bool m_bAbortLoading = false;
        #endregion // PrivateFields

        #region PublicProperties
        public string BGImage
        {
            set { m_BGImage.setImage(value); }
        }

        public float ProgressAnimated
        {
            get { return m_ProgressValue; }
            set { 
			
            // Clamps only the target. The slider and percent label move toward it later in
            // FixedUpdate.
            m_ProgressValue = Mathf.Clamp01(value); 
			
            }
        }

        public float Progress
        {
            set 
            { 

                m_ProgressValue = Mathf.Clamp01(value); 
            
                m_ProgressSlider.value = m_ProgressValue;
                // Example: a value of 0.456 sets the slider to 0.456, and the label reads "46%".
                ProgressPercentText = Mathf.RoundToInt(m_ProgressSlider.value * 100).ToString();
            }
        }

        void FixedUpdate()
        {
            // Moves the slider only upward, by 0.02 per fixed step. A full 0 to 1 run takes 50
            // steps, which is one second at Unity's default 0.02 s fixed timestep.
            if (m_ProgressSlider.value < m_ProgressValue)
            {
                m_ProgressSlider.value += (0.02f);
                ProgressPercentText = Mathf.RoundToInt(m_ProgressSlider.value * 100).ToString();
            }


        }

        public string ProgressPercentText
        {
            get { return m_ProgressPercentText.text; }
            set { m_ProgressPercentText.text = string.Format("{0}%", value); }
        }

        public string ProgressLabel
        {
            get { return m_ProgressLabelText.text; }
            set { m_ProgressLabelText.text = value; }
        }
        #endregion // PublicProperties

        #region PublicMethods
        public void StopLoadingAnimation(bool bResetSliderToZero = false, bool bResetSliderToFull = true)
        {
            // Raising the flag makes the next continue check in StartLoadingAnimation return
            // false.
            m_bAbortLoading = true;

            if (bResetSliderToZero)
            {
                Progress = 0;
                ProgressPercentText = "0";
            }
            // Both flags can apply. With (true, true), the bar is set to 0 and then to 1, so it
            // ends full.
            if (bResetSliderToFull)
            {
                Progress = 1;
                ProgressPercentText = "100";
            }
        }

        public void StartLoadingAnimation(bool bResetSliderToZero = true)
        {
            m_bAbortLoading = false;
            if (bResetSliderToZero)
            {
                // The slider itself is reset with the target, because FixedUpdate never lowers it.
                Progress = 0f;
            }

            // The last delegate returns false once ProgressAnimated is exactly 1, which is
            // reachable because the setter clamps, or once m_bAbortLoading is set. The percent
            // label is also written here from the raw animated value, alongside FixedUpdate.
            SmoothIncrementer.Do(a_Value =>
            {
                ProgressAnimated = a_Value;
                ProgressPercentText = Mathf.RoundToInt(a_Value * 100).ToString();

            }, 0f, 1f, 5f, () =>
            {
                var cont = ProgressAnimated != 1;
                if (m_bAbortLoading)
                {
                    cont = false;
                }
                return cont;
            });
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

            m_MainPanel.SetActive(true);
            m_TransitionFadeTween.DORestartById("transition-fade");
        }

        /// <summary>
        /// Method to hide UI from hierarchy view, override for handling any post-processing
        /// job after all child components of this object are disabled.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            BackButtonHandler.PopFromBackButtonStack(this);

            // Stops any running increment and fills the bar to 100% before the fade-out starts.
            StopLoadingAnimation(false, true);

            m_TransitionFadeTween.tween.OnRewind(() => { m_MainPanel.SetActive(false); });
            m_TransitionFadeTween.DOPlayBackwardsById("transition-fade");
        }
        #endregion // PublicMethods
    }
}
