/*
 * Runs the pre-game options panel: variation toggles, a bet stepper, team-play and offline
 * player-count toggles, player name fields and a join-by-code field. Each section is shown or
 * hidden by its own Set...Option method. Choosing a variation loads that mode's bet list from
 * GameConfig and resets the bet index to the first entry. CurrentBetIndex clamps the index and
 * refreshes the bet label and the plus and minus buttons. Team play forces four players, and any
 * other count switches team play off, with the name rows following the count. Play, close, info
 * and join clicks go to callbacks set by outside code, and play passes the chosen bet.
 */
using UnityEngine;
using System;
using DG.Tweening;
using GaltaRio.Ludo.Config;
using GaltaRio.ToolBox.Common.Core;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using GaltaRio.Ludo.Gameplay;

namespace GaltaRio.LudoParty.UI
{
	public class GameOptions : UIBase {

#pragma warning disable 0649
		[SerializeField]
		ImageLoadingUI m_BGImage;

		[SerializeField]
		TextMeshProUGUI m_HeadingText;
		GameType m_CurrentVariation;
		[SerializeField]
		GameObject m_Variation;
		[SerializeField]
		Toggle m_VariationClassicToggle;
		[SerializeField]
		Toggle m_VariationMasterToggle;
		[SerializeField]
		Toggle m_VariationQuickToggle;

		[SerializeField]
		GameObject m_SelectBet;
		[SerializeField]
		TextMeshProUGUI m_BetText;
		[SerializeField]
		Button m_MinusButton;
		[SerializeField]
		Button m_PlusButton;

		[SerializeField]
		GameObject m_TeamPlayMode;
		[SerializeField]
		Toggle m_TeamPlayToggle;

		[SerializeField]
		GameObject m_PlayerInfo;
		[SerializeField]
		GameObject m_PlayerInfoP1;
		[SerializeField]
		TMP_InputField m_PlayerInfoP1Name;
		[SerializeField]
		GameObject m_PlayerInfoP2;
		[SerializeField]
		TMP_InputField m_PlayerInfoP2Name;
		[SerializeField]
		GameObject m_PlayerInfoP3;
		[SerializeField]
		TMP_InputField m_PlayerInfoP3Name;
		[SerializeField]
		GameObject m_PlayerInfoP4;
		[SerializeField]
		TMP_InputField m_PlayerInfoP4Name;

		[SerializeField]
		GameObject m_PlayerInfoOffline;
		[SerializeField]
		Toggle m_Offline2P;
		[SerializeField]
		Toggle m_Offline3P;
		[SerializeField]
		Toggle m_Offline4P;

		[SerializeField]
		GameObject m_CodeJoin;
		[SerializeField]
		TMP_InputField m_CodeInputField;

		[SerializeField]
		GameObject m_MainPanel;
		[SerializeField]
		DOTweenAnimation m_TransitionTween;

		List<long> m_AvailableBetsList = new List<long>();
		/// <summary>
		/// Starts at -1 before any bet is chosen; the setter clamps into the list's range.
		/// </summary>
		int m_currentBetIndex = -1;
		public string BGImage
		{
			set
			{
				m_BGImage.setImage(value);
			}
		}
		public string Heading
		{
			set
			{
				m_HeadingText.text = value;
			}
		}

