using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.UIElements;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Resource;
using InfinityEngine.Localization;
using DG.Tweening;
using Rei;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// Login screen offering guest or social sign-in, with a bonus notice that is filled from game
    /// config on every show.
    /// </summary>
    public class LoginScreenUI : UIBase 
    {
        #region SerializedFields
        [SerializeField]
        private ImageLoadingUI m_BGImage;

        [SerializeField]
        private TextMeshProUGUI m_VersionText;

        [SerializeField]
        private TextMeshProUGUI m_FBBonusText;
        [SerializeField]
        private TextMeshProUGUI m_GuestButtonText;

        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionTween;
        #endregion

        #region PublicProperties
        public string BGImage
        {
            set { m_BGImage.setImage(value); }
        }

        public string Version
        {
            // Localized "version" template with the value formatted into it.
            set { m_VersionText.text = ISILocalization.GetFormatedValueOf("version", value); }
        }

        public long FBBonus
        {
            // The bonus is digit-grouped before formatting, for example 5000 becomes "5,000" if
            // DigitGroup3 groups by thousands.
            set { m_FBBonusText.text = ISILocalization.GetFormatedValueOf("fb_bonus", MiscUtility.DigitGroup3(value.ToString())); }
        }

        public string GuestButtonText 
        {
            get { return m_GuestButtonText.text; }
            set{ m_GuestButtonText.text = value; } 
        }
        #endregion // PublicProperties

        #region PublicMethods

        /// <summary>
        /// Action callback for when the player clicks on the Login as guest button
        /// </summary>
        public Action OnClickGuestLoginCallback { get; set; }
        public void OnClickGuestLogin()
        {
            if (OnClickGuestLoginCallback != null)
            {
                OnClickGuestLoginCallback();
            }
        }

        /// <summary>
        /// Action callback for when the player clicks on the FB login button
        /// </summary>
        public Action OnClickFacebookLoginCallback { get; set; }
        public void OnClickFacebookLogin()
        {
            if (OnClickFacebookLoginCallback != null)
            {
                OnClickFacebookLoginCallback();
            }
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }
        #endregion // PublicMethods
        
        #region PublicProperties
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

            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestartById("transition-fade");

            // The guest button label and the bonus are re-applied on every show, so any changes
            // made to them while the screen was hidden are overwritten.
            GuestButtonText = ISILocalization.GetValueOf("google_play");
            FBBonus = GameConfig.Config.Generals.FBLoginBonus;
        }

        /// <summary>
        /// Method to hide UI from hierarchy view, override for handling any post-processing
        /// job after all child components of this object are disabled.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            m_TransitionTween.tween.OnRewind(() => { m_MainPanel.SetActive(false); });
            m_TransitionTween.DOPlayBackwardsById("transition-fade");
        }
        #endregion // PublicProperties
    }
}
