/*
 * Shows a matchmaking wait screen with one slot per player. Each SearchingPlayerEntry, while
 * searching, runs its own real-time timer that swaps in a random configured avatar eight times a
 * second; StopSearchingAndSetData ends that for one slot and fills in the found player.
 * SearchingPlayers.Show(int) builds the slots from a pooled template, sizes the row, and starts a
 * one-second timer that writes the time elapsed since the call. Hide stops these timers and plays
 * the entry tweens backwards, and both the back button and the close button go through
 * OnCloseButtonClicked.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameConfig;
using InfinityEngine.Localization;
using GaltaRio.Accounts;
using GaltaRio.Networking;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.ToolBox.Network.Entities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class SearchingPlayerEntry : MonoBehaviour
    {
        public string PlayerAvatar { set { m_PlayerAvatar.setImage(value); } }
        public string PlayerName { get { return m_PlayerName.text; } set { m_PlayerName.text = value; } }
        public bool IsSearching { get { return _Searching; } }
        /// <summary>
        /// Turning searching on sets the placeholder name ("..." in local games, otherwise the
        /// localized "searching" text). It also replaces any running avatar timer with a new one,
        /// so at most one runs per entry. Turning it off removes the timer and resets the ID to -1,
        /// which the callback checks so a late tick does nothing.
        /// </summary>
        public bool ShowSearching
        {
            set
            {
                _Searching = value;
                if (value)
                {
                    m_PlayerName.text = Game.Instance.CurrentGameType == Game.GameType.Local ? "..." : ISILocalization.GetValueOf("searching", true);

                    if (_searchingTimerID != -1) TimerManager.Instance.removeTimer(_searchingTimerID);
                    _searchingTimerID = TimerManager.Instance.addTimer(
                        TimerType.PERIODIC, TimerClock.REALTIME, 0.125f, null,
                        (a_ID, a_Object) =>
                        {
                            if (_searchingTimerID == -1) return;
                            // Picks an index between 0 and Count - 1 from the RNG and shows that
                            // configured avatar.
                            PlayerAvatar = Config.Avatars[Helpers.Range(Helpers.getRNG(), 0, Config.Avatars.Count - 1)];
                        });
                }
                else
                {
                    TimerManager.Instance.removeTimer(_searchingTimerID);
                    _searchingTimerID = -1;
                }
            }
        }

        private bool _Searching;

        [SerializeField] private ImageLoadingUI m_PlayerAvatar;
        [SerializeField] private TextMeshProUGUI m_PlayerName;

        /// <summary>
        /// -1 means no avatar timer is running.
        /// </summary>
        private long _searchingTimerID = -1;
    }

    public class SearchingPlayers : UIBase
    {
        [SerializeField] private TextMeshProUGUI m_Title;
        [SerializeField] private HorizontalLayoutGroup m_HorizontalLayoutGroup;
        [SerializeField] private GameObject m_PlayerEntryPrefab;
        [SerializeField] private TextMeshProUGUI m_TimerText;

        [SerializeField] private GameObject m_BlockerImage;
        [SerializeField] private DOTweenAnimation m_BlockerFadeTween;

        [SerializeField] private GameObject m_MainPanel;
        [SerializeField] private DOTweenAnimation m_TransitionScaleTween;

        /// <summary>
        /// Same -1 convention, here for the elapsed-time timer.
        /// </summary>
        private long _timeSinceJoinTimerID = -1;
        /// <summary>
        /// Start point for the elapsed-time text; it is reset each time Show(int) runs.
        /// </summary>
        private DateTime _dateWhenPlayPressed = DateTime.UtcNow;

        public string Title { set { m_Title.text = value; } }

        public Action OnCloseButtonClickedCallback { get; set; }
        /// <summary>
        /// Hides first, then notifies the owner. The back button calls this method too, so both
        /// ways of closing fire the callback.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            Hide();

            if (OnCloseButtonClickedCallback != null) OnCloseButtonClickedCallback();
        }

        private List<SearchingPlayerEntry> m_CurrentPlayers = new List<SearchingPlayerEntry>();
        public List<SearchingPlayerEntry> CurrentPlayers { get { return m_CurrentPlayers; } }

        public void StopAllTimers()
        {
            TimerManager.Instance.removeTimer(_timeSinceJoinTimerID);
            _timeSinceJoinTimerID = -1;
        }

        /// <summary>
        /// Stops the slot's avatar timer before setting the avatar, so a later tick cannot replace
        /// the found player's picture. The index must be below the number of slots created by
        /// Show(int).
        /// </summary>
        public void StopSearchingAndSetData(int a_iIndex, string a_strAvatarURL, string a_strName)
        {
            m_CurrentPlayers[a_iIndex].ShowSearching = false;
            m_CurrentPlayers[a_iIndex].PlayerAvatar = a_strAvatarURL;
            m_CurrentPlayers[a_iIndex].PlayerName = a_strName;
        }

        /// <summary>
        /// The pooled copy is activated and its z aligned to the template's, then it is reparented
        /// with world position kept and its scale reset to one. Setting ShowSearching starts its
        /// avatar timer at once.
        /// </summary>
        private void AddPlayerEntry()
        {
            var player = UnityPooler.GameObjectPool.Get(m_PlayerEntryPrefab);
            player.SetActive(true);
            player.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, m_PlayerEntryPrefab.transform.position.z);
            player.transform.SetParent(m_PlayerEntryPrefab.transform.parent);
            player.transform.localScale = Vector3.one;
            player.transform.SetAsLastSibling();

            var entry = player.GetComponent<SearchingPlayerEntry>();
            entry.ShowSearching = true;
            m_CurrentPlayers.Add(entry);
        }

        /// <summary>
        /// Returns all slots to the pool and empties the list. CurrentPlayers exposes this same
        /// list, so callers see it empty afterwards.
        /// </summary>
        private void ClearPlayerEntries()
        {
            foreach (var entry in m_CurrentPlayers)
            {
                UnityPooler.GameObjectPool.Release(entry.gameObject);
            }
            m_CurrentPlayers.Clear();
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey, false);
        }

        public override bool IsShown { get { return m_MainPanel.activeSelf; } }
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Mimic closing
            OnCloseButtonClicked();
        }

        public override void Show()
        {
            base.Show();
            BackButtonHandler.PushToBackButtonStack(this);

            m_BlockerImage.SetActive(true);
            m_BlockerFadeTween.DORestartById("blocker-fade");

            m_MainPanel.SetActive(true);
            m_TransitionScaleTween.DORestartById("transition-scale");
        }

        /// <summary>
        /// With two players the layout stops controlling widths and the template gets a fixed
        /// width; any other count lets the layout stretch the slots to fill the row. The forced
        /// rebuild applies the new sizes immediately instead of waiting for the next layout pass.
        /// </summary>
        public void Show(int a_iNumberOfPlayers)
        {
            if (a_iNumberOfPlayers == 2)
            {
                m_HorizontalLayoutGroup.childControlWidth = false;
                m_HorizontalLayoutGroup.childForceExpandWidth = false;
                m_PlayerEntryPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(201.48f, m_PlayerEntryPrefab.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                m_HorizontalLayoutGroup.childControlWidth = true;
                m_HorizontalLayoutGroup.childForceExpandWidth = true;
            }

            ClearPlayerEntries();
            for (int i = 0; i < a_iNumberOfPlayers; ++i)
            {
                AddPlayerEntry();
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_PlayerEntryPrefab.transform.parent.GetComponent<RectTransform>());

            _dateWhenPlayPressed = DateTime.UtcNow;
            // The elapsed text is refreshed once a second in real time, measured from the UTC
            // moment recorded just above.
            _timeSinceJoinTimerID = TimerManager.Instance.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, 1.0f, null,
                (a_lID, a_Object) =>
                {
                    if (_timeSinceJoinTimerID == -1) return;
                    m_TimerText.text = MiscUtility.getTimeSince(_dateWhenPlayPressed);
                });

            Show();
        }

        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);

            // Stops the elapsed timer and every slot's avatar timer at once. The timer text is
            // reset to "00:00" only after the scale tween has rewound, so it stays readable during
            // the closing animation.
            StopAllTimers();
            foreach (var entry in m_CurrentPlayers)
            {
                entry.ShowSearching = false;
            }

            m_BlockerFadeTween.tween.OnRewind(() => m_BlockerImage.SetActive(false));
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");

            m_TransitionScaleTween.tween.OnRewind(() =>
            {
                m_MainPanel.SetActive(false);
                m_TimerText.text = "00:00";
            });
            m_TransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }
    }
}