		public GameType CurrentVariation
		{
			get{return m_CurrentVariation;}
			// Besides storing the value, the setter pushes the localized variation name to
			// InGameUI for Classic, Master and Quick; any other GameType is only stored.
			set
			{
				m_CurrentVariation = value;
				if            (value == GameType.Classic) { SingletonBehaviour<UIController>.Instance.InGameUI.Variation = InfinityEngine.Localization.ISILocalization.GetValueOf("Classic", true);}
				else { if      (value == GameType.Master) { SingletonBehaviour<UIController>.Instance.InGameUI.Variation = InfinityEngine.Localization.ISILocalization.GetValueOf("Master", true); }
				else if        (value == GameType.Quick) { SingletonBehaviour<UIController>.Instance.InGameUI.Variation = InfinityEngine.Localization.ISILocalization.GetValueOf("Quick", true); } }
			}
		}
		public void SetVariationOption(bool a_bShow)
		{
			m_Variation.SetActive(a_bShow);
		}
		public bool VariationClassic { get { return m_VariationClassicToggle.isOn; } }
		public bool VariationMaster { get { return m_VariationMasterToggle.isOn; } }
		public bool VariationQuick { get { return m_VariationQuickToggle.isOn; } }
		/// <summary>
		/// Matches the toggle by reference against the three variation toggles and ignores any
		/// other. The bet list must be assigned before CurrentBetIndex, because the index setter
		/// clamps against the list.
		/// </summary>
		public void OnVariationToggleChanged(Toggle a_SelectedToggle)
		{
			if (a_SelectedToggle == m_VariationClassicToggle)
			{
				CurrentVariation = GameType.Classic;
				AvailableBets = GameConfig.Config.GameOptions.Bets_Classic;
				CurrentBetIndex = 0;
			}
			else if (a_SelectedToggle == m_VariationMasterToggle)
			{
				CurrentVariation = GameType.Master;
				AvailableBets = GameConfig.Config.GameOptions.Bets_Master;
				CurrentBetIndex = 0;
			}
			else if (a_SelectedToggle == m_VariationQuickToggle)
			{
				CurrentVariation = GameType.Quick;
				AvailableBets = GameConfig.Config.GameOptions.Bets_Quick;
				CurrentBetIndex = 0;
			}
		}
		public List<long> AvailableBets
		{
			get { return m_AvailableBetsList; }
			set
			{
				// Replaces the list reference only; the bet text and index are not refreshed until
				// CurrentBetIndex is set again.
				m_AvailableBetsList = value;
			}
		}
		public void SetSelectBetOption(bool a_bShow)
		{
			m_SelectBet.SetActive(a_bShow);
		}
		public int CurrentBetIndex
		{
			get{ return m_currentBetIndex; }
			// Clamps before storing: with 3 bets, 5 becomes 2 and -1 becomes 0. Minus is disabled
			// at index 0 and plus at index 2. With an empty list, a positive value becomes -1 and
			// the label is left unchanged.
			set
			{
				if (value <= 0)
				{
					value = 0;
				}
				else if (value >= AvailableBets.Count)
				{
					value = AvailableBets.Count - 1;
				}
				m_currentBetIndex = value;
				if (AvailableBets != null && value < AvailableBets.Count)
				{
					m_BetText.text = InfinityEngine.Localization.ISILocalization.GetFormatedValueOf("bet_amount", MiscUtility.ConvertToCurrencyString(AvailableBets[value]));
					m_MinusButton.interactable = !(value == 0);
					m_PlusButton.interactable = value < AvailableBets.Count - 1;
				}
			}
		}
		public void OnClickBetMinus()
		{
			// Relies on the setter's clamping, so repeated taps at either end leave the index
			// where it is.
			CurrentBetIndex--;
		}

		public void OnClickBetPlus()
		{
			CurrentBetIndex++;
		}


		public void SetTeamPlayModeOption(bool a_bShow)
		{
			m_TeamPlayMode.SetActive(a_bShow);
		}
		public bool TeamPlayMode
		{
			get {
				return m_TeamPlayToggle.isOn;
			}
			set
			{
				m_TeamPlayToggle.isOn = value;
			}
		}

		/// <summary>
		/// Turning team play on selects the four-player toggle and clears the two- and three-player
		/// toggles; turning it off leaves the count alone.
		/// </summary>
		public void OnTeamPlayModeToggleChanged()
		{
			TeamPlayMode = m_TeamPlayToggle.isOn;
			if (TeamPlayMode)
			{
				m_Offline2P.isOn = false;
				m_Offline3P.isOn = false;
				m_Offline4P.isOn = true;
			}
		}

		public string PlayerInfoP1Name
		{
			get
			{
				return m_PlayerInfoP1Name.text;
			}
			set
			{
				m_PlayerInfoP1Name.text = value;
			}
		}
		public string PlayerInfoP2Name
		{
			get
			{
				return m_PlayerInfoP2Name.text;
			}
			set
			{
				m_PlayerInfoP2Name.text = value;
			}
		}
		public string PlayerInfoP3Name
		{
			get
			{
				return m_PlayerInfoP3Name.text;
			}
			set
			{
				m_PlayerInfoP3Name.text = value;
			}
		}
		public string PlayerInfoP4Name
		{
			get
			{
				return m_PlayerInfoP4Name.text;
			}
			set
			{
				m_PlayerInfoP4Name.text = value;
			}
		}
		public void SetPlayerInfoOption(bool a_bShow)
		{
			m_PlayerInfo.SetActive(a_bShow);
			// Name rows are refreshed to match the current player count whenever this section is
			// shown or hidden.
			_updatePlayerInfoForPlayerCount();
		}

