/*
 * Drives the friends panel. It fills a list with pooled FriendItemUI rows built from the local
 * player's friend records and filters those rows by the search text. Button clicks are forwarded
 * to callbacks that outside code assigns. Rows are taken from UnityPooler.GameObjectPool in
 * AddFriendItem and tracked in m_currentFriendItems, so ClearFriendEntries can hand them back;
 * Awake seeds the pool. Show picks the online or offline panel from the account type and pushes
 * itself on the back-button stack. Hide pops it and plays the open tweens backwards, deactivating
 * the blocker and panel only when those tweens rewind.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Extensions;
using ToolBox_Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using LoggerType = GaltaRio.ToolBox.Common.Utilities.LogType;
using TMPro;
using DG.Tweening;

namespace GaltaRio.LudoParty.UI
{
	public class FriendsScreenUI : UIBase
	{
#pragma warning disable 0649

		[SerializeField] private GameObject m_PanelOffline;
		[SerializeField] private GameObject m_PanelOnline;
		[SerializeField] private TMP_InputField m_SearchInputField;
		[SerializeField] private GameObject m_FriendEntriesPanel;
		[SerializeField] private TextMeshProUGUI m_NoFriendsText;
		[SerializeField] private GameObject m_AddButton;
		[SerializeField] private GameObject m_InviteFriendButton;

		[SerializeField] private GameObject m_FriendItemPrefab;
		[SerializeField] private GameObject m_FriendItemParent;

		[SerializeField] private GameObject m_MainPanel;
		[SerializeField] private DOTweenAnimation m_TransitionTween;
		[SerializeField] private GameObject m_BlockerBG;
		[SerializeField] private DOTweenAnimation m_BlockerFadeTween;
		/// <summary>
		/// Rows now on screen; this list is the only record of which pooled objects
		/// ClearFriendEntries must release.
		/// </summary>
		private List<FriendItemUI> m_currentFriendItems = new List<FriendItemUI>();
		public string NoFriendsText
		{
			set
			{
				m_NoFriendsText.text = value;
			}
		}

		public void OnSearchFriends()
		{
			foreach (FriendItemUI friendEntry in m_currentFriendItems)
			{
				// An empty search shows every row; otherwise a row stays visible only if its name
				// contains the text ignoring case, e.g. "an" keeps both "Dan" and "ANNA".
				friendEntry.gameObject.SetActive(string.IsNullOrEmpty(m_SearchInputField.text) ? true : friendEntry.Name.Contains(m_SearchInputField.text, StringComparison.OrdinalIgnoreCase));
			}
		}

		public void ShowNoFriends()
		{
			// Sets the text through the UIController singleton's FriendsScreen reference rather
			// than through this instance, using the localized "no_friends" value.
			SingletonBehaviour<UIController>.Instance.FriendsScreen.NoFriendsText = InfinityEngine.Localization.ISILocalization.GetValueOf("no_friends", true);
			m_NoFriendsText.gameObject.SetActive(true);
			m_FriendEntriesPanel.SetActive(false);
			ShowAddButton = false;
			ShowInviteFriendButton = true;
		}

		public bool ShowAddButton
		{
			set
			{
				m_AddButton.SetActive(value);
			}
		}

		public bool ShowInviteFriendButton
		{
			set
			{
				m_InviteFriendButton.SetActive(value);
			}
		}

		public void AddFriendItem(string a_strFriendId)
		{
			// Exact, case-sensitive id match against the local player's Friends list; if nothing
			// matches, no row is created and only a warning is logged.
			Player friend = AccountManager.LocalPlayer.Friends.Find(x => string.Equals(x.Id, a_strFriendId));
			if (friend != null)
			{
				ShowAddButton = true;
				ShowInviteFriendButton = false;
				m_NoFriendsText.gameObject.SetActive(false);
				m_FriendEntriesPanel.SetActive(true);

				// Pooled objects can come back inactive (the template is deactivated in Awake), so
				// each one is switched on after it is taken.
				var friendItem = UnityPooler.GameObjectPool.Get(m_FriendItemPrefab);
				friendItem.SetActive(true);

				// Keeps the pooled object's current x and y but takes its z from the template.
				friendItem.transform.position = new Vector3(friendItem.transform.position.x, friendItem.transform.position.y, m_FriendItemPrefab.transform.position.z);
				friendItem.transform.SetParent(m_FriendItemParent.transform);
				// SetParent keeps the world transform, which can leave a non-unit local scale
				// under the new parent; resetting it makes every row the template's size.
				friendItem.transform.localScale = Vector3.one;

				FriendItemUI playerEntry = friendItem.GetComponent<FriendItemUI>();
				playerEntry.AvatarURL = friend.Avatar;
				playerEntry.Name = friend.Nickname;
				playerEntry.Status = string.Empty;
				playerEntry.PlayerID = friend.Id;
				// Registering the row here is what lets ClearFriendEntries and OnSearchFriends
				// reach it later.
				m_currentFriendItems.Add(playerEntry);
			}
			else
			{
				ToolBox_Logger.Log.Warning("FriendsScreenUI : AddFriendItem : Friend with PlayerID =>  {0} not found in friend's list", a_strFriendId);
			}
		}

		/// <summary>
		/// Returns every row to the pool and forgets them; the no-friends text, panels and buttons
		/// are left as they are.
		/// </summary>
		public void ClearFriendEntries()
		{
			foreach (FriendItemUI friendItem in m_currentFriendItems)
			{
				UnityPooler.GameObjectPool.Release(friendItem.gameObject);
			}
			m_currentFriendItems.Clear();
		}

		/// <summary>
		/// Each click handler below checks its callback for null, so a click with no callback
		/// assigned does nothing.
		/// </summary>
		public Action<string> OnChallengeButtonClickedCallback { get; set; }
		public void OnChallengeButtonClicked(FriendItemUI a_FriendEntry)
		{
			if (OnChallengeButtonClickedCallback != null)
			{
				OnChallengeButtonClickedCallback(a_FriendEntry.PlayerID);
			}
		}

		public Action OnFacebookLoginButtonClickedCallback { get; set; }
		public void OnFacebookLoginButtonClicked()
		{
			if (OnFacebookLoginButtonClickedCallback != null)
			{
				OnFacebookLoginButtonClickedCallback();
			}
		}

		public Action OnAddButtonClickedCallback { get; set; }
		public void OnAddButtonClicked()
		{
			if (OnAddButtonClickedCallback != null)
			{
				OnAddButtonClickedCallback();
			}
           
        }

		public Action<bool, string> OnFriendAvatarClickedCallback { get; set; }
		public void OnFriendAvatarClicked(FriendItemUI a_item)
		{
			if (OnFriendAvatarClickedCallback != null)
			{
				// Always passes false as the first argument, together with the clicked row's
				// player id.
				OnFriendAvatarClickedCallback(false, a_item.PlayerID);
			}
		}

		private void Awake()
		{
			// Pre-creates 10 rows before the template is deactivated.
			UnityPooler.GameObjectPool.PopulatePool(m_FriendItemPrefab, 10);
			m_FriendItemPrefab.SetActive(false);
		}

		public void PlaySound(string a_strKey)
		{
			SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
		}

		/// <summary>
		/// Stays true while the hide animation runs, because the panel is deactivated only when its
		/// tween rewinds.
		/// </summary>
		public override bool IsShown
		{
			get
			{
				return m_MainPanel.activeSelf;
			}
		}

		public override void Show()
		{
			base.Show();
			BackButtonHandler.PushToBackButtonStack(this);
			m_BlockerBG.SetActive(true);
			m_MainPanel.SetActive(true);
			// These ids must match the ids set on the DOTweenAnimation components, or the restart
			// finds no tween.
			m_BlockerFadeTween.DORestartById("blocker-fade");
			m_TransitionTween.DORestartById("transition-scale");
			// The search text is cleared each time the screen opens.
			m_SearchInputField.text = string.Empty;

			// Facebook accounts get the online panel; every other account type gets the offline
			// panel.
			if (AccountManager.LocalPlayer.AccountType == AccountType.FACEBOOK)
			{
				m_PanelOffline.SetActive(false);
				m_PanelOnline.SetActive(true);
			}
			else
			{
				m_PanelOffline.SetActive(true);
				m_PanelOnline.SetActive(false);
			}
		}

		public override void OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			Hide();
		}

		public override void Hide()
		{
			base.Hide();
			BackButtonHandler.PopFromBackButtonStack(this);
			// Sets the rewind callback before playing backwards, so each object is switched off
			// only once its tween reaches its start.
			m_BlockerFadeTween.tween.OnRewind(() => m_BlockerBG.SetActive(false));
			m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
			m_TransitionTween.tween.OnRewind(() => m_MainPanel.SetActive(false));
			m_TransitionTween.DOPlayBackwardsById("transition-scale");
		}
	}
}
