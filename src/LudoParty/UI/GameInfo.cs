/*
 * Shows a rules panel whose text comes from a localization key, with mode tabs that outside code
 * can switch on. ShowWithTab opens the panel and loads the "rule_" key for the given mode. Show
 * and Hide play the blocker and panel tweens forward and backward, deactivating each object only
 * when its tween rewinds, and keep the back-button stack in step.
 */
using UnityEngine;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
	public class GameInfo : UIBase
	{
#pragma warning disable 0649
		[SerializeField]
		TextMeshProUGUI _InfoText;
		[SerializeField]
		Toggle _ClassicTab;
		[SerializeField]
		Toggle _MasterTab;
		[SerializeField]
		Toggle _QuickTab;
		[SerializeField]
		Toggle _TeamTab;
		[SerializeField]
		GameObject m_BlockerImage;
		[SerializeField]
		DOTweenAnimation m_BlockerFadeTween;
		[SerializeField]
		GameObject m_MainPanel;
		[SerializeField]
		DOTweenAnimation m_TransitionTween;

		public void OnClickInfo(string a_strLocalKey)
		{
			// Localized text holds line breaks as the two characters backslash and n; Replace
			// turns them into real newlines before display.
			_InfoText.SetText(
				InfinityEngine.Localization.ISILocalization.GetValueOf(a_strLocalKey, true).Replace("\\n", "\n"));
		}

		public bool ClassicTab
		{
			set
			{
				_ClassicTab.isOn = value;
			}
		}
		public bool MasterTab
		{
			set
			{
				_MasterTab.isOn = value;
			}
		}
		public bool QuickTab
		{
			set
			{
				_QuickTab.isOn = value;
			}
		}
		public bool TeamTab
		{
			set
			{
				_TeamTab.isOn = value;
			}
		}

		public void PlaySound(string a_strKey)
		{
			SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
		}

		public void ShowWithTab(string a_strGameMode = "classic")
		{
			this.Show();
			// Builds the key from the mode, e.g. the default "classic" loads "rule_classic"; the
			// tab toggles are not changed here.
			this.OnClickInfo("rule_" + a_strGameMode);
		}

		public override bool IsShown {
			get {
				// Remains true until the hide tween rewinds and deactivates the panel.
				return m_MainPanel.activeSelf;
			}
		}

		public override void Show()
		{
			base.Show();
			BackButtonHandler.PushToBackButtonStack (this);
			m_BlockerImage.SetActive (true);
			m_BlockerFadeTween.DORestart (false);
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
			m_BlockerFadeTween.tween.OnRewind (() => m_BlockerImage.SetActive (false));
			m_BlockerFadeTween.DOPlayBackwards ();
			m_TransitionTween.tween.OnRewind (() => m_MainPanel.SetActive (false));
			m_TransitionTween.DOPlayBackwards ();
		}
	}
}