		void _updatePlayerInfoForPlayerCount()
		{
			// Checks three players before four; if neither is on, it falls back to two name rows,
			// the same order OfflinePlayers uses.
			if (m_Offline3P.isOn)
			{
				m_PlayerInfoP1.SetActive(true);
				m_PlayerInfoP2.SetActive(true);
				m_PlayerInfoP3.SetActive(true);
				m_PlayerInfoP4.SetActive(false);
			}
			else if (m_Offline4P.isOn)
			{
				m_PlayerInfoP1.SetActive(true);
				m_PlayerInfoP2.SetActive(true);
				m_PlayerInfoP3.SetActive(true);
				m_PlayerInfoP4.SetActive(true);
			}
			else
			{
				m_PlayerInfoP1.SetActive(true);
				m_PlayerInfoP2.SetActive(true);
				m_PlayerInfoP3.SetActive(false);
				m_PlayerInfoP4.SetActive(false);
			}
		}

		public void SetPlayerInfoOfflineOption(bool a_bShow)
		{
			m_PlayerInfoOffline.SetActive(a_bShow);
		}

		public void OnOfflinePlayersCountChanged()
		{
			// Team play survives only if it was on and the count is 4, e.g. switching to 3 players
			// clears the team toggle.
			TeamPlayMode = (TeamPlayMode && OfflinePlayers == 4);
			_updatePlayerInfoForPlayerCount();
		}

		public int OfflinePlayers
		{
			get
			{
				// Falls back to 2 whenever neither the three- nor the four-player toggle is on.
				if (m_Offline3P.isOn)
				{
					return 3;
				}
				else if (m_Offline4P.isOn)
				{
					return 4;
				}
				else
				{
					return 2;
				}
			}
		}

		public void SetCodeJoinOption(bool a_bShow)
		{
			m_CodeJoin.SetActive(a_bShow);
		}
		public Action OnClickCloseCallback { get; set; }
		public void OnClickClose()
		{
			if (OnClickCloseCallback != null)
			{
				OnClickCloseCallback();
			}
		}
		public Action<long> OnClickPlayCallback { get; set; }
		public void OnClickPlay()
		{
			if (OnClickPlayCallback != null)
			{
				// Computer games always pass a fixed bet of 15 and ignore the stepper; other games
				// pass the selected bet, or 0 when the list is empty.
				if (SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Computer)
				{
					OnClickPlayCallback(15);
				}
				else
				{
					OnClickPlayCallback(AvailableBets.Count == 0 ? 0 : AvailableBets[CurrentBetIndex]);
				}
			}
		}
		public Action<string> OnClickJoinWithCodeCallback { get; set; }
		public void OnClickJoinWithCode()
		{
			if (OnClickJoinWithCodeCallback != null)
			{
				// Passes the field text exactly as entered, with no trimming or checking.
				OnClickJoinWithCodeCallback(m_CodeInputField.text);
			}
		}
		public Action OnClickInfoCallback { get; set; }
		public void OnClickInfo()
		{
			if (OnClickInfoCallback != null)
			{
				OnClickInfoCallback();
			}
		}
		public void PlaySound(string a_strKey)
		{
			SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
		}

		public override bool IsShown {
			get {
				return m_MainPanel.activeSelf;
			}
		}

		public override void Show()
		{
			base.Show();
			BackButtonHandler.PushToBackButtonStack (this);
			m_MainPanel.SetActive (true);
			m_TransitionTween.DORestart (false);
		}

		public override void OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			Hide ();
		}

		public override void Hide()
		{
			base.Hide ();
			BackButtonHandler.PopFromBackButtonStack (this);
			// Only the main panel is animated out here; it is deactivated when the transition
			// tween rewinds.
			m_TransitionTween.tween.OnRewind (() => m_MainPanel.SetActive (false));
			m_TransitionTween.DOPlayBackwards ();
		}
	}
}
