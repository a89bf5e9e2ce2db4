using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Core;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.UIElements;
using GaltaRio.ToolBox.Common.Extensions;
using GaltaRio.ToolBox.Accounts;
using DG.Tweening;
using Rei;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// Friends popup for sending invites. Rows are added one at a time by the caller, and search
    /// only toggles row visibility.
    /// </summary>
    public class InGameFriends : UIBase 
    {
        #region SerilizedFields
        [SerializeField]
        private TMP_InputField m_SearchInputField;
        [SerializeField]
        private GameObject m_FriendEntriesPanel;
        [SerializeField]
        private TextMeshProUGUI m_NoFriendsText;
        [SerializeField]
        private GameObject m_FriendItemPrefab;
        [SerializeField]
        private GameObject m_FriendItemParent;
        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionTween;
        [SerializeField]
        private GameObject m_BlockerBG;
        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween;
        #endregion // SerilizedFields

        #region PrivateFields
        private List<FriendItemUI> m_currentFriendItems = new List<FriendItemUI>();
        #endregion // PrivateFields

        #region PublicProperties
        public string NoFriendsText
        {
            set { m_NoFriendsText.text = value; }
        }
        #endregion // PublicProperties

        #region PublicMethods
        public void OnSearchFriends()
        {
            foreach(FriendItemUI item in m_currentFriendItems)
            {
                // Case-insensitive substring filter. An empty query shows every row again, and
                // rows are hidden rather than released so they stay in the list.
                item.gameObject.SetActive(string.IsNullOrEmpty(m_SearchInputField.text) ? true : item.Name.Contains(m_SearchInputField.text, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void ShowNoFriends()
        {
            // Writes through the UIController's FriendsScreen instance rather than this one. It
            // only reaches this object's label if that is the same instance.
            UIController.Instance.FriendsScreen.NoFriendsText = InfinityEngine.Localization.ISILocalization.GetValueOf("no_friends");
            m_NoFriendsText.gameObject.SetActive(true);
            m_FriendEntriesPanel.SetActive(false);
        }

        public void AddFriendItem(string a_strFriendId)
        {
            // Only IDs present in the local player's friend list get a row. Unknown IDs are logged
            // and skipped, and nothing checks for an ID added twice.
            Player pFriend = AccountManager.LocalPlayer.Friends.Find(x => string.Equals(x.Id, a_strFriendId));
            if (pFriend != null)
            {
                // The first successful add swaps the empty-state text for the list.
                m_NoFriendsText.gameObject.SetActive(false);
                m_FriendEntriesPanel.SetActive(true);

                GameObject go = UnityPooler.GameObjectPool.Get(m_FriendItemPrefab);

                
                    go.SetActive(true);
                
                    // Reset the pooled transform, keeping the prefab's z on the canvas plane.
                    go.transform.position =  new Vector3(go.transform.position.x, go.transform.position.y, m_FriendItemPrefab.transform.position.z);
                    go.transform.SetParent(m_FriendItemParent.transform);
                    go.transform.localScale = Vector3.one;

                    var entry = go.GetComponent<FriendItemUI>();
                    entry.AvatarURL = pFriend.Avatar;

                    entry.Name = pFriend.Nickname;
                    entry.Status = string.Empty;
                    entry.PlayerID = pFriend.Id;

                
                m_currentFriendItems.Add(entry);
                
            }
            else
            {
                Logger.Log.Warning("FriendsScreenUI : AddFriendItem : Friend with PlayerID =>  {0} not found in friend's list", a_strFriendId);
            }
        }

        /// <summary>
        /// Method to remove any previous friend items
        /// </summary>
        public void ClearFriendEntries()
        {
            foreach(FriendItemUI item in m_currentFriendItems)
            {
                UnityPooler.GameObjectPool.Release(item.gameObject);
            }
            // After clearing, the empty-state text is not restored here. The caller must call
            // ShowNoFriends if that is needed.
            m_currentFriendItems.Clear();
        }

        void Awake()
        {
            UnityPooler.GameObjectPool.PopulatePool(m_FriendItemPrefab, 10);
            m_FriendItemPrefab.SetActive(false);
        }

        /// <summary>
        /// Action callback for when the player clicks on 'invite' button against one
        /// of the friends
        /// </summary>
        public Action<string> OnInviteButtonClickedCallback { get; set; }
        public void OnInviteButtonClicked(FriendItemUI a_FriendEntry)
        {
            if (OnInviteButtonClickedCallback != null)
            {
                OnInviteButtonClickedCallback(a_FriendEntry.PlayerID);
            }
        }

        /// <summary>
        /// Action callback for when the player has clicked on the player's avatar
        /// entry against one of the friends
        /// </summary>
        public Action<bool, string> OnFriendAvatarClickedCallback { get; set; }
        public void OnFriendAvatarClicked(FriendItemUI a_item)
        {
            if (OnFriendAvatarClickedCallback != null)
            {
                // The first argument is always false from this screen.
                OnFriendAvatarClickedCallback(false, a_item.PlayerID);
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

            BackButtonHandler.PushToBackButtonStack(this);

            m_BlockerBG.SetActive(true);
            m_MainPanel.SetActive(true);
            
            m_BlockerFadeTween.DORestartById("blocker-fade");
            m_TransitionTween.DORestartById("transition-scale");
            // The search query is cleared on show. The rows are not re-filtered here, so rows
            // hidden by an earlier search stay hidden until OnSearchFriends runs.
            m_SearchInputField.text = string.Empty;
        }

        /// <summary>
        /// Method to handle what happen to UI when user presses the back button. Can be overridden to
        /// handle any tweens to hide UI and then disabling it in the hierarchy view
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            Hide();
        }

        /// <summary>
        /// Method to hide UI from hierarchy view, override for handling any post-processing
        /// job after all child components of this object are disabled.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            BackButtonHandler.PopFromBackButtonStack(this);

            
            m_BlockerFadeTween.tween.OnRewind(() => { m_BlockerBG.SetActive(false); });
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
            m_TransitionTween.tween.OnRewind(() => { m_MainPanel.SetActive(false); });
            m_TransitionTween.DOPlayBackwardsById("transition-scale");


        }
        #endregion // PublicProperties

    }
}
