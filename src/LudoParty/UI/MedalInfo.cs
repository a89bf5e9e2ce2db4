/*
 * Builds a list of medal entries from the game config the first time the panel is shown, and opens
 * or closes the panel with scale and fade tweens. Awake hides the template item and fills the
 * pool. Show then places pooled copies under the template's parent, pairing each localization key
 * with the main menu's animated medal of the same index, and registers the panel with the back
 * button stack; Hide undoes that registration.
 */
using DG.Tweening;
using InfinityEngine.Localization;
using GaltaRio.ToolBox.Common.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityPooler;

namespace GaltaRio.LudoParty.UI
{
	public class MedalInfo : UIBase
	{
		[SerializeField]
		private MedalItemUI _MedalItemUIPrefab;
		
		private bool _MedalsUpdated = false;

		private List<MedalItemUI> _lstMedalItemUI = new List<MedalItemUI>();

		/// <summary>
		/// Runs once per instance because the flag blocks any rebuild. Indices run from last to
		/// first and each item is appended as last sibling, so with three keys the new children go
		/// 2, 1, 0. Entry i's unlock text uses LevelToAchieve[i - 1], so entry 0 takes its own
		/// text. AnimatedMedals needs at least as many entries as TextLocalKeys.
		/// </summary>
		private void _UpdateMedals()
		{
			if (_MedalsUpdated)
				return;

			for (int i = GameConfig.Config.medalMapping.TextLocalKeys.Count - 1; i >= 0; i--)
			{
				GameObject medalItem = GameObjectPool.Get(_MedalItemUIPrefab.gameObject);
				medalItem.SetActive(true);
				medalItem.transform.SetParent(_MedalItemUIPrefab.transform.parent);
				medalItem.transform.localScale = Vector3.one;
				medalItem.transform.SetAsLastSibling();

				MedalItemUI medal = medalItem.GetComponent<MedalItemUI>();
				medal.Name = ISILocalization.GetValueOf(GameConfig.Config.medalMapping.TextLocalKeys[i],true);
				if (i == 0)
				{
					medal.Info = ISILocalization.GetValueOf("medalFirstInfo",true);
				}
				else
				{
					medal.Info = ISILocalization.GetFormatedValueOf("medalUnlockInfo", GameConfig.Config.medalMapping.LevelToAchieve[i - 1]);
				}
				
				medal.Medal = UIController.Instance.MainMenu.AnimatedMedals[i];

				_lstMedalItemUI.Add(medal);
			}

			_MedalsUpdated = true;
		}

		private void Awake()
		{
			_MedalItemUIPrefab.gameObject.SetActive(false);
			GameObjectPool.PopulatePool(_MedalItemUIPrefab.gameObject, 10);
		}

		public void PlaySound(string a_strKey)
		{
			Game.Instance.PlaySound(a_strKey);
		}

		[SerializeField]
		private GameObject m_BlockerImage = null;

		[SerializeField]
		private DOTweenAnimation m_BlockerFadeTween = null;

		[SerializeField]
		private GameObject m_MainPanel = null;

		[SerializeField]
		private DOTweenAnimation m_TransitionTween = null;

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
			_UpdateMedals();
			BackButtonHandler.PushToBackButtonStack(this);
			m_MainPanel.SetActive(true);
			m_TransitionTween.DORestartById("transition-scale");
			m_BlockerImage.gameObject.SetActive(true);
			m_BlockerFadeTween.DORestartById("blocker-fade");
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
			// The panel is deactivated only when the backward tween rewinds, so IsShown stays true
			// during the close animation.
			m_TransitionTween.tween.OnRewind(() =>
			{
				m_MainPanel.SetActive(false);
			});
			m_TransitionTween.DOPlayBackwardsById("transition-scale");

			m_BlockerFadeTween.tween.OnRewind(() =>
			{
				m_BlockerImage.SetActive(false);
			});
			m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
		}
	}
}
