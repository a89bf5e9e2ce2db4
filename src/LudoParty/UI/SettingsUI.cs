/*
 * Runs the settings panel. Most buttons only forward their click to an Action callback that
 * another object assigns, and nothing happens when that callback is unset. The sound, notification
 * and vibration toggles write directly into Game.Instance.SettingsData and save it. Show pushes
 * the panel onto the back-button stack, activates it, replays its transition and copies the stored
 * settings into the toggles. Hide and the back button pop it and play the transition backwards,
 * deactivating the panel only when the rewind finishes, while a language-change subscription keeps
 * the Facebook label localized.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;

using InfinityEngine.Localization;

using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
    public class SettingsUI : UIBase
    {
        [SerializeField]
        private ImageLoadingUI m_BGImage;
        /// <summary>
        /// These write-only setters pass the value straight to the serialized element; the URL
        /// string reaches ImageLoadingUI.setImage unchanged.
        /// </summary>
        public string BGImage
        {
            set
            {
                m_BGImage.setImage (value);
            }
        }

        [SerializeField]
        private TextMeshProUGUI _languageText;
        public string LanguageText
        {
            set
            {
                _languageText.text = value;
            }
        }

        [SerializeField]
        private ImageLoadingUI _languageFlag;
        public string LanguageFlagURL
        {
            set
            {
                _languageFlag.setImage (value);
            }
        }

        [SerializeField]
        private Button _previousLanguage;
        public Button PreviousLanguage
        {
            get
            {
                return _previousLanguage;
            }
        }

        public Action OnClickPreviousLanguageCallback
        {
            get; set;
        }

        /// <summary>
        /// The callback is looked up at click time, so reassigning it while the panel is open takes
        /// effect on the next click, and a null callback makes the click do nothing.
        /// </summary>
        public void OnClickPreviousLanguage ()
        {
            if (OnClickPreviousLanguageCallback != null)
            {
                OnClickPreviousLanguageCallback ();
            }
        }

        [SerializeField]
        private Button _nextLanguage;
        public Button NextLanguage
        {
            get
            {
                return _nextLanguage;
            }
        }

        public Action OnClickNextLanguageCallback
        {
            get; set;
        }

        public void OnClickNextLanguage ()
        {
            if (OnClickNextLanguageCallback != null)
            {
                OnClickNextLanguageCallback ();
            }
        }

        [SerializeField]
        private Toggle m_SoundToggle;
        /// <summary>
        /// Saves the new value before changing the music. When sounds are on, the track is chosen
        /// by Game.Instance.IsInLobby; when they are off, the background music is stopped.
        /// </summary>
        public void OnClickSound ()
        {
            Game.Instance.SettingsData.Sounds = m_SoundToggle.isOn;
            Game.Instance.SaveSettings ();

            if (Game.Instance.SettingsData.Sounds)
            {
                if (Game.Instance.IsInLobby)
                {
                    SingletonBehaviour<BGMusic>.Instance.PlayLobbyBGMusic ();
                }
                else
                {
                    SingletonBehaviour<BGMusic>.Instance.PlayInGameBGMusic ();
                }
            }
            else
            {
                SingletonBehaviour<BGMusic>.Instance.StopBGMusic ();
            }
        }

        [SerializeField]
        private Toggle m_NotificationsToggle;
        public void OnClickNotification ()
        {
            Game.Instance.SettingsData.Notifications = m_NotificationsToggle.isOn;
            // Switches the OneSignal subscription to match the toggle before the setting is saved.
            OneSignal.SetSubscription (Game.Instance.SettingsData.Notifications);

            Game.Instance.SaveSettings ();
        }

        [SerializeField]
        private Toggle m_VibrationToggle;
        public void OnClickVibration ()
        {
            Game.Instance.SettingsData.Vibration = m_VibrationToggle.isOn;
            Game.Instance.SaveSettings ();

            // Vibrate is called only after the new value has been stored and saved.
            Game.Instance.Vibrate ();
        }

        [SerializeField]
        private TextMeshProUGUI _facebookButtonText;

        public Action OnClickFacebookCallback
        {
            get; set;
        }

        public void OnClickFacebook ()
        {
            if (OnClickFacebookCallback != null)
            {
                OnClickFacebookCallback ();
            }
        }

        public Action OnClickShareCallback
        {
            get; set;
        }

        public void OnClickShare ()
        {
            if (OnClickShareCallback != null)
            {
                OnClickShareCallback ();
            }
        }

        public Action OnClickRateCallback
        {
            get; set;
        }

        public void OnClickRate ()
        {
            if (OnClickRateCallback != null)
            {
                OnClickRateCallback ();
            }
        }

        public Action OnClickLikeUsCallback
        {
            get; set;
        }

        public void OnClickLikeUs ()
        {
            if (OnClickLikeUsCallback != null)
            {
                OnClickLikeUsCallback ();
            }
        }

        public Action OnClickPrivacyPolicyCallback
        {
            get; set;
        }

        public void OnClickPrivacyPolicy ()
        {
            if (OnClickPrivacyPolicyCallback != null)
            {
                OnClickPrivacyPolicyCallback ();
            }
        }

        public Action OnClickCloseCallback
        {
            get; set;
        }

        public void OnClickClose ()
        {
            if (OnClickCloseCallback != null)
            {
                OnClickCloseCallback ();
            }
        }

        private void Start ()
        {
            // The subscription is added in Start and removed in OnDestroy.
            ISILocalization.onLanguageChanged += _OnLanguageChanged;
        }

        private void OnDestroy ()
        {
            ISILocalization.onLanguageChanged -= _OnLanguageChanged;
        }

        private void _OnLanguageChanged ()
        {
            UpdateFacebookButtonText ();
        }

        public void UpdateFacebookButtonText ()
        {
            // Uses the "fb_logout" key when the local player's account type is FACEBOOK and
            // "fb_login" otherwise, then shows that key's text in the current language. This runs
            // on every language change and whenever it is called from outside.
            _facebookButtonText.text = ISILocalization.GetValueOf ((AccountManager.LocalPlayer.AccountType == AccountType.FACEBOOK) ? "fb_logout" : "fb_login");
        }

        public void PlaySound (string a_strKey)
        {
            Game.Instance.PlaySound (a_strKey);
        }

        public override bool IsShown
        {
            get
            {
                // Reads the panel's active state, which stays true while the closing tween plays
                // and becomes false only once the tween has fully rewound.
                return m_MainPanel.activeSelf;
            }
        } 

        [SerializeField]
        private GameObject m_MainPanel;

        [SerializeField]
        private DOTweenAnimation m_TransitionTween;

        public override void Show ()
        {
            base.Show ();
            BackButtonHandler.PushToBackButtonStack (this);
            m_MainPanel.SetActive (true);
            // Restarts the transition from its start rather than its current position, because
            // fromHere is false.
            m_TransitionTween.DORestart (false);

            m_SoundToggle.isOn = Game.Instance.SettingsData.Sounds;
            m_VibrationToggle.isOn = Game.Instance.SettingsData.Vibration;
            m_NotificationsToggle.isOn = Game.Instance.SettingsData.Notifications;
        }

        public override void OnBackButtonPressed ()
        {
            base.OnBackButtonPressed ();
            // Hide pops this panel from the back-button stack, which keeps it paired with the push
            // in Show.
            Hide ();
        }

        public override void Hide ()
        {
            base.Hide ();
            BackButtonHandler.PopFromBackButtonStack (this);
            // Sets the tween's rewind callback before playing backwards, so the panel is
            // deactivated only when the closing animation reaches its start.
            m_TransitionTween.tween.OnRewind (() => m_MainPanel.SetActive (false));
            m_TransitionTween.DOPlayBackwards ();
        }
    }
}
