/*
 * Drives a profile dialog: setters push avatar, medal, name, country and level data into scene
 * widgets, and UI events are passed to optional callbacks that the owner sets. Three lists
 * (country, profile and avatar entries) are built from scene templates through the shared
 * GameObjectPool, which Awake pre-fills before any Add call, and each clear method releases its
 * entries back to the pool. The main panel and the avatar and country sub-panels open by
 * restarting a "transition-scale" tween. They close by playing that tween backwards, with a rewind
 * callback deactivating the panel once the tween is back at its start. Show and Hide also push and
 * pop the dialog on the back-button stack.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameConfig;
using InfinityEngine.Localization;
using GaltaRio.Accounts;
using GaltaRio.Networking;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Tracking;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Network.Entities;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class PlayerProfileUI : UIBase
    {
        // The default capacities to pre-allocated for certain UI entity pool.
        // This means GameObjectPool will prepare a certain number of items ready for usage with no GC allocation.
        // This should result smoother and faster UI spawning when in use compared to instantiating every time on the fly.
        // Set them to something reasonable to avoid memory bloat.
        private const int PROFILE_ENTRY_LIST_DEFAULT_SIZE = 10; // Cache entries for potential profile list using this UI
        private const int COUNTRY_ENTRY_LIST_DEFAULT_SIZE = 25; // Cache entries for Country select/list using this UI
        private const int AVATAR_ENTRY_LIST_DEFAULT_SIZE = 12; // Cache entries for Avatar Select using this UI

        /// <summary>
        /// Entries currently taken from the pool for the country list; ClearCountryEntries releases
        /// exactly these and then empties the list.
        /// </summary>
        private List<CountryEntry> _CountryEntryList = new List<CountryEntry>();
        /// <summary>
        /// Entries taken from the pool for the profile list. AddProfileEntry hands each one to the
        /// caller, but this list keeps track of it so ClearProfileEntries can return it to the
        /// pool.
        /// </summary>
        private List<ProfileEntry> _ProfileEntryList = new List<ProfileEntry>();

        [SerializeField] private ImageLoadingUI _Avatar;
        [SerializeField] private Button _ChangeAvatarButton;

        [SerializeField] private SkeletonGraphic _medalSkeletonGraphic;

        [SerializeField] private TMP_InputField _playerName;
        [SerializeField] private GameObject m_EditNameButton;

        [SerializeField] private Image _playerCountry;
        [SerializeField] private TextMeshProUGUI _playerCountryText;

        [SerializeField] private CountryEntry _CountryEntryPrefab;

        [SerializeField] private GameObject m_CountrySelectParentPanel;
        [SerializeField] private DOTweenAnimation m_CountrySelectTransitionScaleTween;

        [SerializeField] private GameObject m_XPBoosterPanel;
        [SerializeField] private TextMeshProUGUI _playerLevelText;
        [SerializeField] private TextMeshProUGUI _playerLevelSliderText;
        [SerializeField] private ImageLoadingUI _playerLevelXPBonus;
        [SerializeField] private Slider _playerLevelSlider;

        [SerializeField] private ProfileEntry _ProfileEntryPrefab;

        [SerializeField] private GameObject m_AvatarEntryPrefab;
        [SerializeField] private Transform m_AvatarEntryParent;
        [SerializeField] private GameObject m_AvatarSelectParentPanel;
        [SerializeField] private DOTweenAnimation m_AvatarSelectTransitionScaleTween;
        /// <summary>
        /// Avatar entries taken from the pool by AddAvatarEntry and returned by ClearAvatarEntries.
        /// </summary>
        private List<AvatarEntry> m_AvatarList = new List<AvatarEntry>();

        [SerializeField] private GameObject m_MainPanel;
        [SerializeField] private DOTweenAnimation m_TransitionTween;
        [SerializeField] private GameObject m_BlockerImage;
        [SerializeField] private DOTweenAnimation m_BlockerFadeTween;

        public string AvatarURL { set { _Avatar.setImage(value); } }
        public bool EnableChangeAvatar { set { _ChangeAvatarButton.enabled = value; } }

        /// <summary>
        /// Assigning an asset re-initializes the graphic with overwrite, so the new asset replaces
        /// the old state. It then loops the animation named "animation" on track 1.
        /// </summary>
        public SkeletonDataAsset Medal
        {
            set
            {
                _medalSkeletonGraphic.skeletonDataAsset = value;
                _medalSkeletonGraphic.Initialize(true);

                _medalSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
            }
        }

        public Action OnClickMedalCallback { get; set; }
        public void OnClickMedal()
        {
            if (OnClickMedalCallback != null) OnClickMedalCallback();
        }

        //--- NAME
        public string Name { set { _playerName.text = value == null ? " " : value; } }

        /// <summary>
        /// Locks or unlocks the name field and shows or hides its edit button together, so the two
        /// always match.
        /// </summary>
        public bool EnableEditName
        {
            set
            {
                _playerName.interactable = value;
                m_EditNameButton.SetActive(value);
            }
        }

        public Action<string> OnNameEditedCallback { get; set; }
        /// <summary>
        /// Passes the field's text as it is at call time; an empty entry is passed unchanged.
        /// </summary>
        public void OnNameEdited()
        {
            if (OnNameEditedCallback != null) OnNameEditedCallback(_playerName.text);
        }

        //--- COUNTRY
        public Sprite CountryFlag { set { _playerCountry.overrideSprite = value; } }
        public string CountryName { set { _playerCountryText.text = value; } }

        public Action<string> OnCountryEditedCallback { get; set; }

        /// <summary>
        /// Reports the text of the label passed in, so the caller receives the country name exactly
        /// as that entry displays it.
        /// </summary>
        public void OnCountryEdited(TextMeshProUGUI a_CountryText)
        {
            if (OnCountryEditedCallback != null) OnCountryEditedCallback(a_CountryText.text);
        }

        /// <summary>
        /// Each entry is hidden before release so a pooled object does not stay visible under the
        /// list. The list is emptied afterwards, so a second call does nothing.
        /// </summary>
        public void ClearCountryEntries()
        {
            foreach (var entry in _CountryEntryList)
            {
                entry.Hide();
                UnityPooler.GameObjectPool.Release(entry.gameObject);
            }
            _CountryEntryList.Clear();
        }

        /// <summary>
        /// Places a pooled copy under the template's own parent with its local values kept
        /// (SetParent with false), appended last so entries appear in call order. Show runs before
        /// SetData.
        /// </summary>
        public void AddCountryEntry(string a_strFlagURL, string a_strName, bool a_bSelected)
        {
            var item = UnityPooler.GameObjectPool.Get(_CountryEntryPrefab.gameObject);
            item.transform.SetParent(_CountryEntryPrefab.transform.parent, false);
            item.transform.SetAsLastSibling();
            var entry = item.GetComponent<CountryEntry>();
            entry.Show();
            entry.SetData(a_strFlagURL, a_strName, a_bSelected);
            _CountryEntryList.Add(entry);
        }

        /// <summary>
        /// The panel is activated before the tween restarts so the opening scale animation plays on
        /// a visible object.
        /// </summary>
        public void ShowCountrySelectScreen()
        {
            m_CountrySelectParentPanel.SetActive(true);
            m_CountrySelectTransitionScaleTween.DORestartById("transition-scale");
        }

        /// <summary>
        /// The rewind callback is set before playing backwards, so the panel is deactivated only
        /// when the closing animation reaches its start, not at once.
        /// </summary>
        public void HideCountrySelectScreen()
        {
            m_CountrySelectTransitionScaleTween.tween.OnRewind(() => m_CountrySelectParentPanel.SetActive(false));
            m_CountrySelectTransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }

        //--- Level
        public bool ShowLevelPlanel { set { m_XPBoosterPanel.SetActive(value); } }
        public string LevelText { set { _playerLevelText.text = value; } }
        public string LevelSliderText { set { _playerLevelSliderText.text = value; } }
        /// <summary>
        /// A null or empty URL hides the bonus image; setImage is still called with that value.
        /// </summary>
        public string XPBonusImageURL
        {
            set
            {
                _playerLevelXPBonus.gameObject.SetActive(!string.IsNullOrEmpty(value));
                _playerLevelXPBonus.setImage(value);
            }
        }
        public float LevelSlider { set { _playerLevelSlider.value = value; } }

        //--- PROFILE LIST
        public void ClearProfileEntries()
        {
            foreach (var entry in _ProfileEntryList)
            {
                entry.Hide();
                UnityPooler.GameObjectPool.Release(entry.gameObject);
            }
            _ProfileEntryList.Clear();
        }

        /// <summary>
        /// Returns the entry so the caller can fill it in; no data is set here, unlike
        /// AddCountryEntry.
        /// </summary>
        public ProfileEntry AddProfileEntry()
        {
            var item = UnityPooler.GameObjectPool.Get(_ProfileEntryPrefab.gameObject);
            item.transform.SetParent(_ProfileEntryPrefab.transform.parent, false);
            item.transform.SetAsLastSibling();
            var entry = item.GetComponent<ProfileEntry>();
            entry.Show();
            _ProfileEntryList.Add(entry);
            return entry;
        }

        //--- CLOSE
        public Action OnClickCloseCallback { get; set; }
        public void OnClickClose()
        {
            if (OnClickCloseCallback != null) OnClickCloseCallback();
        }

        /// <summary>
        /// Pre-fills the pool for each template so later Get calls reuse objects, then hides the
        /// templates themselves. The templates stay in the scene because their parents serve as the
        /// list containers. The blocker starts inactive until Show.
        /// </summary>
        private void Awake()
        {
            m_BlockerImage.gameObject.SetActive(false);

            UnityPooler.GameObjectPool.PopulatePool(_ProfileEntryPrefab.gameObject, PROFILE_ENTRY_LIST_DEFAULT_SIZE);
            _ProfileEntryPrefab.Hide();

            UnityPooler.GameObjectPool.PopulatePool(_CountryEntryPrefab.gameObject, COUNTRY_ENTRY_LIST_DEFAULT_SIZE);
            _CountryEntryPrefab.Hide();

            UnityPooler.GameObjectPool.PopulatePool(m_AvatarEntryPrefab, AVATAR_ENTRY_LIST_DEFAULT_SIZE);
            m_AvatarEntryPrefab.SetActive(false);
        }

        /// <summary>
        /// Returns every avatar entry to the pool and empties the list.
        /// </summary>
        private void ClearAvatarEntries()
        {
            foreach (var entry in m_AvatarList)
            {
                UnityPooler.GameObjectPool.Release(entry.gameObject);
            }
            m_AvatarList.Clear();
        }

        /// <summary>
        /// This SetParent keeps world position, so z is first aligned to the template's z. The
        /// local scale is reset to one after reparenting to undo any scale the parent change
        /// introduced.
        /// </summary>
        private void AddAvatarEntry(string a_strAvatarURL, bool a_bIsSelected)
        {
            var avatar = UnityPooler.GameObjectPool.Get(m_AvatarEntryPrefab);
            avatar.transform.position = new Vector3(avatar.transform.position.x, avatar.transform.position.y, m_AvatarEntryPrefab.transform.position.z);
            avatar.transform.SetParent(m_AvatarEntryParent);
            avatar.transform.localScale = Vector3.one;
            avatar.transform.SetAsLastSibling();

            var entry = avatar.GetComponent<AvatarEntry>();
            entry.SetData(a_strAvatarURL, a_bIsSelected);
            m_AvatarList.Add(entry);
        }

        /// <summary>
        /// Rebuilds the list from scratch: the player's original avatar comes first, then every
        /// configured avatar in order. An entry is marked selected when its URL equals the current
        /// avatar string exactly. Example: if the current avatar equals Config.Avatars[2], the
        /// fourth entry on screen is selected; the original entry is also selected if its string is
        /// the same.
        /// </summary>
        public void SetupAvatarSelectScreen()
        {
            string originalAvatar = AccountManager.LocalPlayer.AvatarOriginal;
            string currentAvatar = AccountManager.LocalPlayer.Avatar;

            ClearAvatarEntries();
            AddAvatarEntry(originalAvatar, String.Equals(originalAvatar, currentAvatar));

            foreach (var avatar in Config.Avatars)
            {
                AddAvatarEntry(avatar, String.Equals(currentAvatar, avatar));
            }
        }

        /// <summary>
        /// Entries are built before the panel opens, so it shows the current selection from the
        /// first frame.
        /// </summary>
        public void OnClickAvatarChange()
        {
            SetupAvatarSelectScreen();
            ShowAvatarSelectScreen();
        }

        public Action<string> OnAvatarChangedCallback { get; set; }
        /// <summary>
        /// Only reports the chosen URL; this method neither applies the avatar nor closes the
        /// picker.
        /// </summary>
        public void OnAvatarChanged(AvatarEntry a_Entry)
        {
            if (OnAvatarChangedCallback != null) OnAvatarChangedCallback(a_Entry.AvatarURL);
        }

        public void ShowAvatarSelectScreen()
        {
            m_AvatarSelectParentPanel.SetActive(true);
            m_AvatarSelectTransitionScaleTween.DORestartById("transition-scale");
        }

        public void HideAvatarSelectScreen()
        {
            m_AvatarSelectTransitionScaleTween.tween.OnRewind(() => m_AvatarSelectParentPanel.SetActive(false));
            m_AvatarSelectTransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey, false);
        }

        /// <summary>
        /// Visibility follows the main panel, which stays active until the closing tween has
        /// rewound, so IsShown is still true during the hide animation.
        /// </summary>
        public override bool IsShown { get { return m_MainPanel.activeSelf; } }
        /// <summary>
        /// The main panel and blocker are activated before their tweens restart, after the dialog
        /// is pushed onto the back-button stack.
        /// </summary>
        public override void Show()
        {
            base.Show();
            BackButtonHandler.PushToBackButtonStack(this);

            m_MainPanel.SetActive(true);
            m_TransitionTween.DORestartById("transition-scale");

            m_BlockerImage.gameObject.SetActive(true);
            m_BlockerFadeTween.DORestartById("blocker-fade");
        }

        /// <summary>
        /// With the avatar picker open, back closes only that picker and keeps the dialog up;
        /// otherwise the whole dialog hides. The country panel is not checked here.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            if (m_AvatarSelectParentPanel.activeSelf)
            {
                HideAvatarSelectScreen();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// The back-button pop happens at once, while the panels are deactivated later by rewind
        /// callbacks as each backward tween finishes.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);

            m_TransitionTween.tween.OnRewind(() => m_MainPanel.SetActive(false));
            m_TransitionTween.DOPlayBackwardsById("transition-scale");

            m_BlockerFadeTween.tween.OnRewind(() => m_BlockerImage.SetActive(false));
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
        }
    }
}
